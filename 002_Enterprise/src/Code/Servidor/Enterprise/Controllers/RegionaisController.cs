/*
 * Serves a POST search for regional records. The filters from the body go straight to the
 * ListarRegionais use case along with the injected database context, and the outcome becomes
 * either a 400 with the use case's error or a 200 with the regionals found.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Regional;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class RegionaisController : ControllerBase
    {
        ITransactionContext transactionContext;
        EnterpriseDBContext dbContext;

        public RegionaisController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] ListarRegionaisInput filtros)
        {
            // Wrapping the synchronous use case in an explicitly started Task moves the database
            // work onto a thread-pool thread. Unlike the professional-indicator search, no user id
            // is added to the filters here.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarRegionais().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Regionais);
            });
            task.Start();

            return await task;

        }

    }
}
