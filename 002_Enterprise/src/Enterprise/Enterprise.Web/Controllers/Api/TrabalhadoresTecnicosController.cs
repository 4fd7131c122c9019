/*
 * Serves the technical-worker (TrabalhadorTecnico) API. POST buscar runs
 * BuscarTrabalhadoresTecnicos with the posted filters, and GET {id} runs the same use case with an
 * Oid filter. Both set the logged-in user's Oid on the filters before searching. Both return 400
 * with the use case's error on any non-SUCESSO status.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.TrabalhadorTecnico;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class TrabalhadoresTecnicosController : ControllerBase
    {
        ITransactionContext transactionContext;
        EnterpriseDBContext dbContext;

        public TrabalhadoresTecnicosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] BuscarTrabalhadoresTecnicosInput filtros
                                              , [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Overwrites any UsuarioOid from the body with the session user's id, so the use
                // case receives the logged-in user rather than one chosen by the client.
                filtros.UsuarioOid = usuario.OidUsuario;
                var resultado = new BuscarTrabalhadoresTecnicos().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado.TrabalhadoresTecnicos);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Instead of a separate lookup, reuses the search with only Oid and the user set, leaving
        /// every other filter at its default.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> Get(int id, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var filtros = new BuscarTrabalhadoresTecnicosInput()
                {
                    Oid = id,
                    UsuarioOid = usuario.OidUsuario
                };
                var resultado = new BuscarTrabalhadoresTecnicos().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                // Takes the first entry of the filtered list, which assumes the Oid matched. An
                // empty list makes the indexer throw, and that exception surfaces through the
                // awaited task rather than as 404.
                return Ok(resultado.Resultado.TrabalhadoresTecnicos[0]);
            });

            task.Start();
            await task;

            return task.Result;
        }

    }
}
