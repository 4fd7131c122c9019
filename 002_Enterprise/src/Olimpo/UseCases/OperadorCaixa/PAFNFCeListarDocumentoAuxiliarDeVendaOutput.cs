/*
 * Result shapes for the DAV item listing: a record holding the list, plus one record per item
 * whose fields are filled from the same-named SQL columns in
 * PAFNFCeListarDocumentoAuxiliarDeVenda.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarDocumentoAuxiliarDeVendaOutput
    {
        public List<DocAuxiliarOutput> DocAuxiliar { get; set; }
    }

    public record DocAuxiliarOutput
    {
        public string NumeroDAV { get; set; }

        public DateTime DataDAV { get; set; }

        public string NumeroItem { get; set; }

        public string CodigoProduto { get; set; }

        public string DescricaoProduto { get; set; }

        public decimal Quantidade { get; set; }

        public string UnidadeProduto { get; set; }

        public decimal ValorUnitario { get; set; }

        public string SituacaoTributaria { get; set; }

        public decimal AliquotaICMS { get; set; }

        /// <summary>
        /// Holds ItemDAV.Cancelado as text, or "" when the column is null.
        /// </summary>
        public string IndicadorCancelamento { get; set; }
    }
}
