/*
 * Serves GET endpoints that return category lists. Each one runs a category use case against the
 * injected database context inside a task that is started and then awaited. Two actions call
 * ObterCategoriasPorTipo with a type id and a first-level flag. They map an empty success to 404,
 * a non-empty success to 200 with the categories, and a failure to 400 with the error. The third
 * lists the descendants of one fixed parent category and returns the whole result on success.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Categoria;
using GalraRo.Core;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class TiposDeDocumentoController : BaseControllerMU
    {
        /// <summary>
        /// The transaction context is optional and defaults to null; both values are handed to the
        /// base controller, which exposes _dbContext.
        /// </summary>
        public TiposDeDocumentoController(Enterprise.DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext = null)
                : base(dbContext, transactionContext)
        {
        }

        [HttpGet]
        [ModelStateValidate]
        public async Task<IActionResult> Get(int? tipoDeDocumentoOid, bool? somentePrimeiroNivel, [FromServices] UsuarioLogado usuarioLogado)
        {
            // An invalid model state returns 400 with the state before any task is created.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The task is created unstarted, so the synchronous use case runs on a thread-pool
            // thread once Start is called; after the await, Result is already available and does
            // not block.
            var task = new Task<IActionResult>(() =>
            {
                // A missing or zero id falls back to 140, so a plain GET with no query gets that
                // type: tipoDeDocumentoOid=0 becomes 140.
                if (tipoDeDocumentoOid == null || tipoDeDocumentoOid.ToInt32() == 0)
                    tipoDeDocumentoOid = 140;

                // The first-level flag is true unless the caller sends false explicitly: null
                // gives true, true gives true, false gives false.
                var result = new ObterCategoriasPorTipo().Executar(
                    tipoDeDocumentoOid.ToInt32(),
                    (!somentePrimeiroNivel.HasValue || somentePrimeiroNivel.Value),
                    usuarioLogado, _dbContext);

                // A success with no categories is checked first and yields 404 rather than an
                // empty 200.
                if (result.Status == StatusOperacao.SUCESSO && result.Resultado.Categorias.Count == 0)
                    return NotFound("Nenhum registro encontrado.");

                if (result.Status == StatusOperacao.SUCESSO && result.Resultado.Categorias.Count > 0)
                    return Ok(result.Resultado.Categorias);

                // Both success cases above are covered, so only a non-success status reaches this
                // line.
                return BadRequest(result.Erro);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("TipoDeDocumentoDeBaixa")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterTipoDeDocumentoDeBaixa([FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var task = new Task<IActionResult>(() =>
            {
                // The type id is fixed and the first-level flag is false here, whereas Get
                // defaults that flag to true.
                var result = new ObterCategoriasPorTipo().Executar(
                    2331,
                    false,
                    usuarioLogado, _dbContext);

                if (result.Status == StatusOperacao.SUCESSO && result.Resultado.Categorias.Count == 0)
                    return NotFound("Nenhum registro encontrado.");

                if (result.Status == StatusOperacao.SUCESSO && result.Resultado.Categorias.Count > 0)
                    return Ok(result.Resultado.Categorias);

                return BadRequest(result.Erro);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("tiposDeCompromisso")]
        public async Task<IActionResult> ListarTiposDeCompromisso([FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The input is built before the task with a single fixed parent id.
            ListarCategoriasDescendentesInput input = new()
            {
                CategoriaSuperiorOid = new int[] { 10307 },
            };

            var task = new Task<IActionResult>(() =>
            {
                var result = new ListarCategoriasDescendentes().Executar(input, this._dbContext);

                if (result.Status != StatusOperacao.SUCESSO)
                    return BadRequest(result.Erro);

                // Unlike the other actions, an empty result still returns 200.
                return Ok(result.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }
    }
}
