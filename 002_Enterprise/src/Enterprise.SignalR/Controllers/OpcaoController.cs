/*
 * Exposes a GET endpoint that runs the ListarOpcoes use case against the injected database context
 * and returns its option list, or a 400 carrying the use case's error when the status is anything
 * other than SUCESSO.
 */
using System.Threading.Tasks;
using Enterprise.Application.ContextoOferta.Inputs;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases;
using Enterprise.UseCases.Opcao;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class OpcaoController : ControllerBase
    {
        private ITransactionContext transactionContext { get; set; }
        private EnterpriseDBContext dbContext;

        public OpcaoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> ListarOpcoes() => await Task.Run<IActionResult>(() =>
        {
            // The synchronous use case runs inside Task.Run, so it executes on a thread-pool
            // thread. On success only Resultado.Opcoes is sent, not the whole output object.
            ResultadoOperacao<ListaOpcoesOutput> resultado = new ListarOpcoes().Executar(dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.Opcoes);
        });

    }
}
