/*
 * Entity on BaseTabela holding a request, its payload, its response and a JSON detail text, with a
 * Status and creation and processing times. Two overridden base hooks fill gaps.
 * DefinirValoresPadrao assigns the user, a fresh Uid and a normalized ProcessadoEm.
 * AplicarCamposDeControleDeEdicao stamps CriadoEm from the database clock.
 */
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.Web;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models
{
    public class AgendamentoIntercompany : BaseTabela
    {
        public Guid Uid { get; set; }
        public int UsuarioOid { get; set; }
        public DateTime CriadoEm { get; set; }
        public DateTime? ProcessadoEm { get; set; }
        public string Requisicao { get; set; }
        public string PayloadRequisicao { get; set; }
        public string RetornoRequisicao { get; set; }
        public string JsonDetalheTitulo { get; set; }
        public AgendamentoIntercompanyStatus Status { get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext? dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            // Zero, negative or exactly 7 are all replaced by the logged user's id; e.g. 7 with
            // OidUsuario 42 becomes 42.
            if (UsuarioOid <= 0 || UsuarioOid == 7) UsuarioOid = usuario.OidUsuario.ToInt32();
            if (Uid == Guid.Empty) Uid = Guid.NewGuid();
            if (ProcessadoEm == DateTime.MinValue) ProcessadoEm = null;
        }

        protected override void AplicarCamposDeControleDeEdicao(bool novo, UsuarioLogado? usuario, EnterpriseDBContext? dbContext)
        {
            base.AplicarCamposDeControleDeEdicao(novo, usuario, dbContext);
            // The base hook runs first; CriadoEm comes from ObterDataHoraBD through dbContext, and
            // only when PossuiValor finds none.
            if (!CriadoEm.PossuiValor())
                CriadoEm = new ObterDataHoraBD().Executar(dbContext);
        }
    }
}
