/*
 * Base entity with an int Oid key drawn from the GerarOid use case for the concrete runtime type.
 * Its defaults step assigns a new Oid when Oid is zero or negative, and adds the entity to the
 * context if it is not already Added. GerarOID assigns the Oid without touching the context.
 */
using System.ComponentModel.DataAnnotations;

using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models
{
    public class BaseTabelaComOidGeradoPeloControlaOid : BaseTabela
    {
        [Key]
        public int Oid { get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            if (Oid <= 0)
            {
                Oid = ObterNovoOID(dbContext);
                if (dbContext.Entry(this).State != EntityState.Added)
                    dbContext.Add(this);
            }
        }
        public int ObterNovoOID(EnterpriseDBContext dbContext)
        {
            var OID = new UseCases.GerarOid().Executar(dbContext,
                new UseCases.GerarOidInput() { Classe = this.GetType() });
            return OID;
        }

        public void GerarOID(EnterpriseDBContext dbContext)
        {
            if (Oid <= 0)
            {
                Oid = ObterNovoOID(dbContext);
            }
        }
    }
}
