/*
 * One forecast installment of a supplier order, identified by order number, branch and TPO text
 * and linked to a PrevisaoFluxo by key and navigation.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Enterprise.Models
{
    public class PrevisaoFornecedor
    {
        /// <summary>
        /// The database does not generate Item, so it has to be set before saving.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Item { get; set; }

        public int NumeroPedido { get; set; }

        public DateTime DataPrevisao { get; set; }

        public decimal ValorPrevisao { get; set; }

        public string TPO { get; set; }

        public string CodigoFilial { get; set; }

        public int? NumeroOrdem { get; set; }

        public int TipoParcela { get; set; }

        public int NumeroParcela { get; set; }

        public int OidPrevisaoFluxo { get; set; }

        public PrevisaoFluxo PrevisaoFluxo { get; set; }
    }
}
