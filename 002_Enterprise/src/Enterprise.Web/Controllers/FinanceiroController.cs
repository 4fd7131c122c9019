/*
 * Serves financial lookup lists over HTTP. One action sends body filters to a use case built with
 * an authorization service for the logged-in user. The other four each run the same
 * descendant-category use case with fixed parent category ids and the first-level-only flag set.
 * All of them use the same pattern: start a cold task, await it, and turn the result wrapper into
 * a 400 response on failure or a 200 response with the result on success.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Categoria;
using Enterprise.UseCases.Financeiro;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class FinanceiroController : ControllerBase
    {
        /// <summary>
        /// Both references are set once in the constructor and never reassigned, because they are
        /// readonly.
        /// </summary>
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;

        public FinanceiroController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// The filters are read from the JSON request body, so this endpoint is a POST.
        /// </summary>
        [HttpPost("consultas/locaisportadores")]
        public async Task<IActionResult> ListarLocaisPortadores([FromBody] ListarLocaisPortadoresInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The use case gets an authorization service that wraps the current user, so its
                // checks depend on who is calling, unlike the use cases built with no arguments
                // elsewhere.
                var resultOperation = new ListarLocaisPortadores(new UseCases.Seguranca.AutorizacaoUsuarioServices(usuario));
                // The result is a list, and on success it is returned whole.
                ResultadoOperacao<List<ListarLocaisPortadoresOutput>> resultadoExecucao = resultOperation.Executar(filtros, dbContext);

                if (resultadoExecucao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoExecucao.Erro);

                return Ok(resultadoExecucao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("consultas/tiposdecobranca")]
        public async Task<IActionResult> ListarTiposDeCobranca([FromServices] UsuarioLogado usuario)
        {
            // This model-state check runs on the request thread before any task is created; if it
            // fails, the validation errors come back as a 400 response.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // A new input object is built for each request, so the fixed settings below cannot
            // leak between calls.
            var input = new ListarCategoriasDescendentesInput();

            // The fixed parent id 2481 chooses which category's children this endpoint lists.
            input.CategoriaSuperiorOid = new int[] { 2481 };

            // Set on every request here; the other category endpoints in this controller set the
            // same flag.
            input.ConsiderarApenasPrimeiroNivel = true;

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<List<ListarCategoriasDescendentesOutput>> resultadoOperacao = new ListarCategoriasDescendentes().Executar(input, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("consultas/tiposdevencimento")]
        public async Task<IActionResult> ListarTiposDeVencimento([FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var input = new ListarCategoriasDescendentesInput();

            // Same flow as the action above, with the fixed parent id 1163.
            input.CategoriaSuperiorOid = new int[] { 1163 };

            input.ConsiderarApenasPrimeiroNivel = true;

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<List<ListarCategoriasDescendentesOutput>> resultadoOperacao = new ListarCategoriasDescendentes().Executar(input, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("consultas/situacoesdosdocumentos")]
        public async Task<IActionResult> ListarTiposDeSituacoesDocumentos([FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var input = new ListarCategoriasDescendentesInput();

            // Same flow again, with the fixed parent id 2345.
            input.CategoriaSuperiorOid = new int[] { 2345 };

            input.ConsiderarApenasPrimeiroNivel = true;

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<List<ListarCategoriasDescendentesOutput>> resultadoOperacao = new ListarCategoriasDescendentes().Executar(input, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("consultas/tiposdeacompanhamento")]
        public async Task<IActionResult> ListarTiposDeAcompanhamento([FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var input = new ListarCategoriasDescendentesInput();

            // Two parent ids are sent at once, so the children of both parents come back in one
            // list.
            input.CategoriaSuperiorOid = new int[] { 26723, 59 };

            input.ConsiderarApenasPrimeiroNivel = true;

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<List<ListarCategoriasDescendentesOutput>> resultadoOperacao = new ListarCategoriasDescendentes().Executar(input, dbContext);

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
