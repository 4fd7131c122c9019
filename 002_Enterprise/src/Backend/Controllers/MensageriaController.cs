/*
 * Exposes the messaging module: create, list, alter and delete messaging events; manual triggers
 * for dispatching, queuing birthday messages and checking WhatsApp reads; bulk enqueueing; and
 * listing, summarizing, detailing and status updates of message control records. Every action
 * follows one pattern: build the use case, run it synchronously in a started task, await it, and
 * map a non-success status to 400 with the error and success to 200 with the result. The three
 * manual triggers first call the authorization helper, which reads the user's name and code from
 * the database and checks them against a fixed case-insensitive list.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.Gerenciador;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers;

[ApiController]
[Route("api/mensageria")]
public class MensageriaController : ControllerBase
{
    private readonly ITransactionContext transactionContext;
    private readonly DB.EnterpriseDBContext dbContext;

    /// <summary>
    /// Membership checks ignore case, so a stored name or code matches whatever its capitalization.
    /// The helper trims values before looking them up.
    /// </summary>
    private static readonly HashSet<string> _usuariosPermitidosExecucaoManual = new(StringComparer.OrdinalIgnoreCase)
    {
        "renretra",
        "suportemu"
    };

    public MensageriaController(DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        this.dbContext = dbContext;
        this.transactionContext = transactionContext;
    }

    // GET api/mensageria/eventos
    [HttpGet("eventos")]
    public async Task<IActionResult> ListarEventos(
        [FromQuery] string? nome = null)
    {
        // A missing nome query value arrives as null and is passed on unchanged to the use case.
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<List<ListarEventosMensageriaOutput>> ret =
                new ListarEventosMensageria().Executar(nome, dbContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // POST api/mensageria/Disparar
    [HttpPost("Disparar")]
    public async Task<IActionResult> DispararMensageria([FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(delegate
        {
            // Authorization is checked inside the task, before the use case runs. A refused user
            // gets 400 with a fixed message rather than 401 or 403, and nothing is dispatched.
            if (!_UsuarioAutorizadoParaExecucaoManual(usuario))
            {
                return BadRequest("Endpoint restrito para usuários renretra e suportemu.");
            }

            ResultadoOperacao<DispararMensageriaOutput> ret =
                new DispararMensageria().Executar(dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // POST api/mensageria/EnfileirarAniversariantes
    [HttpPost("EnfileirarAniversariantes")]
    public async Task<IActionResult> EnfileirarAniversariantes(
        [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(delegate
        {
            if (!_UsuarioAutorizadoParaExecucaoManual(usuario))
            {
                return BadRequest("Endpoint restrito para usuários renretra e suportemu.");
            }

            // The constructor receives null here. The logged-in user is passed to Executar along
            // with the context and the transaction.
            ResultadoOperacao<EnfileirarAniversariantesDoDiaOutput> ret =
                new EnfileirarAniversariantesDoDia(null).Executar(dbContext, transactionContext, usuario);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // POST api/mensageria/VerificarLeiturasWhatsapp
    [HttpPost("VerificarLeiturasWhatsapp")]
    public async Task<IActionResult> VerificarLeiturasWhatsapp(
        [FromBody(EmptyBodyBehavior = Microsoft.AspNetCore.Mvc.ModelBinding.EmptyBodyBehavior.Allow)] VerificarLeiturasWhatsappMensageriaInput? dados,
        [FromServices] UsuarioLogado usuario)
    {
        // Because the body binding allows an empty request, dados reaches the use case as null
        // when no body is sent, instead of the ApiController filter rejecting it.
        var task = new Task<IActionResult>(delegate
        {
            if (!_UsuarioAutorizadoParaExecucaoManual(usuario))
            {
                return BadRequest("Endpoint restrito para usuários renretra e suportemu.");
            }

            ResultadoOperacao<VerificarLeiturasWhatsappMensageriaOutput> ret =
                new VerificarLeiturasWhatsappMensageria().Executar(dbContext, transactionContext, dados);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // POST api/mensageria/eventos
    [HttpPost("eventos")]
    public async Task<IActionResult> CadastrarEvento(
        [FromBody] CadastrarEventoMensageriaInput dados,
        [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(delegate
        {
            // Unlike the manual triggers, event creation, alteration and deletion run no
            // authorization check. The logged-in user is only handed to the use case.
            ResultadoOperacao<CadastrarEventoMensageriaOutput> ret =
                new CadastrarEventoMensageria().Executar(dados, usuario, dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // PUT api/mensageria/eventos/{id}
    [HttpPut("eventos/{id}")]
    public async Task<IActionResult> AlterarEvento(
        [FromRoute] int id,
        [FromBody] AlterarEventoMensageriaInput dados)
    {
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<AlterarEventoMensageriaOutput> ret =
                new AlterarEventoMensageria().Executar(id, dados, dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // DELETE api/mensageria/eventos/{id}
    [HttpDelete("eventos/{id}")]
    public async Task<IActionResult> DeletarEvento(
        [FromRoute] int id)
    {
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<DeletarEventoMensageriaOutput> ret =
                new DeletarEventoMensageria().Executar(id, dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    // POST api/mensageria/EnfileirarMensagens
    [HttpPost("EnfileirarMensagens")]
    public async Task<IActionResult> EnfileirarMensagens(
        [FromBody] List<EnfileirarMensagemItemInput> dados,
        [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(delegate
        {
            // The whole list goes to a single use case call, together with the user and the
            // transaction context.
            ResultadoOperacao<EnfileirarMensagensOutput> ret =
                new EnfileirarMensagens().Executar(dados, usuario, dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    /// <summary>
    /// The template is appended to the controller route, so the full path is
    /// api/mensageria/mensageria/resumo. The same applies to the listing below.
    /// </summary>
    [HttpGet("mensageria/resumo")]
    public async Task<IActionResult> ObterResumoMensageria()
    {
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<ResumoMensageriaOutput> ret =
                new ObterResumoMensageria().Executar(dbContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    /// <summary>
    /// The filters arrive as raw strings, including the creation date range, and are passed
    /// unparsed to the use case. Any filter that is omitted is null.
    /// </summary>
    [HttpGet("mensageria/listar")]
    public async Task<IActionResult> ListarControlesMensageria(
        [FromQuery] string? canais = null,
        [FromQuery] string? status = null,
        [FromQuery] string? eventos = null,
        [FromQuery] string? criadoDe = null,
        [FromQuery] string? criadoAte = null)
    {
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<List<ListarControlesMensageriaOutput>> ret =
                new ListarControlesMensageria().Executar(canais, status, eventos, criadoDe, criadoAte, dbContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    /// <summary>
    /// The int constraint makes this route match only numeric segments, so GET api/mensageria/5
    /// reaches here while api/mensageria/eventos does not.
    /// </summary>
    [HttpGet("{id:int}")]
    public async Task<IActionResult> ObterDetalheControleMensageria(
        [FromRoute] int id)
    {
        var task = new Task<IActionResult>(delegate
        {
            ResultadoOperacao<DetalheControleMensageriaOutput> ret =
                new ObterDetalheControleMensageria().Executar(id, dbContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    /// <summary>
    /// The empty template maps this action to PATCH api/mensageria itself. The body is a list of
    /// status changes handled in one use case call.
    /// </summary>
    [HttpPatch("")]
    public async Task<IActionResult> AtualizarStatusMensageria(
        [FromBody] List<AtualizarStatusMensageriaInput> dados,
        [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(delegate
        {
            // A null user, or a user without an id, is passed to the use case as 0.
            ResultadoOperacao<List<AtualizarStatusMensageriaOutput>> ret =
                new AtualizarStatusMensageria().Executar(dados, usuario?.OidUsuario ?? 0, dbContext, transactionContext);

            if (ret.Status != StatusOperacao.SUCESSO)
                return BadRequest(ret.Erro);

            return Ok(ret.Resultado);
        });

        task.Start();
        await task;
        return task.Result;
    }

    private bool _UsuarioAutorizadoParaExecucaoManual(UsuarioLogado usuario)
    {
        // A null user, or one without OidUsuario, is refused before any query runs.
        var oidUsuario = usuario?.OidUsuario;
        if (!oidUsuario.HasValue)
        {
            return false;
        }

        // AsNoTracking keeps the projection out of the change tracker of the context that the use
        // cases also receive. SingleOrDefault returns null when no user has this id and throws if
        // more than one does.
        var usuarioInfo = dbContext.Usuarios
            .AsNoTracking()
            .Where(u => u.Oid == oidUsuario.Value)
            .Select(u => new
            {
                u.Nome,
                u.Codigo
            })
            .SingleOrDefault();

        // An unknown user or a null field becomes an empty string, which is not in the set, so
        // that user is refused. Surrounding spaces are trimmed, so a stored value with extra
        // spaces or different capitalization still matches its entry.
        var nomeUsuario = (usuarioInfo?.Nome ?? string.Empty).Trim();
        var codigoUsuario = (usuarioInfo?.Codigo ?? string.Empty).Trim();

        // Either field can grant access, so a user whose code is in the set passes even when the
        // name is not.
        return _usuariosPermitidosExecucaoManual.Contains(nomeUsuario)
            || _usuariosPermitidosExecucaoManual.Contains(codigoUsuario);
    }
}
