/*
 * Serves supplier lookups over HTTP: one fetches a single supplier by the integer id in the route,
 * and one lists suppliers matching three optional query-string values. Each action runs its use
 * case against the injected database context inside a cold task that is started and awaited, then
 * maps a failed status to a 400 response and success to a 200 response.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Fornecedor;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class FornecedoresController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public FornecedoresController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// The route template limits this action to a single segment after api/Fornecedores, and
        /// that segment binds to the integer oid.
        /// </summary>
        [HttpGet("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> Obter(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The route id is passed to the lookup unchanged, and the logged-in user is not
                // used in the call.
                ResultadoOperacao<FornecedorOutput> resultadoOperacao = new BuscarFornecedor().Executar(oid, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        /// <summary>
        /// Handles a GET on the bare api/Fornecedores route, so it does not clash with the action
        /// above that needs an id segment.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ListarTodos(string cpfCnpjNome, string codigoFornecedor, string inscricaoEstadual)
        {
            var task = new Task<IActionResult>(() =>
            {
                // All three search values come from the query string and are null when absent; the
                // use case receives them as given.
                ResultadoOperacao<ListarTodosFornecedoresOutput> resultadoOperacao = new ListarFornecedores().Executar(cpfCnpjNome, codigoFornecedor, inscricaoEstadual, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                // Only the supplier list from the output object is returned.
                return Ok(resultadoOperacao.Resultado.Fornecedores);
            });

            task.Start();

            await task;

            return task.Result;
        }
    }
}
