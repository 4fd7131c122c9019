/*
 * Offers two read-only endpoints over HTTP. One passes query-string filters to a listing use case.
 * The other runs a fixed SQL existence check through a helper that wraps the outcome in the same
 * result type the use cases return. Both start a cold task, await it, and turn a failed status
 * into a 400 response and a successful one into a 200 response.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.FonteReceita;
using Enterprise.UseCases.Pedido;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class FontesDeReceitaController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public FontesDeReceitaController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// The filter object is a complex type on a GET action, so its properties are bound from
        /// the request rather than from a JSON body.
        /// </summary>
        [HttpGet("listar")]
        public async Task<IActionResult> Listar(ListarFontesDeReceitaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<List<ListarFontesDeReceitaOutput>> resultadoOperacao = new ListarFontesDeReceita().Executar(filtros, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        /// <summary>
        /// Returns a boolean from a fixed query; the logged-in user is injected but not passed to
        /// the check.
        /// </summary>
        [HttpGet("verificarSeUtiliza")]
        public async Task<IActionResult> VerfificarSeUtiliza([FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // The helper runs the lambda and gives back a result wrapper, so the status check
                // below can treat this raw query like any other operation.
                ResultadoOperacao<bool> resultadoOperacao = Utils.ExecutarParaObterResultadoOperacao.Executar<bool>(() =>
                {
                    // The query takes no parameters, which is why null is passed; the SQL Server
                    // NOLOCK hint reads the table without taking shared locks, so rows that are
                    // not yet committed may count.
                    return DB.ExecutarSQL.VerificarExisteRegistro("SELECT ID FROM FONTERECEITA (NOLOCK)", dbContext, null);
                });


                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                // The boolean from the check is sent back as the response body.
                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }
    }
}
