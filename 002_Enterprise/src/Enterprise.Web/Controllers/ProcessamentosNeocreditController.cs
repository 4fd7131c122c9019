/*
 * Drives a processing record, chosen by its route id, through three use cases: sending it out,
 * processing a returned payload, and patching its status. Each action builds a Log named after the
 * controller and the HTTP verb. It then runs its use case inside a started and awaited task and
 * returns 400 with Erro on any non-success status. Enviar and AlterarStatus return only the
 * Processamento part of the result. Processar returns the whole Resultado and is the only action
 * that reads the injected user.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases;
using Enterprise.UseCases.ProcessamentoNeoCredit;
using Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ProcessamentosNeocreditController : ControllerBase
    {
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public ProcessamentosNeocreditController(EnterpriseDBContext dbContext, ITransactionContext transactionContext ,IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// The id binds from the route segment, so a POST to .../5/Enviar acts on record 5.
        /// </summary>
        [HttpPost("{id}/Enviar")]
        public async Task<IActionResult> Enviar(int id, [FromServices] UsuarioLogado usuario)
        {
            var log = new Log(nameof(ProcessamentosNeocreditController), metodo: "POST - Enviar");

            var task = new Task<IActionResult>(() =>
            {
                // A new communication object is created for each request and handed to the use
                // case along with the database and transaction contexts.
                var resultado = new EnviarProcessamentoNeocredit()
                                    .Executar(id, dbContext, transactionContext, new ComunicacaoNeocredit());


                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Processamento);

            });

            task.Start();
            await task;

            return task.Result;
        }

        [HttpPost("{id}/Processar")]
        public async Task<IActionResult> Processar(int id, [FromBody] ProcessarRetornoNeocreditInput dadosNeocredit, [FromServices] UsuarioLogado usuario)
        {
            var log = new Log(nameof(ProcessamentosNeocreditController), metodo: "POST - Processar");

            var task = new Task<IActionResult>(() =>
            {
                // OidUsuario is nullable. Reading Value when it is null throws
                // InvalidOperationException inside the task, and the await below rethrows it
                // instead of producing a 400.
                var resultado = new ProcessarRetornoNeocredit()
                                    .Executar(id, usuario.OidUsuario.Value, dadosNeocredit, dbContext, transactionContext);


                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);

            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// This is a PATCH with a JSON body; the use case receives only the route id and the body,
        /// with no user.
        /// </summary>
        [HttpPatch("{id}/AlterarStatus")]
        public async Task<IActionResult> AlterarStatus(int id, [FromBody] AtualizarProcessamentoNeocreditInput dadosAtualizar, [FromServices] UsuarioLogado usuario)
        {
            var log = new Log(nameof(ProcessamentosNeocreditController), metodo: "PATCH - AlterarStatus");

            var task = new Task<IActionResult>(() =>
            {
                var resultado = new AtualizarProcessamentoNeocredit()
                                    .Executar(id, dadosAtualizar, dbContext, transactionContext);


                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Processamento);

            });

            // Awaiting a task created with new Task works only because Start has queued it first;
            // without Start the await would never complete.
            task.Start();
            await task;

            return task.Result;
        }
    }
}
