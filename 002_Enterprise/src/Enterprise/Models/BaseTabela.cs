/*
 * Root entity class with empty virtual hooks for defaults, field limits and edit-control fields,
 * plus two entry points that run them. DefinirDadosPadraoParaGravar attaches a detached entity
 * that has a filled key to the EF Core context. It then applies defaults only when the entity is
 * Added or Modified. TratarCamposAntesDeSalvar runs defaults, then limits, then edit-control
 * fields, in that order.
 */
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq;

namespace Enterprise.Models
{
    public class BaseTabela : IEntidadeTratavel
    {
        protected virtual void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
        }
        protected virtual void AplicarCamposDeControleDeEdicao(bool novo,UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {

        }

        protected virtual void TratarLimitesDeCampos()
        {
        }

        public virtual void DefinirDadosPadraoParaGravar(UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var entry = dbContext.Entry(this);
            EntityState estado = entry.State;
            if (estado == EntityState.Detached)
            {
                var chave = entry.Metadata.FindPrimaryKey();
                // chaveEmBranco is null when the entity has no primary key, and the short-circuit
                // on chave skips the cast then. A key with any null property counts as blank and
                // the entity stays detached. An int Oid of 0 is not null, so it counts as filled.
                var chaveEmBranco = chave?.Properties.Any(p => entry.Property(p.Name).CurrentValue == null);
                if (chave != null && !(bool)chaveEmBranco)
                {
                    dbContext.Add(this);
                    estado = dbContext.Entry(this).State;
                }
            }
            if (estado == EntityState.Added || estado == EntityState.Modified)
            {
                DefinirValoresPadrao(usuario, dbContext);
            }
        }
        public void TratarCamposAntesDeSalvar(UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, bool novo )
        {
            DefinirValoresPadrao(usuarioLogado, dbContext);
            TratarLimitesDeCampos();
            AplicarCamposDeControleDeEdicao(novo, usuarioLogado, dbContext);
        }

       
    }
}
