/*
 * Serves GET api/PlanosDeContas/listar. The request filters and the logged-in user supplied by
 * dependency injection go to the ListarPlanosDeContas use case, and its Status decides between 200
 * with Resultado and 400 with Erro.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.Contabilidade;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Enterprise.Web.Controllers
{

    /// <summary>
    /// [controller] takes the class name without its Controller suffix, so this action's full route
    /// is api/PlanosDeContas/listar.
    /// </summary>
    [Route("api/[controller]")]
    public class PlanosDeContasController : ControllerBase
    {

        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        

        public PlanosDeContasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Listar(ListarPlanosDeContasInput filtros,
                                                                            [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {

                // The use case gets an authorization service built around the current user,
                // together with the database context shared by this controller.
                var resultado = new ListarPlanosDeContas(new AutorizacaoUsuarioServices(usuario))
                                                            .Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);


                return Ok(resultado.Resultado);

            });

            // A task built with new Task does not run until Start queues it. Awaiting it rethrows
            // any exception from the use case, so Result is read only after a successful run and
            // does not block.
            task.Start();
            await task;

            return task.Result;


        }

    }
}
