/*
 * Models one fiscal line of an origin document for an Insumo. It carries quantity, totals and
 * discount, and for ICMS, ST, IPI, PIS and COFINS a base, a rate and a value, with a CST code
 * where one exists. DefinirValoresPadrao lets BaseTabelaMasterEn fill its defaults first, then
 * turns blank code strings into empty strings and cuts them to 254 characters.
 */
#region Usings
using Enterprise.Web;
using Enterprise.DB;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  insumoDocumentoOrigem
     */
    public class InsumoDocumentoDeOrigem : BaseTabelaMasterEn
    {
        /// <summary>
        /// Integer reference to the origin document's fiscal complement, not a navigation object.
        /// </summary>
        public int DocumentoDeOrigemComplementoFiscal { get; set; }
        public int InsumoOid { get; set; }
        public int UnidadeOid { get; set; }
        public int NaturezaOperacaoOid { get; set; }
        public int NumeroItem { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal ValorDesconto { get; set; }
        public string CFOP { get; set; }
        public string CstIcms { get; set; }
        /// <summary>
        /// Each tax repeats the base, rate and value triple. The class stores these values as given
        /// and computes none of them.
        /// </summary>
        public decimal ValorBaseIcms { get; set; }
        public decimal AliquotaIcms { get; set; }
        public decimal ValorIcms { get; set; }
        public decimal ValorBaseST { get; set; }
        public decimal AliquotaST { get; set; }
        public decimal ValorST { get; set; }
        public string CstIpi { get; set; }
        public decimal ValorBaseIpi { get; set; }
        public decimal AliquotaIpi { get; set; }
        public decimal ValorIpi { get; set; }
        public string CstPis { get; set; }
        public decimal ValorBasePis { get; set; }
        public decimal AliquotaPis { get; set; }
        public decimal ValorPis { get; set; }
        public string CstCofins { get; set; }
        public decimal ValorBaseCofins { get; set; }
        public decimal AliquotaCofins { get; set; }
        public decimal ValorCofins { get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext? dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            // Whitespace-only codes are replaced too, so a CFOP of three spaces becomes an empty
            // string.
            if (string.IsNullOrWhiteSpace(CFOP)) CFOP = string.Empty;
            // Length is read only after the blank check, so it never sees null.
            if (CFOP.Length > 254) CFOP = CFOP.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CstIcms)) CstIcms = string.Empty;
            if (CstIcms.Length > 254) CstIcms = CstIcms.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CstIpi)) CstIpi = string.Empty;
            if (CstIpi.Length > 254) CstIpi = CstIpi.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CstPis)) CstPis = string.Empty;
            if (CstPis.Length > 254) CstPis = CstPis.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CstCofins)) CstCofins = string.Empty;
            if (CstCofins.Length > 254) CstCofins = CstCofins.Substring(0, 254);
        }
    }
}
