/*
 * Financial-act item whose defaults, after the base step, raise EstornoOid and
 * DocumentoDeDevolucaoOid from below 7 to 7 and fill a missing Data from the database clock
 * through ObterDataHoraBD.
 */
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.Web;
using System;

namespace Enterprise.Models
{
    public class AtoFinanceiro : Item
    {
        public int EstornoOid { get; set; }
        public int DocumentoDeDevolucaoOid { get; set; }
        public int TipoOid { get; set; }
        public DateTime? Data { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.AtoFinanceiro;
        }
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            // Values under 7, such as the default 0, become 7, and 7 and above are kept; the next
            // line applies the same rule.
            EstornoOid = EstornoOid < 7 ? 7 : EstornoOid;
            DocumentoDeDevolucaoOid = DocumentoDeDevolucaoOid < 7 ? 7 : DocumentoDeDevolucaoOid;
            if (Data == null || Data == DateTime.MinValue)
                Data = new ObterDataHoraBD().Executar(dbContext);
        }
    }
}
