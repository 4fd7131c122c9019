/*
 * Serves POST api/TPOs/buscar. The posted filters go to the ListarTPOs use case along with the
 * injected database context. A SUCESSO status returns the TPOs list with 200, and any other status
 * returns the error with 400.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.TPO;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class TPOsController : ControllerBase
    {
        ITransactionContext transactionContext;
        EnterpriseDBContext dbContext;

        public TPOsController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] ListarTPOInput filtros)
        {
            // The task is created cold, then started on the thread pool and awaited. Reading
            // Result afterwards does not block because the task has already finished.
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarTPOs().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado.TPOs);
            });

            task.Start();
            await task;

            return task.Result;
        }

    }
}
