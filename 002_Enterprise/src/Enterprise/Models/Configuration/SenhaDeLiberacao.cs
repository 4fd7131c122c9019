/*
 * Pairs a release password code with the name of the person it authorizes.
 */
using System;

namespace Enterprise.Models
{
    public class SenhaDeLiberacao
    {
        public string CodigoSenha { get; set; }
        public string NomeAutorizado { get; set; }
    }
}
