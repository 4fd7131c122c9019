/*
 * Lists CentroDeDistribuicao records by running ListarCentrosDeDistribuicao with the database
 * context on a started task. It returns the CDs collection on success or 400 with the error. The
 * constructor also receives the transaction context and an IObterDadosUsuarioPorToken service and
 * stores them in fields.
 */
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using System.Threading.Tasks;
using Enterprise.UseCases.CentroDeDistribuicao;
using Enterprise.UseCases.Usuario;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CentroDeDistribuicaoController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public CentroDeDistribuicaoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> ListarCDs() 
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarCentrosDeDistribuicao().Executar(this.dbContext);
                // Only resultado.Resultado.CDs is sent back, not the full result object.
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult)Ok(resultado.Resultado.CDs);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
