/*
 * Reports certificate validity by running ObterValidadeCertificado, which takes no input at all,
 * not even the user or database context. The use case runs on a started task, and its status is
 * mapped to 200 with the result or 400 with the error.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.UseCases.CertificadoItau;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;

namespace Enterprise.Web.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class CertificadosController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CertificadosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [Route("ObterValidadeCertificado")]
        [HttpGet]
        public async Task<IActionResult> ObterValidade([FromServices] UsuarioLogado usuario)
        {
            // The task starts cold and is started explicitly; by the time Result is read the await
            // has completed, so reading it does not block.
            var task = new Task<IActionResult>(() =>
            {
                ObterValidadeCertificado usecase = new ObterValidadeCertificado();

                var resultado = usecase.Executar();
                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : (IActionResult)BadRequest(resultado.Erro);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
