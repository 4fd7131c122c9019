/*
 * Serves GET api/Autorizador/buscar, binding the filter object from the query string and running
 * ListarAutorizadores on the database context inside a started task. It answers 200 on SUCESSO or
 * 400 with Erro otherwise.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Autorizador;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class AutorizadorController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public AutorizadorController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("buscar")]
        public async Task<IActionResult> Buscar([FromQuery] AutorizadorInput filtros)
        {
            var run = new Task<IActionResult>(() =>
            {
                var resultado = new ListarAutorizadores().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                // Only the listaAutorizadores member of the result is returned, not the whole
                // result object.
                return Ok(resultado.Resultado.listaAutorizadores);
            });
            run.Start();
            await run;
            return run.Result;
        }
    }
}
