/*
 * Data class for a physical count of a product in a branch and deposit, with lot, unit,
 * description and counted quantity.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ContagemFisica
    {
        public string CodigoDeposito { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        /// <summary>
        /// Nullable, so a count may have no date.
        /// </summary>
        public DateTime? DataContagem { get; set; }
        public string DescricaoProduto { get; set; }
        public string DigitoVerificador { get; set; }
        public string NumeroLote { get; set; }
        public decimal QuantidadeProdutoEstocado { get; set; }
        public string Unidade { get; set; }
    }
}
