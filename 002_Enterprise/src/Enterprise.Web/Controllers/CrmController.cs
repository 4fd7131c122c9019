/*
 * Exposes one POST endpoint, api/Crm/gerarCrmObra, which stamps the logged-in user's id onto the
 * request body and passes it, with the injected database and transaction contexts, to the
 * GerarCrmObra use case. A non-success status becomes 400 with its error, and success becomes 200
 * with its result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.CRM;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;


namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CrmController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;
        public CrmController(
             EnterpriseDBContext dbContext,
             ITransactionContext transactionContext,
             IObterDadosUsuarioPorToken obterDadosUsuarioPorToken
            )
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }


        [HttpPost("gerarCrmObra")]
        public async Task<IActionResult> Buscar([FromBody] GerarCrmObraInput input, string token, [FromServices] UsuarioLogado usuario)
        {
            // The body is built as a cold task and started below. Any exception thrown inside, for
            // example when OidUsuario has no value, is rethrown at the await.
            Task<IActionResult> tarefa = new(() =>
            {
                // The user id from the injected UsuarioLogado overwrites whatever UsuarioOid the
                // client sent in the body.
                input.UsuarioOid = usuario.OidUsuario.Value;

                ResultadoOperacao<GerarCrmObraOutput> resultado = new UseCases.CRM.GerarCrmObra().Executar(input, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }
    }
}
