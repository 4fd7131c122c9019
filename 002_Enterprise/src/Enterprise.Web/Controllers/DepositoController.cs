/*
 * Exposes deposit-type lookups under api/Deposito, both backed by ListarTiposDeposito. One passes
 * a code taken from the route, and the other calls the same use case with an empty code. A
 * non-success status maps to 400 with the error, and success maps to 200 with the list.
 */
using Enterprise.DB;
using Enterprise.UseCases.Deposito;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class DepositoController : ControllerBase
    {
        private readonly EnterpriseDBContext _dbContext;

        public DepositoController(EnterpriseDBContext dbContext) {
            _dbContext = dbContext;
        }

        /// <summary>
        /// GET api/Deposito/listar is matched by the literal route below rather than this template,
        /// so listar is never received as a code.
        /// </summary>
        [HttpGet("{codigoDeposito}")]
        public async Task<IActionResult> ListarDeposito([FromRoute] string codigoDeposito) 
        {
            Task<IActionResult> tarefa = new(() =>
            {
                ResultadoOperacao<List<ListarTiposDeposito.DepositoOutput>> resultado = new ListarTiposDeposito().Executar(codigoDeposito, _dbContext);
                if(resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> ListarTodos() 
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // Passing string.Empty is the only difference from ListarDeposito. The use case
                // decides what an empty code returns.
                ResultadoOperacao<List<ListarTiposDeposito.DepositoOutput>> resultado = new ListarTiposDeposito().Executar(string.Empty, _dbContext);
                if(resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }
    }
}
