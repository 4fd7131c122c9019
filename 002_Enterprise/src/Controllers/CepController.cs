/*
 * Looks up an address for the CEP in the route through BuscarEnderecoPorCep, passing the logged-in
 * user's oid and the database context, and maps the outcome to an HTTP response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases.Cep;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CepController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CepController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("{cep}")]
        public async Task<IActionResult> Buscar(string cep, [FromServices] UsuarioLogado usuario)
        {
            // The task is created unstarted and started below; awaiting it frees the request
            // thread and rethrows any exception from the use case.
            var task = new Task<IActionResult>(() =>
            {
                var input = new BuscarEnderecoPorCepInput()
                {
                    Cep = cep,
                    UsuarioOid = usuario.OidUsuario
                };

                var usecase = new BuscarEnderecoPorCep();
                var resultado = usecase.Executar(input, this.dbContext);
                // A failed status gives 400 with the error, success with a null Resultado gives
                // 404, and anything else gives 200 with the address.
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : resultado.Resultado == null ? (IActionResult)NotFound() : Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
