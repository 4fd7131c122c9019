/*
 * Serves parameter lookups through the ObterParametros use case. One endpoint takes the whole
 * filter from the request body. The other builds the filter from a query-string internal name and
 * the logged-in user's company id. Both call Executar with the database context and true, and
 * return 400 with Erro unless the status is SUCESSO.
 */
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ParametrosController : ControllerBase
    {
        private ITransactionContext transactionContext { get; set; }
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public ParametrosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// The filter is bound from the JSON body of this POST and goes to the use case unchanged.
        /// </summary>
        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] ObterParametroInput filtros) => await Task.Run<IActionResult>(() =>
        {
            ResultadoOperacao<ObterParametroOutput> resultado = new ObterParametros().Executar(filtros, dbContext, true);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        [HttpGet("empresa/buscar")]
        public async Task<IActionResult> BuscarParametroEmpresa(string nomeInterno, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            // OidItem is set to the caller's company. OidEmpresa.Value throws when the user has no
            // company id, so such a request fails before the use case runs.
            ObterParametroInput filtros = new ObterParametroInput()
            {
                NomeInterno = nomeInterno,
                OidItem = usuario.OidEmpresa.Value
            };

            ResultadoOperacao<ObterParametroOutput> resultado = new ObterParametros().Executar(filtros, dbContext, true);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });
    }
}
