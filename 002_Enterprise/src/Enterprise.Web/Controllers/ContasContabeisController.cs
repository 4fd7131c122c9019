/*
 * Offers read-only access to ledger accounts: a single account found by filters, and a paged list
 * of the accounts in a chart. It holds its own context fields instead of using BaseControllerMU,
 * and each action runs its use case in a started Task. An Oid of 0 in a successful single lookup
 * is treated as not found.
 */
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Contabilidade;

using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ContasContabeisController : ControllerBase
    {
        private ITransactionContext transactionContext;
        /// <summary>
        /// Both actions use this context; the transaction context is stored but passed to neither.
        /// </summary>
        private EnterpriseDBContext dbContext;

        public ContasContabeisController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet]
        [ModelStateValidate]
        public async Task<IActionResult> Get(BuscarContaContabilInput filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var task = new Task<IActionResult>(() =>
            {
                var result = new BuscarContaContabil().Executar(filtros, dbContext);
                // A successful lookup that returns Oid 0 found no account, so the response is 404
                // instead of an empty 200.
                if (result.Status == StatusOperacao.SUCESSO && result.Resultado.Oid == 0)
                {
                    return NotFound();
                }
                else if (result.Status == StatusOperacao.SUCESSO)
                {
                    return Ok(result.Resultado);
                }
                else
                {
                    return BadRequest(result.Erro);
                }
            });
            task.Start();
            return await task;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Listar(ListarContasContabeisPlanoInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The paged list returns one page of the chart's accounts selected by the
                // query-string filters.
                var result = new ListarContasContabeisPlano().ExecutarPaginado(filtros, dbContext);
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });
            task.Start();
            return await task;
        }
    }
}
