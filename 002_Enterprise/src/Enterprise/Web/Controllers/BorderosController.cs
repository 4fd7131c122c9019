/*
 * Lists borderos to pay and to receive through POST endpoints that take their filters in the JSON
 * body. Each action builds its list use case with an AutorizacaoUsuarioServices for the injected
 * UsuarioLogado. It then runs ExecutarPaginado against the inherited context inside a thread-pool
 * Task. The answer is 400 with the error or 200 with the whole result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Bordero;
using Enterprise.UseCases.Seguranca;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class BorderosController : BaseControllerMU
    {
        /// <summary>
        /// The transaction context is optional and defaults to null. Neither action passes it on.
        /// </summary>
        public BorderosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext)
        {
        }

        [HttpPost("pagar/listar")]
        public async Task<IActionResult> ListarBorderosAPagar([FromBody] ListarBorderosAPagarInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // A fresh use case and authorization wrapper are built for each request, so no
                // state carries over between calls.
                var resultado = new ListarBorderosAPagar(new AutorizacaoUsuarioServices(usuario)).ExecutarPaginado(filtros, this._dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            }); task.Start(); await task; return task.Result;
        }


        [HttpPost("receber/listar")]
        public async Task<IActionResult> ListarBorderosAReceber([FromBody] ListarBorderosAReceberInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarBorderosAReceber(new AutorizacaoUsuarioServices(usuario)).ExecutarPaginado(filtros, this._dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            }); task.Start(); await task; return task.Result;
        }
    }
}
