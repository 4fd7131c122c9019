/*
 * ASP.NET Core controller that exposes HTTP endpoints for WhatsApp sessions, messages, logs and
 * the job that closes sessions. Most actions follow one pattern: build a new use-case object for
 * each call, run it inside a thread-pool task, then turn its ResultadoOperacao into 400 with Erro
 * when Status is not SUCESSO, or 200 with Resultado otherwise. The injected dbContext and
 * transactionContext are held per controller instance and handed to the use cases that take them.
 * The closing-job settings come from the static ConfiguracaoEncerramentoWhatsappStore, and the run
 * and event history come from separate history classes that this controller reads synchronously.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.MuWhatsapp;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// [ApiController] turns on attribute routing and binding-source inference, and returns an
    /// automatic 400 when model validation fails, before the action runs. The class route resolves
    /// to api/Whatsapp, so relative action routes such as "enviarMensagem" become
    /// api/Whatsapp/enviarMensagem.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class WhatsappController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor and read by enviarMensagemWhatsapp, which is the only
        /// action that passes a transaction context to its use case.
        /// </summary>
        private ITransactionContext transactionContext;
        /// <summary>
        /// Shared by every action in this instance that passes dbContext to a use case; no action
        /// here disposes it or saves changes itself.
        /// </summary>
        private EnterpriseDBContext dbContext;

        public WhatsappController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// A route starting with "/" ignores the api/[controller] prefix, so this action answers at
        /// exactly /api/MuWhatsapp/checarDisponibilidade.
        /// </summary>
        [Route("/api/MuWhatsapp/checarDisponibilidade")]
        [HttpGet]
        public async Task<IActionResult> checarDiponibilidadeAPiMuWhatsapp([FromServices] UsuarioLogado usuario)
        {

            // new Task plus Start() queues the lambda on the default scheduler, which is the
            // thread pool. The await lets the request thread go, and task.Result then reads an
            // already completed task without blocking. If the use case throws, the await rethrows
            // the exception instead of producing a BadRequest.
            var task = new Task<IActionResult>(() =>
            {
                // The injected usuario is not passed on, so the check runs the same way for every
                // caller.
                ResultadoOperacao<bool> resultado = new ValidarDisponibilidadeMuWhatsapp().Executar();
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("/api/Whatsapp/sessoes")]
        [HttpGet]
        public async Task<IActionResult> ListarSessoes([FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // GetValueOrDefault turns a null OidUsuario into 0, so an anonymous or incomplete
                // user still reaches the use case with id 0 and is not rejected here.
                ResultadoOperacao<ListarSessoesWhatsappOutput> resultado = new ListarSessoesWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault());
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Also an absolute route, so it lives under /api/Whatsapp/log and not under the class
        /// prefix. Query defaults: 500 lines, no filter, no specific file and JSON output.
        /// </summary>
        [Route("/api/Whatsapp/log")]
        [HttpGet]
        public async Task<IActionResult> ObterLog(
            [FromServices] UsuarioLogado usuario,
            [FromQuery] int linhas = 500,
            [FromQuery] string filtro = null,
            [FromQuery] string arquivo = null,
            [FromQuery] string formato = null)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Only linhas, filtro and arquivo reach the use case; formato is handled entirely
                // in this controller after the log is read.
                ResultadoOperacao<Enterprise.UseCases.MuWhatsapp.ObterLogMuWhatsapp.LogMuWhatsappOutput> resultado =
                    new Enterprise.UseCases.MuWhatsapp.ObterLogMuWhatsapp().Executar(linhas, filtro, arquivo);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Plain-text output is chosen only when formato equals "texto", ignoring case, so
                // "TEXTO" also works and any other value or null falls through to the JSON Ok.
                if (string.Equals(formato, "texto", StringComparison.OrdinalIgnoreCase))
                {
                    // The header lines start with "#" and end with a blank line before the log
                    // body. For example, Truncado true with LinhasRetornadas 500 gives "# linhas
                    // retornadas: 500 (truncado)". The "# filtro:" line appears only when Filtro
                    // is not null or whitespace.
                    string cabecalho =
                        $"# arquivo: {resultado.Resultado.Arquivo}\n" +
                        $"# modificado em (UTC): {resultado.Resultado.ModificadoEm:yyyy-MM-dd HH:mm:ss}\n" +
                        $"# linhas retornadas: {resultado.Resultado.LinhasRetornadas}" +
                        (resultado.Resultado.Truncado ? " (truncado)" : "") +
                        $"\n# disponiveis: {string.Join(", ", resultado.Resultado.ArquivosDisponiveis)}\n" +
                        (string.IsNullOrWhiteSpace(resultado.Resultado.Filtro) ? "" : $"# filtro: {resultado.Resultado.Filtro}\n") +
                        "\n";
                    // Content sets the content type explicitly, so the text is not run through the
                    // JSON formatter and keeps its line breaks.
                    return Content(cabecalho + resultado.Resultado.Conteudo, "text/plain; charset=utf-8");
                }

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Relative route, so POST api/Whatsapp/enviarMensagem; codigo and tipo come from the query
        /// string and the message itself from the JSON body.
        /// </summary>
        [Route("enviarMensagem")]
        [HttpPost]
        public async Task<IActionResult> enviarMensagemWhatsapp([FromQuery] string codigo, [FromQuery] string tipo, [FromBody] EnviarMensagemWhatsappInput dados, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // The use case gets the whole UsuarioLogado, not only its id, together with both
                // injected contexts.
                ResultadoOperacao<EnviarMensagemWhatsappOutput> resultado = new EnviarMensagemWhatsapp().Executar(dados, usuario, codigo, tipo, dbContext, this.transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// POST api/Whatsapp/Configurar; there is no body, only the codigo and tipo query values
        /// plus the user's id.
        /// </summary>
        [Route("Configurar")]
        [HttpPost]
        public async Task<IActionResult> ConfigurarNumeroVendedor([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<InicioSessaoOutput> resultado = new ConfigurarWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("obterQrCode")]
        [HttpGet]
        public async Task<IActionResult> obterQrCodeVendedor([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<string> resultado = new ObterQrCodeWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// An empty route with HttpDelete maps to DELETE api/Whatsapp, with codigo and tipo in the
        /// query string to select the session.
        /// </summary>
        [Route("")]
        [HttpDelete]
        public async Task<IActionResult> ApagarSessaoWhatsappVendedor([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<bool> resultado = new ApagarSessaoWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("obterNumero")]
        [HttpGet]
        public async Task<IActionResult> ObterNumeroConfiguradoEntidade([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<string> resultado = new ObterNumeroConfiguradoWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Paging defaults to page 1 with 10 items, and filtrarSessaoAtiva defaults to false. The
        /// values go to the use case unchanged, so any limits on page number or size have to come
        /// from there.
        /// </summary>
        [Route("listarNumeros")]
        [HttpGet]
        public async Task<IActionResult> ObterNumeroListaNumerosConfigurados([FromQuery] string tipo, [FromQuery] string busca, [FromServices] UsuarioLogado usuario, [FromQuery] int numeroPagina = 1, [FromQuery] int tamanhoPagina = 10, [FromQuery] bool filtrarSessaoAtiva = false)
        {

            var task = new Task<IActionResult>(() =>
            {
                // The argument order differs from the other use cases: tipo and busca come before
                // dbContext, and the paging values come after it.
                ResultadoOperacao<DB.Utils.PagedResult<ObterListaNumeroWhatsapp.DadosNumeroWhatsapp>> resultado = new ObterListaNumeroWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), tipo, busca, dbContext, numeroPagina, tamanhoPagina, filtrarSessaoAtiva);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("tirarPrint")]
        [HttpGet]
        public async Task<IActionResult> TirarPrintVendedor([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<string> resultado = new TirarPrintWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// telefone is bound from the route segment, e.g. GET
        /// api/Whatsapp/5511999999999/consultar?codigo=X&amp;tipo=Y gives telefone "5511999999999".
        /// </summary>
        [Route("{telefone}/consultar")]
        [HttpGet]
        public async Task<IActionResult> ConsultarNumeroWhatsappVendedor([FromQuery] string codigo, [FromQuery] string tipo, string telefone, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // The phone number is passed before codigo and tipo, which is a different order
                // from this action's own parameter list.
                ResultadoOperacao<ConsultarNumeroWhatsappOutput> resultado = new ConsultarNumeroWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), telefone, codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// messageId comes from the path segment after statusMensagem/, and codigo and tipo select
        /// the session in the query string.
        /// </summary>
        [Route("statusMensagem/{messageId}")]
        [HttpGet]
        public async Task<IActionResult> ConsultarStatusMensagemWhatsapp([FromQuery] string codigo, [FromQuery] string tipo, string messageId, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput> resultado = new ConsultarStatusMensagemWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), messageId, codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("statusSessao")]
        [HttpGet]
        public async Task<IActionResult> StatusSessao([FromQuery] string codigo, [FromQuery] string tipo, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<StatusSessaoWhatsappOutput> resultado = new StatusSessaoWhatsapp().Executar(usuario.OidUsuario.GetValueOrDefault(), codigo, tipo, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("diagnostico")]
        [HttpGet]
        public async Task<IActionResult> Diagnostico([FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The diagnostic use case gets the whole UsuarioLogado, not the numeric id used by
                // the session endpoints.
                ResultadoOperacao<DiagnosticoWhatsappOutput> resultado = new ObterDiagnosticoWhatsapp().Executar(usuario, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("encerrar-sessao")]
        [HttpPost]
        public async Task<IActionResult> EncerrarSessao([FromBody] EncerrarSessaoWhatsappInput dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The null-conditional access means a body that binds to null sends null codigo
                // and tipo to the use case instead of throwing here.
                ResultadoOperacao<EncerrarSessaoWhatsappOutput> resultado =
                    new EncerrarSessaoWhatsapp().Executar(dados?.codigo, dados?.tipo, dbContext, usuario);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("encerrar-orfaos")]
        [HttpPost]
        public async Task<IActionResult> EncerrarOrfaos([FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Takes no user, codigo or context, so the orphan cleanup does not depend on who
                // calls it.
                ResultadoOperacao<EncerrarOrfaosWhatsappOutput> resultado = new EncerrarOrfaosWhatsapp().Executar();
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("configuracao-encerramento")]
        [HttpGet]
        public async Task<IActionResult> ObterConfiguracaoEncerramento([FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // There is no use case and no failure branch: the response always returns 200 with
                // three properties read from the static store, the current configuration, whether
                // persistence is available and the last persisted write.
                return Ok(new
                {
                    configuracao = ConfiguracaoEncerramentoWhatsappStore.Obter(),
                    persistenciaDisponivel = ConfiguracaoEncerramentoWhatsappStore.PersistenciaDisponivel,
                    ultimaGravacaoPersistida = ConfiguracaoEncerramentoWhatsappStore.UltimaGravacaoPersistida
                });
            });
            task.Start();
            await task;
            return task.Result;
        }

        [Route("configuracao-encerramento")]
        [HttpPut]
        public async Task<IActionResult> AlterarConfiguracaoEncerramento([FromBody] ConfiguracaoEncerramentoWhatsapp dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The use case gets the body, the user and dbContext. On success the response has
                // the same three-property shape as the GET, so clients can read both the same way.
                ResultadoOperacao<ConfiguracaoEncerramentoWhatsapp> resultado =
                    new AlterarConfiguracaoEncerramentoWhatsapp().Executar(dados, usuario, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // The two store flags are read after Executar returns, so they reflect the store's
                // state after this change was attempted.
                return Ok(new
                {
                    configuracao = resultado.Resultado,
                    persistenciaDisponivel = ConfiguracaoEncerramentoWhatsappStore.PersistenciaDisponivel,
                    ultimaGravacaoPersistida = ConfiguracaoEncerramentoWhatsappStore.UltimaGravacaoPersistida
                });
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Unlike the other actions, this one has no UsuarioLogado parameter and passes usuario
        /// null explicitly, so the job runs with no user attached.
        /// </summary>
        [Route("interno/executar-job-encerramento")]
        [HttpPost]
        public async Task<IActionResult> ExecutarJobEncerramento()
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<ExecutarJobEncerramentoWhatsappOutput> resultado =
                    new ExecutarJobEncerramentoWhatsapp().Executar(usuario: null, dbContext: dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Runs synchronously with no task wrapper. It prefers the latest record from
        /// HistoricoExecucaoEncerramentoWhatsappMongo and falls back to the static
        /// ExecutarJobEncerramentoWhatsapp.ObterUltimaExecucao only when that lookup returns null.
        /// </summary>
        [Route("ultima-execucao-encerramento")]
        [HttpGet]
        public IActionResult ObterUltimaExecucaoEncerramento()
        {
            var resultado = new HistoricoExecucaoEncerramentoWhatsappMongo().ObterUltima();
            return Ok(resultado ?? ExecutarJobEncerramentoWhatsapp.ObterUltimaExecucao());
        }

        [Route("historico-encerramentos")]
        [HttpGet]
        public IActionResult ObterHistoricoEncerramentos([FromQuery] int limite = 20)
        {
            // limite defaults to 20 and goes to ObterUltimos unchanged; this action does not check
            // it for zero, negative or very large values.
            return Ok(new HistoricoExecucaoEncerramentoWhatsappMongo().ObterUltimos(limite));
        }

        /// <summary>
        /// eventos binds from repeated query keys, e.g. ?eventos=a&amp;eventos=b gives ["a", "b"],
        /// while evento takes a single value. desde and ate are optional bounds that stay null when
        /// they are absent.
        /// </summary>
        [Route("historico-eventos-sessao")]
        [HttpGet]
        public IActionResult ObterHistoricoEventosSessao(
            [FromQuery] int limite = 200,
            [FromQuery] string sessao = null,
            [FromQuery] string tipoSessao = null,
            [FromQuery] string evento = null,
            [FromQuery] DateTime? desde = null,
            [FromQuery] DateTime? ate = null,
            [FromQuery] List<string> eventos = null)
        {
            // Named arguments pass every filter as given, null included, so the history class
            // alone decides how an absent filter or the default limit of 200 is applied.
            var resultado = new HistoricoEventoSessaoWhatsapp().Listar(
                limite: limite,
                sessao: sessao,
                tipoSessao: tipoSessao,
                evento: evento,
                desde: desde,
                ate: ate,
                eventos: eventos);

            return Ok(resultado);
        }
    }
}
