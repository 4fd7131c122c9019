/*
 * Base for catalogue entities that share name, code, scope, class and audit fields. Each subclass
 * supplies its ClasseOid through DefinirClasseOid, which the constructor runs.
 * DefinirValoresPadrao fills text and scope defaults and rejects a missing class.
 * TratarLimitesDeCampos trims text to 254 characters. AplicarCamposDeControleDeEdicao stamps who
 * changed the record and when, unless DefinirDadosPadraoParaGravar or
 * PreservarCamposDeAuditoriaPreenchidos was called earlier; in that case audit values that are
 * already filled are kept.
 */
#region Usings
using Enterprise.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Transactions;
using Enterprise.DB;
using Enterprise.UseCases;
using GalraRo.Core;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  escopo   não existe para versão En
     */
    public abstract class Item : BaseTabelaMasterEn
    {
        /// <summary>
        /// Once true it stays true for the instance. While true, AplicarCamposDeControleDeEdicao
        /// keeps audit fields that already hold valid values.
        /// </summary>
        bool _controleDeAuditoriaDesativado;

        protected abstract void DefinirClasseOid();
        public Item()
        {
            // This is a virtual call from the base constructor, so the subclass override runs
            // before the subclass constructor body.
            DefinirClasseOid();
        }

        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string Observacao { get; set; }
        public bool Excluido { get; set; }
        public int? ClasseOid { get; protected set; }
        public Categoria Classe { get; set; }
        public int? EscopoOid { get; set; }
        public Item Escopo { get; set; }
        public int? CriadoPorOid { get; set; }
        [JsonIgnore]
        public Usuario CriadoPor { get; set; }
        public int? AtualizadoPorOid { get; set; }
        [JsonIgnore]
        public Usuario AtualizadoPor { get; set; }
        public DateTime? CriadoEm { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public IList<Classificacao> Classificacoes { get; set; }
        public IList<Aditivo> Aditivos { get; set; }
        public IList<Comunicacao> Comunicacoes { get; set; }

        public void PreservarCamposDeAuditoriaPreenchidos()
        {
            this._controleDeAuditoriaDesativado = true;
        }
        
        public override void DefinirDadosPadraoParaGravar(UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            if (usuario == null) throw new Exception("Usuário logado não informado");
            base.DefinirDadosPadraoParaGravar(usuario, dbContext);
            this.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);
            // A user Oid of 7 or below 1 leaves the current AtualizadoPorOid in place.
            AtualizadoPorOid = usuario?.OidUsuario <= 0 || usuario?.OidUsuario == 7 ? AtualizadoPorOid : usuario?.OidUsuario;
            // Example: CriadoPorOid 7 with user 15 becomes 15, while CriadoPorOid 12 stays 12.
            CriadoPorOid = CriadoPorOid.HasValue && CriadoPorOid > 0 && CriadoPorOid != 7 ? CriadoPorOid : usuario.OidUsuario;
            CriadoEm = CriadoEm.HasValue && CriadoEm != DateTime.MinValue ? CriadoEm : AtualizadoEm;
            // Set last so the later edit-control step does not overwrite the values just stamped.
            this._controleDeAuditoriaDesativado = true;
        }
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            if (usuario == null) throw new Exception("Usuário logado não informado");
            base.DefinirValoresPadrao(usuario, dbContext);
            Nome = Nome == null ? string.Empty : Nome;
            Codigo = Codigo == null ? string.Empty : Codigo;
            Observacao = Observacao == null ? string.Empty : Observacao;           
            // A null or non-positive scope falls back to 7.
            EscopoOid = EscopoOid.HasValue && EscopoOid > 0 ? EscopoOid : 7;
            // Reapplied here and then validated: a null, non-positive or 7 class id throws.
            DefinirClasseOid();
            if (!ClasseOid.HasValue || ClasseOid <= 0 || ClasseOid == 7) throw new Exception("ClasseOid não informado");
        }
        
        protected override void TratarLimitesDeCampos()
        {
            if (Codigo?.Length > 254) Codigo = Codigo?.Substring(0, 254);
            if (Nome?.Length > 254) Nome = Nome?.Substring(0, 254);
            if (Observacao?.Length > 254) Observacao = Observacao?.Substring(0, 254);
        }
        protected override void AplicarCamposDeControleDeEdicao(bool novo, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            if (usuario == null) throw new Exception("Usuário logado não informado");
            base.AplicarCamposDeControleDeEdicao(novo, usuario, dbContext);
            // Without the flag the updater is always overwritten. With the flag, only a missing,
            // non-positive or 7 value is replaced. A user Oid that is null or below 1 stores 7.
            if (!_controleDeAuditoriaDesativado || (AtualizadoPorOid ?? 0) <= 0 || AtualizadoPorOid == 7)
                AtualizadoPorOid = ((usuario?.OidUsuario ?? 0) > 0 ? usuario?.OidUsuario : 7);
            if (!_controleDeAuditoriaDesativado || !AtualizadoEm.PossuiValor())
                AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);
            // On a new record the creator fields copy the update stamps. Example: with the flag
            // off, user 15 and novo true, AtualizadoPorOid and CriadoPorOid both become 15 and
            // both timestamps take the same database-clock value.
            if (novo)
            {
                if (!_controleDeAuditoriaDesativado || (CriadoPorOid ?? 0) <= 0 || CriadoPorOid == 7)
                    CriadoPorOid = this.AtualizadoPorOid;
                if (!_controleDeAuditoriaDesativado || !CriadoEm.PossuiValor())
                    CriadoEm = this.AtualizadoEm;
            }
        }
    }
}
