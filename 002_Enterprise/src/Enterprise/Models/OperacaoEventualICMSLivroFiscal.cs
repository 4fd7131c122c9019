/*
 * Eventual ICMS operation for a branch's fiscal book, with type, description, value, adjustment
 * code, tax type and optional order number.
 */
namespace Enterprise.Models
{
    public class OperacaoEventualICMSLivroFiscal
    {
        public string Filial { get; set; }
        public string TipoOperacao { get; set; }
        /// <summary>
        /// Month and year are held as strings; compared as text, "10" sorts before "9".
        /// </summary>
        public string MesReferencia { get; set; }
        public string AnoReferencia { get; set; }
        public string SequencialOperacao { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public string CodigoAjusteApuracao { get; set; }
        public string TipoImposto { get; set; }
        public int? NumeroOrdem { get; set; }
        public decimal? FlagCriacao { get; set; }
        public decimal? BloquearSPED { get; set; }
    }
}
