/*
 * Lists cashback entries matching filters taken from the request. ListarCashback runs with the
 * database context on a started task, and the response is 200 with the result or 400 with the use
 * case's error.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.UseCases.Cashback;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CashbackController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CashbackController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// filtros has no binding-source attribute and the class lacks [ApiController], so model
        /// binding fills it from request values such as the query string.
        /// </summary>
        [HttpGet("listar")]
        public async Task<IActionResult> Buscar(ListarCashbackInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var usecase = new ListarCashback();
                var resultado = usecase.Executar(filtros, this.dbContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
