/*
 * Cash-closing accounting record whose Oid comes from the base class and whose Detalhes list holds
 * child detail rows. Before saving, DefinirValoresPadrao first runs the base step, which may
 * assign an Oid. It then turns blank strings into empty strings, cuts them to 254 characters,
 * raises ids of 6 or less to 7, and fills an unset date with the current local time.
 */
using Enterprise.DB;
using Enterprise.Web;
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class ApuracaoContabilFechamentoCaixa : BaseTabelaComOidGeradoPeloControlaOid
    {
        public DateTime Data { get; set; }
        public string CodigoFilial { get; set; }
        public int Documento { get; set; }
        public string TipoValor { get; set; }
        public decimal TotalApuracao { get; set; }
        public decimal TotalAbater { get; set; }
        public decimal TotalContabilizar { get; set; }
        public int TpoOID { get; set; }
        public int Caixa { get; set; }
        public int? DocumentoDeOrigemOid { get; set; }
        public decimal ValorContaReceberPrevisto { get; set; }
        public IList<ApuracaoContabilFechamentoCaixaDetalhe> Detalhes { get; set; }
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            if (string.IsNullOrWhiteSpace(CodigoFilial))
            {
                CodigoFilial = string.Empty;
            }
            // Runs after the blank check, so CodigoFilial is never null here; a 300-character code
            // keeps only its first 254.
            if (CodigoFilial.Length > 254)
            {
                CodigoFilial = CodigoFilial.Substring(0, 254);
            }
            if (string.IsNullOrWhiteSpace(TipoValor))
            {
                TipoValor = string.Empty;
            }
            if (TipoValor.Length > 254)
            {
                TipoValor = TipoValor.Substring(0, 254);
            }
            // Any value of 6 or below, including the default 0 and negatives, becomes 7; TpoOID 0
            // becomes 7 while 12 is kept.
            if (TpoOID <= 6)
            {
                TpoOID = 7;
            }
            if (Caixa <= 6)
            {
                Caixa = 7;
            }
            // A null DocumentoDeOrigemOid compares false with <= 6, so null is kept; only non-null
            // values up to 6 become 7.
            if (DocumentoDeOrigemOid <= 6)
            {
                DocumentoDeOrigemOid = 7;
            }
            // DateTime.MinValue is the default of an unset DateTime, so a record never given a
            // date gets the current local time.
            if (Data == DateTime.MinValue)
            {
                Data = DateTime.Now;
            }
        }
    }
}
