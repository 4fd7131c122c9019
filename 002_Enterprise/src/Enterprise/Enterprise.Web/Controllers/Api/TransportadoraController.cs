/*
 * Serves carrier (Transportadora) lookups in three ways: by code, all carriers, and a filtered
 * search. The first two share the ListarTransportadora use case and differ only in passing a code
 * or null. The search sends BuscarTransportadoraInput to BuscarTransportadora. Each runs on a
 * started-and-awaited task and returns the Transportadoras list with 200, or the error with 400.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System;
using Enterprise.UseCases.Transportadora;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class TransportadoraController : ControllerBase
    {
        private readonly ITransactionContext _transactionContext;
        private readonly EnterpriseDBContext _dbContext;

        public TransportadoraController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            _transactionContext = transactionContext;
            _dbContext = dbContext;
        }

        /// <summary>
        /// The code arrives as a route segment. GET api/Transportadora/listar does not land here,
        /// because ASP.NET Core ranks the literal "listar" route of ListarTodos above this
        /// parameter route.
        /// </summary>
        [HttpGet("{codigoTransportadora}")]
        public async Task<IActionResult> Listar([FromRoute] string codigoTransportadora)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new ListarTransportadora().Executar(codigoTransportadora, _dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado.Transportadoras);
            });

            task.Start();
            await task;

            return task.Result;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> ListarTodos()
        {
            var task = new Task<IActionResult>(() =>
            {
                // Passes null where Listar passes the route code. How null is treated is decided
                // by ListarTransportadora.
                var resultado = new ListarTransportadora().Executar(null, _dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado.Transportadoras);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Takes its filters from the JSON body, unlike the GET actions above, which send no input
        /// besides the optional code.
        /// </summary>
        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] BuscarTransportadoraInput filtros)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new BuscarTransportadora().Executar(filtros, _dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Transportadoras);
            });

            task.Start();
            await task;

            return task.Result;
        }
    }
}
