/*
 * Payment record whose default step runs the base defaults, then lifts each reference key of 6 or
 * less to 7 and sets a missing Valor to 0. For example, an unset SituacaoOid of 0 becomes 7, while
 * 12 is kept.
 */
using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class Pagamento : BaseTabelaMasterEn
    {
        public int SituacaoOid { get; set; }

        public int MoedaOid { get; set; }

        public int TipoOid { get; set; }

        public int AcaoFinanceiraOid { get; set; }

        public int? DocumentoDeOrigemOid { get; set; }

        public decimal? Valor { get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            SituacaoOid = SituacaoOid <= 6 ? 7 : SituacaoOid;
            MoedaOid = MoedaOid <= 6 ? 7 : MoedaOid;
            TipoOid = TipoOid <= 6 ? 7 : TipoOid;
            AcaoFinanceiraOid = AcaoFinanceiraOid <= 6 ? 7 : AcaoFinanceiraOid;
            // DocumentoDeOrigemOid is nullable, and null compared with 6 is false, so null stays
            // null; a set value such as 3 still becomes 7.
            DocumentoDeOrigemOid = DocumentoDeOrigemOid <= 6 ? 7 : DocumentoDeOrigemOid;
            Valor = Valor ?? 0;
        }
    }
}
