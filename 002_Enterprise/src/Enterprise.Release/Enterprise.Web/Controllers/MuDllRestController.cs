/*
 * Exposes GET api/MuDllRest/ValidarDisponibilidade, which runs the ValidarDisponibilidadeMuDllRest
 * use case on a thread-pool task. It returns 200 with Resultado when the use case reports SUCESSO
 * and 400 with Erro otherwise.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.MuDllRest;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class MuDllRestController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public MuDllRestController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("ValidarDisponibilidade")]
        public async Task<IActionResult> ValidarDisponibilidadeMuDllRest()
        {
            var task = new Task<IActionResult>(() =>
            {
                // Executar takes no arguments, so the outcome depends on nothing in the request,
                // and neither stored context is passed.
                var validarDisponibilidadeMuDllRest = new ValidarDisponibilidadeMuDllRest().Executar();
                if (validarDisponibilidadeMuDllRest.Status != StatusOperacao.SUCESSO)
                    return BadRequest(validarDisponibilidadeMuDllRest.Erro);

                return Ok(validarDisponibilidadeMuDllRest.Resultado);
            });

            // Start schedules the cold task; an unstarted task would never complete and the await
            // below would hang.
            task.Start();
            await task;
            return task.Result;
        }
    }
}
