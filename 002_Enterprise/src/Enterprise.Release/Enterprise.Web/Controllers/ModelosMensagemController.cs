/*
 * Serves HTTP endpoints under api/ModelosMensagem for message templates. It lists event types and
 * the masks for one event, queries templates, and creates, changes and deletes them. Every action
 * wraps a use-case object in a Task started on the thread pool and runs its Executar method with
 * the injected EnterpriseDBContext. A status of SUCESSO yields 200 with Resultado, and any other
 * status yields 400 with Erro. Read actions pass only the database context, while write actions
 * also pass the ITransactionContext and the logged-in UsuarioLogado resolved from services.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.Mensageria.ModeloMensagem;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ModelosMensagemController : ControllerBase
    {
        /// <summary>
        /// Passed only to the create, change and delete use cases; the read actions never use it.
        /// </summary>
        private ITransactionContext transactionContext;
        /// <summary>
        /// Database context handed to every use case; each task body reads it from a thread-pool
        /// thread rather than the request thread.
        /// </summary>
        private EnterpriseDBContext dbContext;

        public ModelosMensagemController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }
        [HttpGet("Eventos")]
        public async Task<IActionResult> ListarTiposEventosModelosMensagem()
        {
            // The Task is built cold and runs only once Start is called below; awaiting it frees
            // the request thread while the synchronous use case works.
            var task = new Task<IActionResult>(() =>
            {
                var buscarModelosMensagens = new ListarTiposEventosModelosMensagens().Executar(dbContext);
                if (buscarModelosMensagens.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarModelosMensagens.Erro);

                return Ok(buscarModelosMensagens.Resultado);
            });

            task.Start();
            await task;
            // The task has already finished after the await, so Result returns at once without
            // blocking.
            return task.Result;
        }

        /// <summary>
        /// For example, GET api/ModelosMensagem/Eventos/X/Mascaras binds nomeInterno to "X" from
        /// the route.
        /// </summary>
        [HttpGet("Eventos/{nomeInterno}/Mascaras")]
        public async Task<IActionResult> ListarMascarasModeloMensagemPorEventoMensageria([FromRoute] string nomeInterno)
        {
            var task = new Task<IActionResult>(() =>
            {
                var buscarModelosMensagens = new ListarMascarasModeloMensagemPorEventoMensageria().Executar(nomeInterno, dbContext);
                if (buscarModelosMensagens.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarModelosMensagens.Erro);

                return Ok(buscarModelosMensagens.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Both filters are nullable query values, so a request without them still reaches the use
        /// case with idEvento and codigoFilial as null.
        /// </summary>
        [HttpGet("")]
        public async Task<IActionResult> ObterModeloMensagem([FromQuery] int? idEvento, [FromQuery] string? codigoFilial, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The caller is passed along with the filters, so the use case can take the
                // logged-in user into account.
                var buscarModelosMensagens = new ObterModelosMensagens().Executar(idEvento, codigoFilial, usuario, dbContext);
                if (buscarModelosMensagens.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarModelosMensagens.Erro);

                return Ok(buscarModelosMensagens.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("")]
        public async Task<IActionResult> CadastrarModeloMensagem([FromBody] CadastrarModeloMensagemInput dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The use case decides what counts as failure; any status other than SUCESSO
                // becomes a 400 carrying its Erro.
                var salvarModelo = new CadastrarModeloMensagem().Executar(dados, usuario, dbContext, transactionContext);
                if (salvarModelo.Status != StatusOperacao.SUCESSO)
                    return BadRequest(salvarModelo.Erro);

                return Ok(salvarModelo.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// id comes from the route and the new data from the JSON body; both go to the use case
        /// together with the caller and the transaction context.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<IActionResult> AlterarModeloMensagem([FromRoute] int id, [FromBody] AlterarModeloMensagemInput dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var salvarModelo = new AlterarModeloMensagem().Executar(id, dados, usuario, dbContext, transactionContext);
                if (salvarModelo.Status != StatusOperacao.SUCESSO)
                    return BadRequest(salvarModelo.Erro);

                return Ok(salvarModelo.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Deletion takes only the route id and the caller; the response body is whatever Resultado
        /// the delete use case returns.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeletarModeloMensagem([FromRoute] int id, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var deletarModelo = new DeletarModeloMensagem().Executar(id, usuario, dbContext, transactionContext);
                if (deletarModelo.Status != StatusOperacao.SUCESSO)
                    return BadRequest(deletarModelo.Erro);

                return Ok(deletarModelo.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
    }
}
