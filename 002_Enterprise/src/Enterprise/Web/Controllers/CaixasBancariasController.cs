/*
 * Exposes two listings: ListarCaixasBancarias and ListarContasCorrentesECaixas. Listar runs
 * synchronously on the request thread, with filters bound from the query string.
 * ListarContasCorrentesECaixas takes body filters and builds its use case with
 * AutorizacaoUsuarioServices for the injected user. It runs paged inside a thread-pool Task that
 * is started and awaited. In both actions a status other than SUCESSO answers 400 with the error.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Bordero;
using Enterprise.UseCases.CaixaBancaria;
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
    public class CaixasBancariasController : ControllerBase
    {
        private readonly ITransactionContext _transactionContext;
        private readonly EnterpriseDBContext _dbContext;
        public CaixasBancariasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            _transactionContext = transactionContext;
            _dbContext = dbContext;
        }

        [HttpGet("listar")]
        public IActionResult Listar([FromQuery] ListarCaixasBancariasInput filtros)
        {
            var resultado = new ListarCaixasBancarias().Executar(filtros, this._dbContext);
            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);
            // On success only CaixaBancaria is sent, not the whole result object.
            return Ok(resultado.Resultado.CaixaBancaria);
        }


        [HttpPost("listarContasCorrentesECaixas")]
        public async Task<IActionResult> ListarContasCorrentesECaixas([FromBody] ListarContasCorrentesECaixasInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarContasCorrentesECaixas(new AutorizacaoUsuarioServices(usuario)).ExecutarPaginado(filtros, this._dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                // Unlike Listar, this returns the whole paged result object.
                return Ok(resultado.Resultado);
            }); task.Start(); await task; return task.Result;
        }
    }
}
