/*
 * Exposes one GET endpoint that sends request-bound filters to the payment-method listing use case
 * on a started-then-awaited task, and returns its list or a 400 response with its error.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Financeiro;
using Enterprise.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class FormasDePagamentoController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public FormasDePagamentoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Listar(ListarFormasDePagamentoInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The whole list from the result is returned on success; nothing is filtered here.
                ResultadoOperacao<List<ListarFormasDePagamentoOutput>> resultadoOperacao = new ListarFormasDePagamento().Executar( filtros, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }
    }
}
