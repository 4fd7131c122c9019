/*
 * Exposes a GET endpoint that lists the receiving locations for the logged-in user and turns the
 * use case result into HTTP responses: 404 when the list is empty, 200 with the list when it has
 * items, and 400 with the error otherwise.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.PessoaBancaria;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class LocaisDeRecebimentoController : BaseControllerMU
    {
        public LocaisDeRecebimentoController(DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext)
        {
        }

        [HttpGet]
        [ModelStateValidate]
        public async Task<IActionResult> Get([FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid) return BadRequest(ModelState);

            // The use case runs synchronously inside a cold task that Start queues on the default
            // scheduler. Awaiting it frees the request thread, so reading Result afterwards does
            // not block.
            var task = new Task<IActionResult>(delegate
            {
                ResultadoOperacao<ListarLocalDeRecebimentoOutput> output = new ListarLocalDeRecebimento().Executar(usuarioLogado, _dbContext);
                if (output.Status == StatusOperacao.SUCESSO && output.Resultado.LocalDeRecebimento.Count == 0)
                    return NotFound();
                else if (output.Status == StatusOperacao.SUCESSO && output.Resultado.LocalDeRecebimento.Count > 0)
                    return Ok(output.Resultado.LocalDeRecebimento);
                return BadRequest(output.Erro);
            });

            task.Start();

            await task;

            return task.Result;
        }
    }
}
