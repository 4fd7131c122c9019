/*
 * Exposes an HTTP API for migrating data in steps controlled by a session. Contract-example GET
 * actions carry ETLContrato, and ObterTodosContratos finds them by reflection, invokes each one
 * and merges their Ok payloads into one catalog. The session actions pass a hash or a key from the
 * X-ETL-Chave header to GerenciadorSessaoETL, which decides whether each step is allowed; the
 * controller only maps its failures to 409 or 401. Each data action checks, in order, that the
 * body is not null, that the key is accepted for loading, and usually the user OID, before running
 * its use case. Every action body is synchronous and runs on a separate task through
 * ExecutarAsync.
 */
using Enterprise.DB;
using Enterprise.Application.ContextoETL;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.ETL;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Web.Seguranca;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Immutable;
using System.Reflection;
using Enterprise.UseCases.Cep;

namespace Enterprise.Web.Controllers;

/// <summary>
/// Carries no ApiController attribute, so binding failures do not produce automatic 400 responses;
/// each action checks its own input through the helpers at the end of the class.
/// </summary>
[SwaggerTag("Integração ETL interna para migração de dados.")]
[Route("api/[controller]")]
public class ETLController : ControllerBase
{
    /// <summary>
    /// Header read by every action that needs the session key; changing it changes what every ETL
    /// client must send.
    /// </summary>
    private const string NomeHeaderChave = "X-ETL-Chave";

    /// <summary>
    /// Injected transaction context passed to most use cases; IncluirPessoa builds its own instead.
    /// </summary>
    private readonly ITransactionContext _transactionContext;
    /// <summary>
    /// Request-scoped context shared by most use cases; IncluirPessoa derives fresh contexts from
    /// it through ObterNovo.
    /// </summary>
    private readonly EnterpriseDBContext  _dbContext;
    /// <summary>
    /// Used only by ValidarUsuario to confirm that the OID sent in a payload can be resolved.
    /// </summary>
    private readonly IObterDadosUsuario _obterDadosUsuario;
    private readonly IObterContratoEntradaETL _obterContratoEntradaETL;
    /// <summary>
    /// Holds the session and load state consulted by the session actions and by ValidarCargaAtiva.
    /// </summary>
    private readonly GerenciadorSessaoETL _sessao;

    /// <summary>
    /// All dependencies come from the ASP.NET Core container; the use cases themselves are created
    /// with new inside each action.
    /// </summary>
    public ETLController(
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDadosUsuario obterDadosUsuario,
        IObterContratoEntradaETL obterContratoEntradaETL,
        GerenciadorSessaoETL sessao)
    {
        _transactionContext = transactionContext;
        _dbContext = dbContext;
        _obterDadosUsuario = obterDadosUsuario;
        _obterContratoEntradaETL = obterContratoEntradaETL;
        _sessao = sessao;
    }

