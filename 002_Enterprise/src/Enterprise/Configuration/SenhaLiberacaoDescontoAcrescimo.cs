/*
 * Plain data class pairing a code with two decimal percentage limits; it has no logic or
 * validation.
 */
using System;

namespace Enterprise.Models
{
    public class SenhaLiberacaoDescontoAcrescimo
    {
        public string CodigoSenha { get; set; }
        public decimal PercentualMaximoDecrescimoJuros { get; set; }
        public decimal PercentualMaximoDescontoParcela { get; set; }
    }
}
