/*
 * Records one Pesquisa entry. It ties a supplier, a unit and a payment form, each held as key plus
 * navigation, to a branch code and an optional creation time. It also holds nullable supplier,
 * purchase, cost, zero-margin and sale values, and tri-state Simples Nacional flags for the
 * supplier and the carrier.
 */
using System;

namespace Enterprise.Models
{
    public class Pesquisa : BaseTabelaMasterEn
    {
        public string CodigoExterno { get; set; }

        public DateTime? CriadoEm { get; set; }

        public int FornecedorOid { get; set; }

        public Pessoa Fornecedor { get; set; }

        public int UnidadeOid { get; set; }

        public Unidade Unidade { get; set; }

        public int FormaDePagarOid { get; set; }

        public FormaDePagar FormaDePagar { get; set; }

        public string CodigoFilial { get; set; }

        public decimal? ValorFornecedor { get; set; }

        public decimal? ValorCompra { get; set; }

        public decimal? ValorCusto { get; set; }

        public decimal? ValorMargemZero { get; set; }

        public decimal? ValorVenda { get; set; }

        public bool? FornecedorSimplesNacional { get; set; }

        public bool? TransportadorSimplesNacional { get; set; }
    }
}
