/*
 * Exposes bairro endpoints: a GET that runs ObterBairrosCadastrados for a name and a POST that
 * runs CadastrarBairro for a name. Each action wraps its use case in a cold Task, starts it on the
 * thread pool and awaits it. A status other than SUCESSO answers 400 with the error, and success
 * answers 200.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Bairro;
using Enterprise.UseCases.Bairro.Contratos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class BairrosController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;
        public BairrosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("{nomeBairro}")]
        public async Task<IActionResult> Buscar(string nomeBairro)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ObterBairrosCadastrados().Executar(nomeBairro, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                // On success only the Bairros list goes back, not the whole result object.
                return Ok(resultado.Resultado.Bairros);
            }); task.Start(); await task; return task.Result;
        }

        [HttpPost("{nomeBairro}")]
        public async Task<IActionResult> CadastrarBairroPorNome(string nomeBairro, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // A missing user oid becomes 0 through GetValueOrDefault. Only this write receives
                // the transaction context.
                var resultado = new CadastrarBairro().Executar(nomeBairro, usuario.OidUsuario.GetValueOrDefault(), dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            }); task.Start(); await task; return task.Result;
        }
    }
}
