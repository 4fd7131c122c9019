/*
 * Holds product and classification codes, prices, rates, units, flags and up to five description
 * lines. ObterDescricaoCompleta is its only logic and builds one string from those lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Models
{
    public class TextoPadrao
    {
        public decimal AliquotaIcms { get; set; }
        public int CategoriaOid { get; set; }
        public string ClasseTextoPadrao { get; set; }
        public string CodigoCEST { get; set; }
        public string CodigoClassificacaoFiscal { get; set; }
        public string CodigoClassificacaoTributaria { get; set; }
        public string CodigoEXTIPI { get; set; }
        public string CodigoMensagem { get; set; }
        public string CodigoNBS { get; set; }
        public string CodigoNCM { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoServico { get; set; }
        public bool? ComissaoRestrita { get; set; }
        public string Descricao { get; set; }
        public string Descricao2 { get; set; }
        public string Descricao3 { get; set; }
        public string Descricao4 { get; set; }
        public string Descricao5 { get; set; }
        public string DescricaoNfse { get; set; }
        public decimal FatorConversao { get; set; }
        public string IncidenciaIcms { get; set; }
        public string Origem { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PrecoVenda2 { get; set; }
        public string Status { get; set; }
        public decimal TaxaIss { get; set; }
        public int TempoGarantia { get; set; }
        public int TipoInsumoOid { get; set; }
        public int TipoServicoOid { get; set; }
        public string Unidade1 { get; set; }
        public string Unidade2 { get; set; }
        public string Unidade3 { get; set; }
        public bool? UtilizadoNaVenda { get; set; }

        /// <summary>
        /// Junta as linhas de descrição do texto padrão (Descricao a Descricao5), ignorando as vazias.
        /// </summary>
        public string ObterDescricaoCompleta()
        {
            // The array fixes the order Descricao to Descricao5. Null, empty and whitespace-only
            // lines are skipped, and each kept line is trimmed only at its ends, so inner spaces
            // survive.
            var linhas = new[] { Descricao, Descricao2, Descricao3, Descricao4, Descricao5 }
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Trim());
            // Joins the kept lines with one space each; e.g. "A ", null, "  ", " B" gives "A B",
            // and five empty lines give an empty string, not null.
            return string.Join(" ", linhas);
        }
    }
}
