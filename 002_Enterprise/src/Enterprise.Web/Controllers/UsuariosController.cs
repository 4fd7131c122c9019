/*
 * Serves the api/Usuarios endpoints for login, user data by token, user name listings and search,
 * app session listing, removal and closing of stale sessions, and licensing token validation. Each
 * action builds or receives an input and calls a use case's Executar with the inherited dbContext,
 * often with a fresh TransactionContext. A SUCESSO status becomes 200 with Resultado (or part of
 * it), and any other status becomes 400 with Erro. ObterDadosPorToken is the one action that skips
 * the status check. All actions but EncerrarSessoesZumbisInterno run that work inside a Task that
 * is started, awaited and then read through Result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Seguranca;
using static Enterprise.UseCases.Seguranca.EncerrarSessoesAplicativoZumbis;
using static Enterprise.UseCases.Seguranca.ListarSessoes;
using static Enterprise.UseCases.Seguranca.RemoverSessaoAplicativo;
using static Enterprise.UseCases.Seguranca.ValidarTokenLicenciamento;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Usuario.ListarNomesUsuarios;
using Enterprise.Utils.Licenciamento;
using GalraRo.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers;

[Route("api/[controller]")]
public class UsuariosController : BaseCRUDController<Usuario, int>
{
    /// <summary>
    /// Services injected for login and token lookup. ObterDadosUsuario is never called here
    /// directly; it is handed to ObterDadosUsuarioPorToken.Executar.
    /// </summary>
    private IFazerLoginUsuario FazerLoginUsuario { get; set; }
    private IObterDadosUsuarioPorToken ObterDadosUsuarioPorToken { get; set; }
    private IObterDadosUsuario ObterDadosUsuario { get; set; }
    public UsuariosController(EnterpriseDBContext context, IFazerLoginUsuario fazerLoginUsuario, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken, IObterDadosUsuario obterDadosUsuario) : base(context)
    {
        FazerLoginUsuario = fazerLoginUsuario;
        ObterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        ObterDadosUsuario = obterDadosUsuario;
    }

    [HttpPost("login")]
    public async Task<IActionResult> Login([FromBody] FazerLoginUsuarioInput dados)
    {
        // Rejects an invalid body before any work starts, returning 400 with the validation errors
        // and never running the use case.
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        var task = new Task<IActionResult>(() =>
        {
            // Null when the connection reports no remote address, and that null is then passed on
            // to the login use case.
            var ipv4 = HttpContext.Connection.RemoteIpAddress?.ToString();

            // Creates a new TransactionContext for each login instead of using one from dependency
            // injection.
            var result = FazerLoginUsuario.Executar(dados, base.dbContext, new Enterprise.DB.TransactionContext.TransactionContext(), ipv4);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        // Start queues the lambda on the default task scheduler. After the await the task has
        // finished, so Result returns at once, and an exception thrown in the lambda surfaces at
        // the await.
        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("obterDadosPorToken")]
    public async Task<IActionResult> ObterDadosPorToken([FromQuery] string token)
    {
        var task = new Task<IActionResult>(() =>
        {
            // The token use case gets the injected ObterDadosUsuario service as a collaborator.
            var result = ObterDadosUsuarioPorToken.Executar(token, base.dbContext, ObterDadosUsuario);
            // Status is not checked here, so this returns 200 even on failure; a null result gives
            // a 200 with a null body.
            return Ok(result?.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("listarNomesUsuarios")]
    public async Task<IActionResult> ListarNomesUsuarios([FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(() =>
        {

            // GetValueOrDefault turns a missing logged-in user id into 0. Null is passed for the
            // branch code, whereas ListarNomesUsuariosPorFilial passes the route value.
            var result = new ListarNomesUsuarios().Executar(dbContext, usuario.OidUsuario.GetValueOrDefault(), null);
            
            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado.Usuarios);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("listarNomesUsuarios/{codigoFilial}")]
    public async Task<IActionResult> ListarNomesUsuariosPorFilial([FromServices] UsuarioLogado usuario, string codigoFilial)
    {
        var task = new Task<IActionResult>(() =>
        {
            // codigoFilial is bound from the last route segment.
            var result = new ListarNomesUsuarios().Executar(dbContext, usuario.OidUsuario.GetValueOrDefault(), codigoFilial);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado.Usuarios);
        });

        task.Start();
        await task;

        return task.Result;
    }
    
    [HttpGet("listarNomesUsuariosParaPesquisa")]
    public async Task<IActionResult> ListarNomesUsuariosParaPesquisa([FromQuery] PesquisarNomesUsuariosInput input, [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(() =>
        {
            var usecase = new PesquisarNomesUsuarios();
            // The input comes only from the query string; the logged-in user is not passed to this
            // use case.
            var result = usecase.Executar(input, dbContext);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPost("removerSessaoAplicativo")]
    public async Task<IActionResult> RemoverSessaoAplicativo([FromBody] RemoverSessaoAplicativoInput dados, [FromServices] ISessaoAplicativoConexaoTracker tracker)
    {
        var task = new Task<IActionResult>(() =>
        {
            // Passes the request-scoped session tracker along with a new TransactionContext.
            var result = new RemoverSessaoAplicativo().Executar(dados, base.dbContext, new Enterprise.DB.TransactionContext.TransactionContext(), tracker);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPost("encerrarSessoesZumbis")]
    public async Task<IActionResult> EncerrarSessoesZumbis([FromServices] EncerrarSessoesAplicativoZumbis useCase, [FromServices] EnterpriseDBContext dbContext, [FromServices] ITransactionContext transactionContext, [FromServices] ISessaoAplicativoConexaoTracker tracker)
    {
        var task = new Task<IActionResult>(() =>
        {
            // The input is created empty; nothing from the request goes into it.
            var input = new EncerrarSessoesAplicativoZumbisInput();
            // Uses only injected services. Inside this method the dbContext parameter hides the
            // inherited field of the same name.
            var result = useCase.Executar(input, dbContext, transactionContext, tracker);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// Needs no authentication and is left out of the API explorer. It does the same work as
    /// EncerrarSessoesZumbis but synchronously, with no Task wrapper.
    /// </summary>
    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    [HttpPost("interno/encerrarSessoesZumbis")]
    public IActionResult EncerrarSessoesZumbisInterno([FromServices] EncerrarSessoesAplicativoZumbis useCase, [FromServices] EnterpriseDBContext dbContext, [FromServices] ITransactionContext transactionContext, [FromServices] ISessaoAplicativoConexaoTracker tracker)
    {
        var input = new EncerrarSessoesAplicativoZumbisInput();
        var result = useCase.Executar(input, dbContext, transactionContext, tracker);

        if (result.Status != StatusOperacao.SUCESSO)
            return BadRequest(result.Erro);

        return Ok(result.Resultado);
    }

    [HttpGet("listarSessoes")]
    public async Task<IActionResult> ObterSessoes([FromServices] ISessaoAplicativoConexaoTracker tracker)
    {
        var task = new Task<IActionResult>(() =>
        {
            // Lists sessions with an empty input, a new TransactionContext and the injected
            // tracker.
            var result = new ListarSessoes().Executar(new ListarSessoesInput(), dbContext, new Enterprise.DB.TransactionContext.TransactionContext(), tracker);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("validarToken")]
    public async Task<IActionResult> ValidarToken([FromQuery] string token)
    {
        // The input is built from the query token before the task starts.
        var input = new ValidarTokenLicenciamentoInput()
        {
            Token = token
        };

        var task = new Task<IActionResult>(() =>
        {
            var result = new ValidarTokenLicenciamento().Executar(input, dbContext, new Enterprise.DB.TransactionContext.TransactionContext());

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

}