    #region Exemplos de Contratos de Entrada

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Pessoa.
    /// </summary>
    [ETLContrato("Pessoa")]
    [SwaggerOperation(Summary = "Contrato de entrada — Pessoa")]
    [HttpGet("pessoa/contrato")]
    public async Task<IActionResult> ObterContratoPessoa()
    {
        // Needs no session key; the ETLContrato name "Pessoa" becomes this payload's key in the
        // catalog built by ObterTodosContratos.
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarPessoa();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Produto.
    /// </summary>
    [ETLContrato("Produto")]
    [SwaggerOperation(Summary = "Contrato de entrada — Produto")]
    [HttpGet("produto/contrato")]
    public async Task<IActionResult> ObterContratoProduto()
    {
        // Same pattern as Pessoa: it returns the example from the contract service under the
        // catalog key "Produto".
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarProduto();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Endereço.
    /// </summary>
    [ETLContrato("Endereco")]
    [SwaggerOperation(Summary = "Contrato de entrada — Endereço")]
    [HttpGet("endereco/contrato")]
    public async Task<IActionResult> ObterContratoEndereco()
    {
        // Published in the catalog under "Endereco", without the accent used in the Swagger
        // summary.
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarEndereco();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Classe de Produto.
    /// </summary>
    /// <remarks>
    /// Retorna o exemplo completo do contrato até o terceiro nível de hierarquia.
    /// </remarks>
    [ETLContrato("Classe de Produto")]
    [SwaggerOperation(Summary = "Contrato de entrada — Classe de Produto")]
    [HttpGet("classe-produto/contrato")]
    public async Task<IActionResult> ObterContratoClasseProduto()
    {
        // The catalog key contains spaces ("Classe de Produto"), so clients must look it up
        // exactly as written in the attribute.
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarClasseDeProduto();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Estoque Fiscal.
    /// </summary>
    /// <remarks>
    /// Retorna o exemplo completo do contrato de um estoque fiscal.
    /// </remarks>
    [ETLContrato("Estoque Fiscal")]
    [SwaggerOperation(Summary = "Contrato de entrada — Estoque Fiscal")]
    [HttpGet("estoque-fiscal/contrato")]
    public async Task<IActionResult> ObterContratoEstoqueFiscal()
    {
        // Example of a fiscal stock payload, listed in the catalog as "Estoque Fiscal".
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarEstoqueFiscal();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Estoque Fiscal Item.
    /// </summary>
    /// <remarks>
    /// Retorna o exemplo completo do contrato de um item de estoque fiscal.
    /// </remarks>
    [ETLContrato("Item de Estoque Fiscal")]
    [SwaggerOperation(Summary = "Contrato de entrada — Item do Estoque Fiscal")]
    [HttpGet("estoque-fiscal-item/contrato")]
    public async Task<IActionResult> ObterContratoEstoqueFiscalItem()
    {
        // Listed in the catalog as "Item de Estoque Fiscal", a name that differs from the route
        // segment.
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarEstoqueFiscalItem();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Conta a Pagar (com parcelamento).
    /// </summary>
    [ETLContrato("Conta a Pagar")]
    [SwaggerOperation(Summary = "Contrato de entrada — Conta a Pagar")]
    [HttpGet("conta-a-pagar/contrato")]
    public async Task<IActionResult> ObterContratoContaAPagar()
    {
        // Returns the payables example, including its instalments, under "Conta a Pagar".
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarContaAPagar();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Exemplo de contrato de entrada para ETL: Conta a Receber (com parcelamento).
    /// </summary>
    [ETLContrato("Conta a Receber")]
    [SwaggerOperation(Summary = "Contrato de entrada — Conta a Receber")]
    [HttpGet("conta-a-receber/contrato")]
    public async Task<IActionResult> ObterContratoContaAReceber()
    {
        // Returns the receivables example under "Conta a Receber".
        return await ExecutarAsync(() =>
        {
            var payloadExemplo = _obterContratoEntradaETL.ExecutarContaAReceber();
            return Ok(payloadExemplo);
        });
    }

    /// <summary>
    /// Chama todos os contratos de entrada disponíveis para a carga dos dados na API.
    /// </summary>
    /// <returns>
    /// Retorna uma lista com todos os contratos de entrada disponíveis para a carga dos dados na API.
    /// </returns>
    [HttpGet("obter-contratos")]
    [ProducesResponseType(typeof(CatalogoContratosETL), 200)]
    [SwaggerOperation(Summary = "Obtém um catálogo com todos os contratos de entrada disponíveis.")]
    public async Task<IActionResult> ObterTodosContratos()
    {
        // Filled only from this controller's own attributed methods, so a new contract appears
        // here once its method is public, parameterless and tagged with ETLContrato.
        var catalogo = new CatalogoContratosETL();

        // GetMethods also returns inherited ControllerBase members, which the attribute filter
        // below discards; reflection does not guarantee declaration order, so the catalog order
        // may vary.
        var metodosPublicos = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);

        // Percorre todos os métodos que tem o atributo ETLContratoAttribute.
        foreach (var metodo in metodosPublicos.Where(m => m.GetCustomAttributes<ETLContratoAttribute>().Any()))
        {
            // O atributo que indica o nome do contrato é o que define a chave do catálogo, e da pra pegar o resultado dele
            // que é o exemplo do contrato.
            var nomeDoContrato = metodo.GetCustomAttribute<ETLContratoAttribute>()!.Nome;
            // Calls the action on this same controller instance; if the action throws, awaiting it
            // rethrows and the whole catalog request fails.
            var resultado = await ObterResultadoContratoAsync(metodo);

            // Results that are not OkObjectResult, or Ok results with a null payload, are left out
            // instead of being added as empty entries.
            if (resultado?.Value != null)
            {
                catalogo.Add(nomeDoContrato, resultado.Value);
            }
        }

        return Ok(catalogo);
    }
    #endregion
    #region Sessão ETL

    /// <summary>
    /// Inicia sessão ETL. Envia hash MD5 gerado pelo aplicativo com base numa regra comum.
    /// </summary>
    [SwaggerOperation(Summary = "Inicia sessão ETL. Envia hash MD5 gerado pelo aplicativo com base numa regra comum.")]
    [HttpPost("iniciarSessao")]
    public async Task<IActionResult> IniciarSessao([FromQuery] string hash)
    {
        // The hash arrives in the query string; a refusal becomes 409 Conflict, not 401, because
        // no key exists yet at this point.
        return await ExecutarAsync(() =>
        {
            var (sucesso, mensagem) = _sessao.IniciarSessao(hash);
            if (!sucesso)
            {
                return Conflict(new { erro = mensagem });
            }

            // On success the manager's message field carries the new session key, which the client
            // must send in X-ETL-Chave on every later call.
            return Ok(new { chave = mensagem });
        });
    }

    /// <summary>
    /// Inicia o modo de carga de dados. Requer chave de sessão.
    /// </summary>
    [SwaggerOperation(Summary = "Inicia o modo de carga de dados. Requer chave de sessão.")]
    [HttpPost("iniciarCarga")]
    public async Task<IActionResult> IniciarCarga([FromHeader(Name = NomeHeaderChave)] string chave)
    {
        // Takes the key from the header; any refusal from the session manager becomes 401 with the
        // manager's message.
        return await ExecutarAsync(() =>
        {
            var (sucesso, mensagem) = _sessao.IniciarCarga(chave);
            if (!sucesso)
            {
                return Unauthorized(new { erro = mensagem });
            }

            return Ok(new { mensagem });
        });
    }

    /// <summary>
    /// Finaliza o modo de carga de dados.
    /// </summary>
    [SwaggerOperation(Summary = "Finaliza o modo de carga de dados.")]
    [HttpPost("finalizarCarga")]
    public async Task<IActionResult> FinalizarCarga([FromHeader(Name = NomeHeaderChave)] string chave)
    {
        // Same mapping as IniciarCarga: the manager decides whether the load can end, and a
        // refusal returns 401.
        return await ExecutarAsync(() =>
        {
            var (sucesso, mensagem) = _sessao.FinalizarCarga(chave);
            if (!sucesso)
            {
                return Unauthorized(new { erro = mensagem });
            }

            return Ok(new { mensagem });
        });
    }

    /// <summary>
    /// Descarta a sessão ETL, encerrando qualquer carga ativa e invalidando a chave.
    /// </summary>
    [SwaggerOperation(Summary = "Descarta a sessão ETL, encerrando qualquer carga ativa e invalidando a chave.")]
    [HttpPost("descartarSessao")]
    public async Task<IActionResult> DescartarSessao([FromQuery] string hash)
    {
        // Authenticated by the same query hash used to start the session, not by the header key,
        // so it can be called without the key.
        return await ExecutarAsync(() =>
        {
            var (sucesso, mensagem) = _sessao.DescartarSessao(hash);
            if (!sucesso)
            {
                return Unauthorized(new { erro = mensagem });
            }

            return Ok(new { mensagem });
        });
    }

    /// <summary>
    /// Encerra a sessão ETL e libera para nova sessão.
    /// </summary>
    [SwaggerOperation(Summary = "Encerra a sessão ETL e libera para nova sessão.")]
    [HttpPost("finalizarSessao")]
    public async Task<IActionResult> FinalizarSessao([FromHeader(Name = NomeHeaderChave)] string chave)
    {
        // Uses the header key, unlike DescartarSessao; the session manager decides what happens to
        // a load that is still active.
        return await ExecutarAsync(() =>
        {
            var (sucesso, mensagem) = _sessao.FinalizarSessao(chave);
            if (!sucesso)
            {
                return Unauthorized(new { erro = mensagem });
            }

            return Ok(new { mensagem });
        });
    }

    #endregion

    #region Dados

    /// <summary>
    /// Inclui pessoa via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui pessoa via ETL.")]
    [HttpPost("pessoa")]
    public async Task<IActionResult> IncluirPessoa([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarPessoaETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // The body check runs before the key check, so a null body returns 400 even when the
            // key would be rejected.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            // From here on, each data action refuses to run unless the session manager accepts the
            // key for loading.
            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            // Returns 400 when UsuarioOid is missing or the user lookup reports ERRO; otherwise it
            // outputs the validated OID.
            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            dados.UsuarioOid = oidUsuario;
            dados.Enderecos = dados.Enderecos?.Select(e => e with { UsuarioOid = oidUsuario }).ToImmutableList();


            // Nova conexão dedicada isolada
            ResultadoOperacao<CadastrarPessoaETLOutput> resultado;
            // This outer context is used only to create the execution strategy; the work itself
            // runs on a separate context created inside the retry delegate.
            using (var newDbNoStrategy = _dbContext.ObterNovo(enableRetryOnFailure: true))
            {
                IExecutionStrategy strategy = newDbNoStrategy.Database.CreateExecutionStrategy();

                try
                {
                    // Execute can run the delegate again on transient database failures, so each
                    // attempt builds a new context, use case and TransactionContext instead of
                    // reusing state from the failed attempt.
                    resultado = strategy.Execute(() =>
                    {
                        // Instancia a conexão dentro da Strategy para garantir que a falha em nível de BD sobre retry na transação
                        using var newDb = _dbContext.ObterNovo(enableRetryOnFailure: true);

                        // Passes a new CadastrarEnderecoETL so that the addresses are saved
                        // through the same context and transaction as the person.
                        return new CadastrarPessoaETL().Executar(
                            dados!,
                            newDb,
                            new CadastrarEnderecoETL(),
                            new Enterprise.DB.TransactionContext.TransactionContext(),
                            dryRun);
                    });

                }
                catch (Exception ex)
                {
                    // Qualquer exceção é convertida em resultado de erro e reportada ao usuário.
                    resultado = ObterResultadoOperacaoParaExcecao<CadastrarPessoaETLOutput>.Obter(ex);

                }
            }

            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            // In a dry run the action returns Ok(null); with the default ASP.NET Core formatters a
            // null value is sent as 204 No Content.
            return Ok(dryRun ? null : resultado.Resultado!.Pessoa);
        });
    }

    /// <summary>
    /// Inclui produto via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui produto via ETL.")]
    [HttpPost("produto")]
    public async Task<IActionResult> IncluirProduto([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarProdutoETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Same order as IncluirPessoa: null body check, then key check, then user check.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            // The null-forgiving operator is safe here because ValidarDadosEntrada already
            // returned 400 for a null body.
            dados!.UsuarioOid = oidUsuario;

            // Runs on the shared request context and injected transaction, with no retry strategy;
            // an exception here propagates out of ExecutarAsync instead of becoming a 400.
            var resultado = new CadastrarProdutoETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.Produto);
        });
    }

    /// <summary>
    /// Inclui classe de produto via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui classe de produto via ETL.")]
    [HttpPost("classe-produto")]
    public async Task<IActionResult> IncluirClasseProduto([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarClasseDeProdutoETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Only the body and the key are checked here; this payload goes through no UsuarioOid
            // validation.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            // The input is passed on unchanged, because no user OID is written back for this
            // entity.
            var resultado = new CadastrarClasseDeProdutoETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.ClasseDeProduto);
        });
    }

    /// <summary>
    /// Inclui estoque fiscal via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui estoque fiscal via ETL.")]
    [HttpPost("estoque-fiscal")]
    public async Task<IActionResult> IncluirEstoqueFiscal([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarEstoqueFiscalETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Follows the product flow: body, key, user, then a single call to the use case on the
            // shared context.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            dados!.UsuarioOid = oidUsuario;

            // Any status other than SUCESSO becomes a 400 that carries the use case's error
            // object.
            var resultado = new CadastrarEstoqueFiscalETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.EstoqueFiscal);
        });
    }

    /// <summary>
    /// Inclui estoque de venda via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui estoque de venda via ETL.")]
    [HttpPost("estoque-venda")]
    public async Task<IActionResult> IncluirEstoqueVenda([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarEstoqueVendaETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Same checks as the other stock action, for sales stock.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            dados!.UsuarioOid = oidUsuario;

            // In a dry run only an empty response is returned, so a dry run can confirm validity
            // but cannot preview the created entity.
            var resultado = new CadastrarEstoqueVendaETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.EstoqueVenda);
        });
    }

    /// <summary>
    /// Inclui conta a pagar via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui conta a pagar via ETL.")]
    [HttpPost("conta-a-pagar")]
    public async Task<IActionResult> IncluirContaAPagar([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarContaAPagarETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Payables follow the standard sequence: body, key, user OID, use case.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            dados!.UsuarioOid = oidUsuario;

            // The payload, including its instalments, reaches the use case with the UsuarioOid
            // that was just validated.
            var resultado = new CadastrarContaAPagarETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.ContaAPagar);
        });
    }

    /// <summary>
    /// Inclui conta a receber via ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Inclui conta a receber via ETL.")]
    [HttpPost("conta-a-receber")]
    public async Task<IActionResult> IncluirContaAReceber([FromHeader(Name = NomeHeaderChave)] string chave, [FromBody] CadastrarContaAReceberETLInput dados, [FromQuery] bool dryRun = false)
    {
        return await ExecutarAsync(() =>
        {
            // Receivables follow the same sequence as payables.
            var validacaoEntrada = ValidarDadosEntrada(dados);
            if (validacaoEntrada != null) return validacaoEntrada;

            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            var validacaoUsuario = ValidarUsuario(dados?.UsuarioOid, out var oidUsuario);
            if (validacaoUsuario != null)
            {
                return validacaoUsuario;
            }
            dados!.UsuarioOid = oidUsuario;

            // Exceptions are not caught here; only an error result from the use case becomes a
            // 400.
            var resultado = new CadastrarContaAReceberETL().Executar(dados!, _dbContext, _transactionContext, dryRun);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(dryRun ? null : resultado.Resultado!.ContaAReceber);
        });
    }

    /// <summary>
    /// Obtém uma lista de OIDs para uso no ETL.
    /// </summary>
    [SwaggerOperation(Summary = "Obtém uma lista de OIDs para uso no ETL.")]
    [HttpGet("obter-oids")]
    public async Task<IActionResult> ObterOids([FromHeader(Name = NomeHeaderChave)] string chave, [FromQuery] int QuantidadeDeOids)
    {
        return await ExecutarAsync(() =>
        {
            // This action has no body, so the key check is the only check made here.
            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            // The requested count is passed on as received; the controller applies no bounds to
            // it.
            var resultado = new ObterListaOidsETL().Executar(QuantidadeDeOids, _dbContext);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            // Returns only the OID list, without the result wrapper.
            return Ok(resultado.Resultado!.Oids);
        });
    }

    /// <summary>
    /// Consulta o endereço do CEP informado.
    /// </summary>
    [HttpGet("consultar-cep")]
    public async Task<IActionResult> ConsultarCep([FromQuery] string cep, [FromHeader(Name = NomeHeaderChave)] string chave)
    {
        return await ExecutarAsync(() =>
        {
            // Even this lookup requires the key to be accepted for loading, so CEP queries work
            // only while the session manager allows loading.
            var acessoNegado = ValidarCargaAtiva(chave);
            if (acessoNegado != null)
            {
                return acessoNegado;
            }

            // The CEP string is passed on without any formatting or length checks here.
            var input = new BuscarEnderecoPorCepInput { Cep = cep };
            var resultado = new BuscarEnderecoPorCep().Executar(input, _dbContext);
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(resultado.Erro);
            }
            return Ok(resultado.Resultado);
        });
    }

    #endregion
    #region Centralizadores & Métodos Auxiliares

    /// <summary>
    /// Wraps a synchronous action body in a cold task and starts it on the current scheduler, which
    /// in ASP.NET Core is normally the thread pool; awaiting it rethrows any exception the action
    /// threw.
    /// </summary>
    private async Task<IActionResult> ExecutarAsync(Func<IActionResult> action)
    {
        var task = new Task<IActionResult>(action);
        task.Start();
        await task;
        // Reading Result after the await does not block, because the task has already completed.
        return task.Result;
    }

    /// <summary>
    /// Calls a contract action by reflection and unwraps its OkObjectResult, or returns null for
    /// any other kind of result.
    /// </summary>
    private async Task<OkObjectResult?> ObterResultadoContratoAsync(MethodInfo metodo)
    {

        // Passes no arguments, so only parameterless methods work here; a tagged method with
        // parameters would make Invoke throw.
        var resultado = metodo!.Invoke(this, null);
        if (resultado is Task<IActionResult> task)
        {
            var actionResult = await task;
            return actionResult as OkObjectResult;
        }
        return resultado as OkObjectResult;
    }

    /// <summary>
    /// Returns null when the key is accepted, so callers follow the "if not null, return it"
    /// pattern; a refusal becomes 401 with the manager's message.
    /// </summary>
    private IActionResult? ValidarCargaAtiva(string chave)
    {
        var (valido, mensagem) = _sessao.ValidarAcessoCarga(chave);
        if (!valido)
        {
            return Unauthorized(new { erro = mensagem });
        }

        return null;
    }

    /// <summary>
    /// A missing body binds to null here; it is rejected with code E000A before any session or
    /// database work.
    /// </summary>
    private IActionResult? ValidarDadosEntrada<T>(T dados) where T : class
    {
        if (dados == null)
        {
            return BadRequest(new ErroSistema { CodigoErro = "E000A", Mensagem = "Dados de entrada inválidos." });
        }

        return null;
    }

    /// <summary>
    /// Valida o oid de usuário recebido via contrato ETL.
    /// </summary>
    /// <param name="oidContrato">OID recebido no contrato.</param>
    /// <param name="oidUsuario">OID de usuário validado.</param>
    /// <returns><c>null</c> quando válido; caso contrário, uma resposta 400.</returns>
    private IActionResult? ValidarUsuario(int? oidContrato, out int oidUsuario)
    {
        // The out value must be set on every path; 0 is returned on failure, but callers return
        // before they use it.
        oidUsuario = 0;

        if (oidContrato == null)
        {
            return BadRequest(new ErroSistema { CodigoErro = "E000A", Mensagem = "É obrigatório informar Oid do usuário no payload (UsuarioOid)." });
        }

        // The whole lookup result is ignored except for its status; only ERRO rejects the OID, so
        // any other status lets it through.
        var resultadoDadosUsuario = _obterDadosUsuario.Executar(oidContrato, _dbContext);
        if(resultadoDadosUsuario.Status == StatusOperacao.ERRO)
        {
            return BadRequest(resultadoDadosUsuario.Erro);
        }

        // The validated OID is the same value sent in the contract, now known to be non-null.
        oidUsuario = oidContrato.Value;

        return null;
    }

    #endregion
}
