/*
 * Product lot for a branch, carrying CodigoFilial, CodigoProduto, LoteInterno and an int Id. It
 * also holds quantities, label and entry counts, commission, minimum sale, and nullable sales
 * flags.
 */
using System;

namespace Enterprise.Models
{
    public class LoteProduto
    {
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        public int? NumeroOrdem { get; set; }
        public string Lote { get; set; }
        public decimal? Quantidade { get; set; }
        public DateTime? DataLote { get; set; }
        /// <summary>
        /// Validade is the only required date; DataLote and Data are nullable.
        /// </summary>
        public DateTime Validade { get; set; }
        public string LoteNotaFiscal { get; set; }
        public string Situacao { get; set; }
        public string Observacao { get; set; }
        public int UsuarioOid { get; set; }
        public DateTime? Data { get; set; }
        public decimal QuantidadeEtiquetasImpressas { get; set; }
        public decimal QuantidadeEntradaConferida { get; set; }
        public int OidBitola { get; set; }
        public int OidTonalidade { get; set; }
        public decimal PercentualComissao { get; set; }
        public decimal? VendaMinima { get; set; }
        public int Id { get; set; }
        public bool? VendeApenasSaldo { get; set; }
        public bool? FilialImportadora { get; set; }
        public bool? VendeSaldoOferta { get; set; }
        public Filial Filial { get; set; }
        /// <summary>
        /// Bitola and Tonalidade are both typed as Categoria.
        /// </summary>
        public Categoria Bitola { get; set; }
        public Categoria Tonalidade { get; set; }
    }
}
