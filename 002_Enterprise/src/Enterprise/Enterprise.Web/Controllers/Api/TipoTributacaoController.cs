/*
 * Serves GET api/TipoTributacao/listarTipoTributacao. It runs the ListarTiposTributacao use case
 * on the injected database context and returns the whole result object with 200, or the use case's
 * error with 400 when the status is not SUCESSO.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System;
using Enterprise.UseCases.TipoTributacao;
using Enterprise.UseCases.Usuario;

namespace Enterprise.Web.Controllers
{

    [Route("api/[controller]")]
    public class TipoTributacaoController : ControllerBase
    {

        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public TipoTributacaoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpGet("listarTipoTributacao")]
        public async Task<IActionResult> ListarTipoTributacao()
        {
            // Created cold and started below, so the use case runs on a thread-pool thread while
            // the request awaits it. An exception thrown inside the lambda is rethrown at the
            // await, not turned into a 400.
            var task = new Task<IActionResult>(() =>
            {
                var result = new ListarTiposTributacao().Executar(dbContext);

                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });

            task.Start();
            await task;

            return task.Result;
        }

    }    

}
