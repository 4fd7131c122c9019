/*
 * Exposes a GET endpoint that runs the cross-docking outbound invoice query against the injected
 * database context and turns its operation result into an HTTP response: 400 with the error on
 * failure, 200 with the paged result on success.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.NotasFiscaisSaida;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using Newtonsoft.Json;
using Enterprise.DB.Utils;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/NotasFiscais/Saida")]
    public class NotasFiscaislSaidaController : ControllerBase
    {
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public NotasFiscaislSaidaController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpGet("CrossDocking")]
        public async Task<IActionResult> BuscarNotasSaidasCrossDockingParaEnviarWMS([FromQuery] BuscarNotasSaidasCrossDockingParaEnviarWMSInput filtros, [FromServices] UsuarioLogado usuario)
        {
            // The use case runs synchronously, so it is wrapped in a task started on the current
            // scheduler and awaited.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>> resultado =
                new BuscarNotasSaidasCrossDockingParaEnviarWMS().Executar(filtros, dbContext);

                // Any status other than SUCESSO maps to 400.
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            // Reading Result does not block here because the awaited task has already finished; a
            // use case exception is rethrown at the await instead.
            return task.Result;
        }
    }
}
