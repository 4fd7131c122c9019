/*
 * Serves the api/pessoas HTTP routes for people, their addresses and communications, client
 * lookups, client cashback and two listings. Each action copies route values and the logged user's
 * id into the input, creates a new use case object and runs it against the injected
 * EnterpriseDBContext. Write operations also get the ITransactionContext. A result whose Status is
 * not SUCESSO becomes a 400 carrying Erro; otherwise the action returns 200 with the whole result
 * or one part of it. The synchronous use case call runs inside a Task that the action starts and
 * awaits.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Pessoa;
using Enterprise.UseCases.Produto.Contratos;
using Microsoft.AspNetCore.Mvc;
using Enterprise.UseCases.Pessoa.Contratos;


namespace Enterprise.Web.Controllers;

[Route("api/[controller]")]
public class PessoasController : ControllerBase
{
    /// <summary>
    /// Injected per controller instance and handed to every write use case below, so all writes in
    /// one request go through the same transaction context.
    /// </summary>
    private ITransactionContext transactionContext;
    /// <summary>
    /// Shared by every use case called in a request; reads get only this, without the transaction
    /// context.
    /// </summary>
    private EnterpriseDBContext dbContext;

    public PessoasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        this.transactionContext = transactionContext;
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Marked obsolete, and the message points callers to the split routes below. The attribute
    /// only produces compiler warnings for code that calls this method; the route stays live.
    /// </summary>
    [HttpPost]
    [Obsolete("Use POST /api/pessoas/cadastrar para cadastrar e PATCH /api/pessoas para editar. " +
              "Endereços via /api/pessoas/{oidPessoa}/endereco. Comunicações via /api/pessoas/{oidPessoa}/comunicacao.")]
    public async Task<IActionResult> Salvar([FromBody] CadastrarAtualizarPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        // The Task is created unstarted, so nothing runs until Start below. Every action in this
        // controller repeats this pattern.
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The bound input is mutated in place, so the user id is taken from the logged user
            // rather than from whatever the request body sent.
            dados.UsuarioOid = usuario.OidUsuario;
            // Each address record is copied with `with` so it carries the user id, and the list is
            // rebuilt as immutable. Enterprise code calls Select directly on Enderecos, so it must
            // not be null here.
            dados.Enderecos = dados.Enderecos.Select(e => e with { UsuarioOid = usuario.OidUsuario }).ToImmutableList();

            // This combined use case gets its own CadastrarAtualizarEndereco instance for the
            // addresses, along with the shared context and transaction.
            ResultadoOperacao<CadastrarAtualizarPessoaOutput> resultado = new CadastrarAtualizarPessoa().Executar(dados, dbContext, new CadastrarAtualizarEndereco(), transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            // Only the Pessoa part of the output goes back to the client.
            return Ok(resultado.Resultado.Pessoa);
        });

        // Start schedules the delegate on the current task scheduler. Awaiting it then frees the
        // request until the delegate finishes.
        task.Start();
        await task;

        // The task has already completed at this point, so Result returns the IActionResult at
        // once; an exception thrown inside the delegate has already surfaced at the await.
        return task.Result;
    }

    [HttpPost("cadastrar")]
    public async Task<IActionResult> Cadastrar([FromBody] CadastrarPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The `with` expression copies the input record with the user id filled in, so the
            // bound `dados` is left unchanged. A missing OidUsuario becomes 0.
            ResultadoOperacao<PessoaOutput> resultado = new CadastrarPessoa().Executar(dados with { UsuarioOid = usuario.OidUsuario ?? 0 }, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPatch("{oid}")]
    public async Task<IActionResult> Editar([FromRoute] int oid, [FromBody] EditarPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The route oid overwrites any Oid in the body. For example, PATCH api/pessoas/7 edits
            // person 7 even if the body says 9.
            ResultadoOperacao<PessoaOutput> resultado = new EditarPessoa().Executar(dados with
            {
                Oid = oid,
                UsuarioOid = usuario.OidUsuario ?? 0
            }, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// The person id comes only from the route and is passed to the use case as a separate
    /// argument, not inside the input.
    /// </summary>
    [HttpPost("{oidPessoa}/endereco")]
    public async Task<IActionResult> CadastrarEndereco([FromRoute] int oidPessoa, [FromBody] CadastrarEnderecoPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<UseCases.Endereco.Contratos.EnderecoOutput> resultado =
                new CadastrarEnderecoPessoa().Executar(dados with { UsuarioOid = usuario.OidUsuario ?? 0 }, oidPessoa, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPatch("{oidPessoa}/endereco/{oidEndereco}")]
    public async Task<IActionResult> EditarEndereco([FromRoute] int oidPessoa, [FromRoute] int oidEndereco, [FromBody] EditarEnderecoPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The address id from the route is set on the input copy, and the person id goes
            // separately. This lets the use case tie the address to that person.
            ResultadoOperacao<UseCases.Endereco.Contratos.EnderecoOutput> resultado =
                new EditarEnderecoPessoa().Executar(dados with { Oid = oidEndereco, UsuarioOid = usuario.OidUsuario ?? 0 }, oidPessoa, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// DELETE has no body, so the use case gets the two ids and the user id as plain arguments.
    /// </summary>
    [HttpDelete("{oidPessoa}/endereco/{oidEndereco}")]
    public async Task<IActionResult> DeletarEndereco([FromRoute] int oidPessoa, [FromRoute] int oidEndereco, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<UseCases.Endereco.Contratos.DeletarEnderecoPessoaOutput> resultado =
                new DeletarEnderecoPessoa().Executar(oidPessoa, oidEndereco, usuario.OidUsuario ?? 0, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPost("{oidPessoa}/comunicacao")]
    public async Task<IActionResult> CadastrarComunicacao([FromRoute] int oidPessoa, [FromBody] CadastrarComunicacaoPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The communication flow mirrors the address flow: a copy of the input with the user
            // id set, plus the person id from the route.
            ResultadoOperacao<ComunicacaoOutput> resultado =
                new CadastrarComunicacaoPessoa().Executar(dados with { UsuarioOid = usuario.OidUsuario ?? 0 }, oidPessoa, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPatch("{oidPessoa}/comunicacao/{oidComunicacao}")]
    public async Task<IActionResult> EditarComunicacao([FromRoute] int oidPessoa, [FromRoute] int oidComunicacao, [FromBody] EditarComunicacaoPessoaInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<ComunicacaoOutput> resultado =
                new EditarComunicacaoPessoa().Executar(dados with { Oid = oidComunicacao, UsuarioOid = usuario.OidUsuario ?? 0 }, oidPessoa, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpDelete("{oidPessoa}/comunicacao/{oidComunicacao}")]
    public async Task<IActionResult> DeletarComunicacao([FromRoute] int oidPessoa, [FromRoute] int oidComunicacao, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<DeletarComunicacaoPessoaOutput> resultado =
                new DeletarComunicacaoPessoa().Executar(oidPessoa, oidComunicacao, usuario.OidUsuario ?? 0, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// A read: the use case gets no transaction context and no user id.
    /// </summary>
    [HttpGet("{oidPessoa}/comunicacao/{oidComunicacao}")]
    public async Task<IActionResult> ObterComunicacao([FromRoute] int oidPessoa, [FromRoute] int oidComunicacao)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<ComunicacaoOutput> resultado =
                new ObterComunicacaoPessoa().Executar(oidPessoa, oidComunicacao, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// Although {oidComunicacao} above would also fit this path, ASP.NET Core routing ranks the
    /// literal "listar" segment ahead of a parameter, so .../comunicacao/listar reaches this
    /// action. The ids can repeat in the query string, as in
    /// ?oidsTipoComunicacao=1&amp;oidsTipoComunicacao=3.
    /// </summary>
    [HttpGet("{oidPessoa}/comunicacao/listar")]
    public async Task<IActionResult> ListarComunicacoes([FromRoute] int oidPessoa, [FromQuery] int[] oidsTipoComunicacao)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<List<ComunicacaoOutput>> resultado =
                new ListarComunicacoesPessoa().Executar(oidPessoa, oidsTipoComunicacao, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }


    [HttpPost("clientes/buscar")]
    public async Task<IActionResult> BuscarClientes([FromBody] BuscarClientesInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The filter object is mutated in place, so it keeps any Oid or other filters the
            // client sent and gets the user id. Here OidUsuario is assigned as is, null included,
            // with no `?? 0`.
            filtros.UsuarioOid = usuario.OidUsuario;

            ResultadoOperacao<BuscarClientesOutput> resultado = new BuscarClientes().Executar(filtros, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            // Only the Clientes collection is returned, not the whole output.
            return Ok(resultado.Resultado.Clientes);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPost("buscar")]
    public async Task<IActionResult> Buscar([FromBody] BuscarPessoasInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            filtros.UsuarioOid = usuario.OidUsuario;
            // The same search use case as Get below; here the client controls every filter in the
            // body.
            ResultadoOperacao<BuscarPessoasOutput> resultado = new BuscarPessoas().Executar(filtros, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.Pessoas);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("{id}")]
    public async Task<IActionResult> Get(int id, [FromServices] UsuarioLogado usuario)
    {
        // This builds a search filtered to one Oid, with SomenteDadosBasicos false so the full
        // data is requested. It is built outside the task, while the user id is added inside it.
        BuscarPessoasInput filtros = new BuscarPessoasInput { Oid = id, SomenteDadosBasicos = false };
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            filtros.UsuarioOid = usuario.OidUsuario;

            ResultadoOperacao<BuscarPessoasOutput> resultado = new BuscarPessoas().Executar(filtros, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            // FirstOrDefault gives null when the search matches nobody. With ASP.NET Core's
            // default output formatters, Ok(null) is sent as 204 No Content.
            return Ok(resultado.Resultado.Pessoas.FirstOrDefault());
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("cliente/{id}")]
    public async Task<IActionResult> GetCliente(int id, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // A client search restricted to one Oid, which reuses BuscarClientes for a single
            // lookup.
            BuscarClientesInput input = new BuscarClientesInput() { Oid = id, UsuarioOid = usuario.OidUsuario };

            ResultadoOperacao<BuscarClientesOutput> resultado = new BuscarClientes().Executar(input, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            // This takes the first client by index. If the list is empty, the indexer throws
            // inside the task, and the exception surfaces at the await rather than as a 400.
            return Ok(resultado.Resultado.Clientes[0]);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPost("cliente/{id}/cashback")]
    [ModelStateValidate]
    public async Task<IActionResult> CadastrarCashback(int id, [FromBody] Enterprise.UseCases.Cashback.AtualizarCadastrarCashbackInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // Create and update share AtualizarCadastrarCashback; this handler sets INCLUSAO and
            // the PATCH handler sets ATUALIZACAO. The route id overwrites OidCliente from the
            // body.
            filtros.OidCliente = id;
            filtros.Operacao = Operacao.INCLUSAO;
            filtros.OidUsuario = usuario.OidUsuario;

            ResultadoOperacao<UseCases.Cashback.AtualizarCadastrarCashbackOutput> resultado =
                new UseCases.Cashback.AtualizarCadastrarCashback().Executar(filtros, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.ControleCashback);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPatch("cliente/{id}/cashback")]
    [ModelStateValidate]
    public async Task<IActionResult> AlterarCashback(int id, [FromBody] Enterprise.UseCases.Cashback.AtualizarCadastrarCashbackInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            filtros.OidCliente = id;
            // The same input and use case as CadastrarCashback; only the Operacao value differs.
            filtros.Operacao = Operacao.ATUALIZACAO;
            filtros.OidUsuario = usuario.OidUsuario;

            ResultadoOperacao<UseCases.Cashback.AtualizarCadastrarCashbackOutput> resultado =
                new UseCases.Cashback.AtualizarCadastrarCashback().Executar(filtros, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.ControleCashback);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpDelete("cliente/{id}/cashback")]
    public async Task<IActionResult> DeletarCashback(int id, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // DELETE carries no body, so the input is built here from the route id and the user.
            UseCases.Cashback.DeletarCashbackInput filtros = new UseCases.Cashback.DeletarCashbackInput() { OidCliente = id, OidUsuario = usuario.OidUsuario };

            ResultadoOperacao<GenericDeletarOutput> resultado = new UseCases.Cashback.DeletarCashback().Executar(filtros, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            // Only the Excluido value from the generic delete output is returned.
            return Ok(resultado.Resultado.Excluido);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("cliente/{id}/cashback")]
    public async Task<IActionResult> BuscarCashback(int id, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The lookup uses only the client id; the injected user is not read.
            ResultadoOperacao<UseCases.Cashback.BusacarCashbackOutput> resultado =
                new UseCases.Cashback.BusacarCashback().Executar(id, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.ControleCashback);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpPatch("cliente/{id}/utilizarCashback")]
    [ModelStateValidate]
    public async Task<IActionResult> UtilizarCashback(int id, [FromBody] Enterprise.UseCases.Cashback.UtilizarCashbackInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The route id and user id overwrite whatever the body held. The transaction context
            // is passed because this call changes the cashback control.
            filtros.OidCliente = id;
            filtros.OidUsuario = usuario.OidUsuario;

            ResultadoOperacao<UseCases.Cashback.UtilizarCashbackOutput> resultado =
                new UseCases.Cashback.UtilizarCashback().Executar(filtros, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado.ControleCashback);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("listarcobradores")]
    public async Task<IActionResult> ListarCobradores(ListarCobradoresInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<List<ListarCobradoresOutput>> resultado =
                new ListarCobradores().Executar(filtros, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }

    [HttpGet("listarPorClassificacao")]
    public async Task<IActionResult> ListarPessoasPorClassificacao(ListarPessoasPorClassificacaoInput filtros, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The paginated variant returns the whole PagedResult, so the paging data goes back
            // together with the items.
            ResultadoOperacao<DB.Utils.PagedResult<ListarPessoasPorClassificacaoOutput>> resultado =
                new ListarPessoasPorClassificacao().ExecutarPaginado(filtros, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
                return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }
}
