/*
 * Serves read-only HTTP endpoints for a receivable source document: the document itself, its
 * accounts receivable and its details. Each action first answers 400 when ModelState is invalid.
 * It then runs a use case on the thread pool through an explicitly started and awaited Task, with
 * the logged-in user and _dbContext. A status other than SUCESSO becomes a 400 carrying Erro.
 */
using Enterprise.UseCases.Financeiro.Comum;
using Enterprise.UseCases.Financeiro.Receber;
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
    public class DocumentosOrigemAReceberController : BaseControllerMU
    {
        /// <summary>
        /// transactionContext may be omitted and is handed to BaseControllerMU as given.
        /// </summary>
        public DocumentosOrigemAReceberController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext)
        {
        }

        /// <summary>
        /// Retorna DocumentoDeOrigemReceber de acordo com Oid informado.
        /// </summary>        
		[HttpGet("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> Get(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                var inputDocumentoDeOrigemReceberInput = new BuscarDocumentoDeOrigemReceberInput() { Oid = oid };
                // The Oid travels inside the input object, and the second and third arguments are
                // null; the use case answers with a list.
                var resultado =
                    new BuscarDocumentoDeOrigemReceber().Executar(inputDocumentoDeOrigemReceberInput, null, null, usuarioLogado, _dbContext);
                // Success with an empty list gives 404, and success with one item returns that
                // item. Every other case, including failure and success with several items, ends
                // in a 400 with resultado.Erro.
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.DocumentoDeOrigemReceber.Count == 0)
                { return NotFound(); }
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.DocumentoDeOrigemReceber.Count == 1)
                { return Ok(resultado.Resultado.DocumentoDeOrigemReceber[0]); }
                return BadRequest(resultado.Erro);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{oid}/contasAReceber")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarListaContasAPagar(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                // Shares the list use case with the payable controller, passing
                // ClassesMasterEn.ContaAReceber with the oid.
                var resultado = new BuscarListaDocumentosDoDocumentoDeOrigem().Executar(oid, ClassesMasterEn.ContaAReceber, usuarioLogado, _dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO) { return BadRequest(resultado.Erro); }
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{oid}/detalhes")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarDetalhesDoDocumentoDeOrigemReceber(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var task = new Task<IActionResult>(() =>
            {
                // Calls the shared note-details use case with
                // ClassesMasterEn.DocumentoOrigemAReceber and returns its Resultado unchanged.
                var resultado = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem().Executar(oid, ClassesMasterEn.DocumentoOrigemAReceber, usuarioLogado, _dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO) { return BadRequest(resultado.Erro); }
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
    }
}
