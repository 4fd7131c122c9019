/*
 * Serves read-only HTTP endpoints for a payable source document: the document itself, its accounts
 * payable and its details. Each action first rejects an invalid ModelState with a 400. It then
 * runs its use case on the thread pool through a started and awaited Task, passing the logged-in
 * user and _dbContext. A status other than SUCESSO becomes a 400 carrying Erro.
 */
using Enterprise.UseCases.Financeiro.Comum;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Enterprise.UseCases;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class DocumentosOrigemAPagarController : BaseControllerMU
    {
        /// <summary>
        /// transactionContext is optional and is forwarded to BaseControllerMU unchanged.
        /// </summary>
        public DocumentosOrigemAPagarController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext)
        {
        }

        /// <summary>
        /// Retorna DocumentoDeOrigemPagar de acordo com Oid informado.
        /// </summary>        
        [HttpGet("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> Get(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                var inputDocumentoDeOrigemPagarInput = new BuscarDocumentoDeOrigemPagarInput() { Oid = oid };
                // The use case receives the Oid inside its input object, with null for its second
                // and third arguments, and returns a list.
                var resultado =
                    new BuscarDocumentoDeOrigemPagar().Executar(inputDocumentoDeOrigemPagarInput, null, null, usuarioLogado, _dbContext);
                // Outcome depends on the count. Success with 0 items gives 404, and success with
                // exactly 1 gives 200 with that item. Anything else, a failure or a success with 2
                // or more items, falls through to a 400 with resultado.Erro.
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.DocumentoDeOrigemPagar.Count == 0)
                { return NotFound(); }
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.DocumentoDeOrigemPagar.Count == 1)
                { return Ok(resultado.Resultado.DocumentoDeOrigemPagar[0]); }
                return BadRequest(resultado.Erro);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{oid}/contasAPagar")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarListaContasAPagar(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                // Uses the same list use case as the receivable controller; here
                // ClassesMasterEn.ContaAPagar is passed alongside the oid.
                var resultado = new BuscarListaDocumentosDoDocumentoDeOrigem().Executar(oid, ClassesMasterEn.ContaAPagar, usuarioLogado, _dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO) { return BadRequest(resultado.Erro); }
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{oid}/detalhes")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarDetalhesDoDocumentoDeOrigemPagar(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                // Details come from the shared note-details use case called with
                // ClassesMasterEn.DocumentoOrigemPagar, and its Resultado is returned as is.
                var resultado = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem().Executar(oid, ClassesMasterEn.DocumentoOrigemPagar, usuarioLogado, _dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO) { return BadRequest(resultado.Erro); }
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
    }
}
