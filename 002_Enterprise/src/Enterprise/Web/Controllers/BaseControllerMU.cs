/*
 * Base for controllers that hold a database context and an optional transaction context. It also
 * narrows branch oids to those ObterOidsFiliaisAutorizadasNaEmpresa returns for the logged user.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace Enterprise.Web.Controllers
{
    public class BaseControllerMU : ControllerBase
    { 
        protected ITransactionContext _transactionContext;
        protected EnterpriseDBContext _dbContext;

        public BaseControllerMU(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null)
        {
            _transactionContext = transactionContext;
            _dbContext = dbContext;
        }

        protected int[] RestringirParaFiliaisDaEmpresaCorrente(UsuarioLogado usuarioLogado, int[] filiaisDoFiltro = null)
        {
            var oidDasUnidadesAutorizadasParaEmpresa = usuarioLogado.ObterOidsFiliaisAutorizadasNaEmpresa();
            // A null or empty filter returns every authorized oid. Otherwise the result is the
            // intersection: authorized {1,2,3} with filter {2,5} gives {2}.
            if (filiaisDoFiltro != null && filiaisDoFiltro.Length > 0)
            {
                oidDasUnidadesAutorizadasParaEmpresa = oidDasUnidadesAutorizadasParaEmpresa.Intersect(filiaisDoFiltro).ToArray();
            }
            return oidDasUnidadesAutorizadasParaEmpresa;
        }
    }
}
