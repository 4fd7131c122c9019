/*
 * Record describing one origin document: its identity, texts, amounts in two currencies, dates,
 * and related entities, each given as an Oid paired with a display name. Ids default to zero, so
 * an unset relation reads as 0 rather than a missing value.
 */
using System;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    public record DocumentoDeOrigemOutput
    {
        public int Oid { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
        public string Descricao { get; set; }
        public string Observacao { get; set; }
        public decimal Valor { get; set; } = 0;
        /// <summary>
        /// Null marks that no second-currency amount was set. Valor has no such marker because it
        /// defaults to 0.
        /// </summary>
        public decimal? ValorNaMoeda2 { get; set; } = null;
        public DateTime? Emissao { get; set; }
        public DateTime? Programacao { get; set; }
        /// <summary>
        /// Paired with the Tpo name, hierarchy mask, hierarchy number and short code fields that
        /// follow.
        /// </summary>
        public int TpoOid { get; set; } = 0;
        public string TpoNome { get; set; }
        public string TpoHierarquiaMascara { get; set; }
        public string TpoHierarquiaNumero { get; set; }
        public string TpoCodigoReduzido { get; set; }
        public int FilialOid { get; set; } = 0;
        public string Filial { get; set; }
        public int TipoOid { get; set; } = 0;
        public string Tipo { get; set; }
        public string Formula { get; set; }
        public string CodigoBarra { get; set; }
        public string NotaFiscalEletronica { get; set; }
        public int SituacaoOid { get; set; } = 0;
        public string Situacao { get; set; }
        public int Moeda2Oid { get; set; } = 0;
        public string Moeda2 { get; set; }
        public int Moeda1Oid { get; set; } = 0;
        public string Moeda1 { get; set; }
        public int EnderecoOid { get; set; } = 0;
        public string Endereco { get; set; }
    }
}
