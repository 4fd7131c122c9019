/*
 * Exposes three HTTP endpoints for boleto integration tokens and boleto settlement. Each one hands
 * its input to a use case object and turns that result's Status into either 200 with Resultado or
 * an error response. The two token actions take the logged-in user from dependency injection. The
 * settlement action instead reads a bearer token from the Authorization header, passes it to its
 * use case, and maps an invalid-token message to 401. Every action runs its use case inside a task
 * that is started and then awaited before its result is returned.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Boleto;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Seguranca.Contratos;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;

namespace Enterprise.Web.Controllers
{

    [Route("api/[controller]")]
    public class PlugBoletoController : ControllerBase
    {
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;

        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public PlugBoletoController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// Binds the input from the JSON body and passes the transaction context to the use case,
        /// unlike the GET counterpart below.
        /// </summary>
        [HttpPost("GerarTokenIntegracaoPlugBoletoPorBanco")]
        public async Task<IActionResult> GerarTokenIntegracaoPlugBoletoPorBanco([FromBody] TokenIntegracaoPlugBoletoInput input,
                                                                                    [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {

                var resultado = new GerarTokenIntegracaoPlugBoletoPorBanco().Executar(input, usuario, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);


                return Ok(resultado.Resultado);

            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Binds the same input type from the query string rather than the body, and calls its use
        /// case without a transaction context.
        /// </summary>
        [HttpGet("ObterTokenIntegracaoPlugBoletoPorBanco")]
        public async Task<IActionResult> ObterTokenIntegracaoPlugBoletoPorBanco([FromQuery] TokenIntegracaoPlugBoletoInput input,
                                                                                    [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {

                var resultado = new ObterTokenIntegracaoPlugBoletoPorBanco().Executar(input, usuario, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);


                return Ok(resultado.Resultado);

            });

            task.Start();
            await task;

            return task.Result;
        }

        [HttpPost("LiquidarBoletoIntegracaoTecnoSpeed")]
        public async Task<IActionResult> LiquidarBoletoIntegracaoTecnoSpeed([FromBody] BoletoLiquidadoSimplificadoInput input)
        {
            // No user is injected into this action; the caller is identified only by the token
            // taken from this header.
            var authHeader = HttpContext.Request.Headers["Authorization"].ToString();

            // Strips a case-insensitive Bearer prefix and trims the rest, so "bearer  abc " yields
            // "abc". A header without the prefix is passed on unchanged and untrimmed.
            string token = authHeader?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true
                ? authHeader.Substring("Bearer ".Length).Trim()
                : authHeader;

            var task = new Task<IActionResult>(() =>
            {

                var resultado = new LiquidarBoletoIntegracaoTecnoSpeed()
                       .Executar(input, token, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    // Only an error whose message contains the exact, case-sensitive text "Token
                    // inválido" becomes 401, and a null Erro or Mensagem falls through to 400. The
                    // 401 body is the bare message: "Erro na validação dos dados: Token inválido"
                    // becomes "Token inválido", while 400 returns the whole Erro object.
                    if (resultado.Erro?.Mensagem?.Contains("Token inválido") ?? false)
                        return Unauthorized(resultado.Erro.Mensagem.Replace("Erro na validação dos dados:", "", StringComparison.OrdinalIgnoreCase).Trim());

                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);

            });

            // Start queues the task first. If the use case throws, await rethrows the exception,
            // so Result is read only after a successful run and never blocks.
            task.Start();
            await task;

            return task.Result;
        }
    }
}
