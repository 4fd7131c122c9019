/*
 * Data holder with no logic with a string Codigo. PercentualFreteCobrar, ValorFreteCobrar,
 * ValorFretePagar and ValorMinimoVenda are non-nullable decimals that default to zero, while
 * ForaDeRota is a nullable bool.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Roteiro
    {
        public string Codigo { get; set; }
        public string CodigoFilialTransbordo { get; set; }
        public string Descricao { get; set; }
        public bool? ForaDeRota { get; set; }
        public decimal PercentualFreteCobrar { get; set; }
        public decimal ValorFreteCobrar { get; set; }
        public decimal ValorFretePagar { get; set; }
        public decimal ValorMinimoVenda { get; set; }
    }
}
