/*
 * Serves catalog-default log entries through the inherited CRUD controller but closes its write
 * operations, leaving creation to a dedicated POST that delegates to the
 * CadastrarLogCatalogoPadrao use case. The base class receives only the database context, so the
 * transaction context is kept in a field for that use case.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.LogCatalogoPadrao;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class LogsCatalogoPadraoController : BaseCRUDController<LogCatalogoPadrao, int>
    {
        private ITransactionContext transactionContext;

        public LogsCatalogoPadraoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
        {
            this.transactionContext = transactionContext;
        }

        /// <summary>
        /// Each inherited write action is moved to a "disabled" subroute and throws
        /// NotSupportedException, so a call ends in an unhandled exception rather than a normal
        /// response.
        /// </summary>
        [HttpPost("disabled")]
        public override Task<IActionResult> Save(LogCatalogoPadrao entity)
        {
            throw new NotSupportedException();
        }

        [HttpDelete("disabled")]
        public override Task<IActionResult> Delete(int id)
        {
            throw new NotSupportedException();
        }

        [HttpPatch("disabled")]
        public override Task<IActionResult> Patch(LogCatalogoPadrao partialEntity, int id)
        {
            throw new NotSupportedException();
        }

        [HttpPut("disabled")]
        public override Task<IActionResult> Put(LogCatalogoPadrao entity, int id)
        {
            throw new NotSupportedException();
        }

        [HttpPost]
        public async Task<IActionResult> Salvar([FromBody] CadastrarLogCatalogoPadraoInput dados, [FromServices] UsuarioLogado usuario)
        {
            // Runs the use case off the request thread. A non-success status becomes 400 with the
            // error, and success returns only the created log.
            var task = new Task<IActionResult>(delegate
            {
                var executarCatalogoPadrao = new CadastrarLogCatalogoPadrao();

                var output = executarCatalogoPadrao.Executar(dados, dbContext, transactionContext);

                if (output.Status != StatusOperacao.SUCESSO) { return BadRequest(output.Erro); }

                return Ok(output.Resultado.Log);
            });

            task.Start();
            await task;
            return task.Result;
        }

    }
}
