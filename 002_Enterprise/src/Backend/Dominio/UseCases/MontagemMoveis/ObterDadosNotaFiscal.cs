/*
 * Builds the print data for an assembly order from an outgoing invoice found by its order number.
 * Executar validates the input through a validation pipeline and turns any failure into an E000A
 * error. Otherwise one query joins the invoice with its latest type "5" dispatch history, carrier,
 * order, dispatch and cash-register sale. The item list, the assembly delivery address and the
 * customer come from separate lookups and are merged into that result with `with` expressions. Any
 * exception along the way becomes a failed ResultadoOperacao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Comunicacao;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MontagemMoveis;

/// <summary>
/// Holds no instance state. The DbContext and every collaborating use case arrive as Executar
/// arguments, and the only shared state is the static delegates built with MemoizeOneArgument,
/// whose keys include the DbContext.
/// </summary>
public class ObterDadosNotaFiscal : IObterDadosImpressaoOrdemMontagem
{
    /// <summary>
    /// Request data: the invoice order number to print, and the user whose company selects the
    /// product description style and who is passed on to the phone lookup.
    /// </summary>
    public record Input
    {
        public int NumeroOrdem { get; set; }

        public int UsuarioOid { get; set; }
    }
    
    /// <summary>
    /// Result of the print query. Itens, Montagem.Endereco and Cliente are replaced after the main
    /// query, and every other member comes directly from it.
    /// </summary>
    public record Output
    {
        public int NumeroOrdem { get; set; }
        
        public string NumeroNotaFiscal { get; set; }
        
        public string Serie { get; set; }
        
        public Filial Filial { get; set; }
        
        public DateTime DataEmissao { get; set; }
        
        public decimal Valor { get; set; }
        
        public List<Produto> Itens { get; set; }
        
        public Pedido Pedido { get; set; }
        
        /// <summary>
        /// Filled from the most recent type "5" dispatch history row, which is left-joined and may
        /// therefore be absent.
        /// </summary>
        public Montagem Montagem { get; set; }
        
        public Cliente Cliente { get; set; }
        
        /// <summary>
        /// Comes from the left-joined Expedicoes row matched on the invoice order number.
        /// </summary>
        public Frete Frete { get; set; }
        
        /// <summary>
        /// Comes from the cash-register sale left-joined on the invoice's NumeroOrdemVenda, so it
        /// is null when no sale row matches.
        /// </summary>
        public DateTime? DataVenda { get; set; }
    }

    public record Filial
    {
        public string Codigo { get; set; }
        
        public string Nome { get; set; }
    }

    public record Pedido
    {
        public string CodigoFilial { get; set; }
        
        public int NumeroPedido { get; set; }
        
        public string CodigoVendedor { get; set; }
        
        public string Observacao { get; set; }
        
        public int ClienteOid { get; set; }
    }

    public record Produto
    {
        public string Codigo { get; set; }
        
        public string Descricao { get; set; }
        
        public decimal Quantidade { get; set; }
        
        public string Unidade { get; set; }
        
        /// <summary>
        /// The stock figures are read from ItensFiliaisEstoque for the same product and branch, not
        /// from the invoice.
        /// </summary>
        public decimal QuantidadeEstoque { get; set; }
        
        public decimal? QuantidadeNaoEntregueExpedicao { get; set; }
        
        public decimal? QuantidadeNaoEntregueFutura { get; set; }
    }

    public record Montagem
    {
        /// <summary>
        /// Nullable because the history row it is read from may not exist.
        /// </summary>
        public int? NumeroOrdemMontagem { get; set; }
        
        public DateTime? DataPrevisao { get; set; }
        
        public string Responsavel { get; set; }
        
        public Montadora Montadora { get; set; }
        
        public Endereco Endereco { get; set; }
    }

    public record Montadora
    {
        public string Codigo { get; set; }
        
        public string Nome { get; set; }
        
        public string Telefone { get; set; }
    }

    public record Cliente
    {
        /// <summary>
        /// Set to 7 when the invoice customer snapshot has no ClienteOid.
        /// </summary>
        public int Oid { get; set; }
        
        public string Nome { get; set; }
        
        public string Telefone { get; set; }
        
        public Endereco Endereco { get; set; }
    }

    public record Endereco
    {
        public string Logradouro { get; set; }
        
        public string Bairro { get; set; }
        
        public string Cidade { get; set; }
        
        /// <summary>
        /// Holds at most two characters when filled by the address lookup. Other sources copy the
        /// trimmed column as it is.
        /// </summary>
        public string Estado { get; set; }
        
        public string Cep { get; set; }
    }

    public record Frete
    {
        public string? NumeroOrdemFrete { get; set; }
        
        public decimal? Valor { get; set; }
    }
    
    /// <summary>
    /// Runs validation first and only builds the output if it passes. The validation step already
    /// runs the main invoice query once to confirm the invoice exists.
    /// </summary>
    public ResultadoOperacao<ObterDadosNotaFiscal.Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDadosUsuario obterDadosUsuario,
        IObterEnderecosPessoa obterEnderecosPessoa,
        IObterTelefonesPessoa obterTelefonesPessoa)
    {
        try
        {
            // On failure erroSistema carries the formatted E000A error, and no further query runs.
            if (!_ExecutarValidacoes(
                    input,
                    dbContext,
                    out ErroSistema? erroSistema))
            {
                return ResultadoOperacao<ObterDadosNotaFiscal.Output>
                    .Falha(erroSistema);
            }

            // Reached only after validation succeeded, so the invoice query inside is expected to
            // return a row.
            return ResultadoOperacao<ObterDadosNotaFiscal.Output>
                .Sucesso(_ContinuarAposValidacoes(
                    input,
                    dbContext,
                    obterDadosUsuario,
                    obterEnderecosPessoa,
                    obterTelefonesPessoa));
        }
        catch (Exception erro)
        {
            // Catches anything thrown while validating or assembling, including First() failing on
            // a missing person row, and converts it into a failed result.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(erro);
        }
    }

    private static bool _ExecutarValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        out ErroSistema? erroSistema)
    {
        // The null check comes first because every later lambda dereferences p. UsuarioOid passes
        // when it is 1 or above 7, so 1 and 8 pass while 5 fails. The last check runs the full
        // invoice query with the same (NumeroOrdem, dbContext) key that _ContinuarAposValidacoes
        // uses later.
        ResultadoValidacao<Input> resultadoValidacao =
            new PipelineValidacoes<Input>(input)
                .Adicionar(
                    validacaoFn: (p => p is not null),
                    mensagem: "Dados de entrada inválidos.")
                .Adicionar(
                    validacaoFn: (p => p.NumeroOrdem > 7),
                    mensagemFn: (p => $@"Campo ""{nameof(input.NumeroOrdem)}"" deve ser maior que {7}."))
                .Adicionar(
                    validacaoFn: (p => p.UsuarioOid > 7 || p.UsuarioOid == 1),
                    mensagemFn: (p => $"ID [{p.UsuarioOid}] do usuário é inválido."))
                .Adicionar(
                    validacaoFn: (p => _ObterDadosNotaFiscal(( p.NumeroOrdem, dbContext)) is not null),
                    mensagemFn: (p => $"Nota fiscal [{p.NumeroOrdem}] não encontrada."))
                .Executar();
        
        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message is substituted for the %mensagem placeholder of the E000A
            // text.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    codigoErro: "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem,
                    })
            };

            return false;
        }
        
        // The out parameter must be assigned on every path, so it is cleared on success.
        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDadosUsuario obterDadosUsuario,
        IObterEnderecosPessoa obterEnderecosPessoa,
        IObterTelefonesPessoa obterTelefonesPessoa)
    {
        int usuarioOid = input.UsuarioOid;

        // Reads the user's company and then the company parameter that chooses long or short
        // product descriptions. RBang() is applied to the user lookup result without a separate
        // null check.
        bool utilizarDescricaoLongaProdutos = _ObterParametroUtilizarDescricaoLongaProdutos(
            obterDadosUsuario.Executar(usuarioOid, dbContext).RBang()!.OidEmpresa,
            dbContext);
        
        // Result of the same query used by the existence check, so the invoice row is expected
        // here.
        Output output = _ObterDadosNotaFiscal((input.NumeroOrdem, dbContext));
        
        // Yields 0 when the order has no delivery address code. That 0 is then passed as the
        // address id to the address lookup.
        int codigoEnderecoEntregaPedido = _ObterCodigoEnderecoEntregaPedido((output.Pedido.NumeroPedido, dbContext));
        
        // Copies the invoice data and replaces three members. The items use an inner join with
        // branch stock on product plus branch, so an invoice item without a stock row is left out.
        // Items are listed by product code. Only the quantity still held counts: 3 sold with 1
        // returned gives 2, and a line with 2 sold and 2 returned is dropped.
        return output with
        {
            Itens = dbContext.ItensNotasFiscaisSaidas.Join(
                    dbContext.ItensFiliaisEstoque,
                    outerKeySelector: (a => new { a.CodigoProduto, a.CodigoFilial }),
                    innerKeySelector: (b => new { b.CodigoProduto, b.CodigoFilial }),
                    resultSelector: (a, b) => new { ItemNotaFiscalSaida = a, ItemFilialEstoque = b })
                .Where(p => p.ItemNotaFiscalSaida.NumeroOrdem == input.NumeroOrdem)
                .Where(p => p.ItemNotaFiscalSaida.Quantidade >
                            p.ItemNotaFiscalSaida.QuantidadeDevolvida)
                .OrderBy(p => p.ItemNotaFiscalSaida.CodigoProduto)
                .Select(p => new Produto
                {
                    Codigo = p.ItemNotaFiscalSaida.CodigoProduto,
                    Descricao = (utilizarDescricaoLongaProdutos
                            ? p.ItemNotaFiscalSaida.Produto.Complemento.DescricaoLonga
                            : p.ItemNotaFiscalSaida.Produto.DescricaoCurta)
                        .TrimEnd(),
                    Quantidade = p.ItemNotaFiscalSaida.Quantidade - p.ItemNotaFiscalSaida.QuantidadeDevolvida,
                    Unidade = p.ItemNotaFiscalSaida.Unidade.TrimEnd(),
                    QuantidadeEstoque = p.ItemFilialEstoque.Quantidade,
                    QuantidadeNaoEntregueExpedicao = p.ItemFilialEstoque.QuantidadeNaoEntregueExpedicao,
                    QuantidadeNaoEntregueFutura = p.ItemFilialEstoque.QuantidadeNaoEntregueFutura,
                })
                .ToList(),
            
            Montagem = output.Montagem with
            {
                Endereco = _ObterEnderecoEntrega((output.Pedido, codigoEnderecoEntregaPedido, obterEnderecosPessoa, dbContext))
            },
            
            Cliente = _ObterDadosCliente(
                output.Pedido,
                input.UsuarioOid,
                dbContext,
                obterEnderecosPessoa,
                obterTelefonesPessoa,
                obterDadosUsuario)
        };
    }

    /// <summary>
    /// Main invoice query. For each invoice it takes at most one history row: the newest of type
    /// "5". It then left-joins the carrier on that row's code, inner-joins the order, and
    /// left-joins dispatch and cash-register sale. The order-number filter is applied after the
    /// joins, and FirstOrDefault returns null when no invoice matches.
    /// </summary>
    private static readonly Func<
        (int, EnterpriseDBContext),
        Output
    > _ObterDadosNotaFiscal = new MemoizeOneArgument<(int, EnterpriseDBContext), Output>(p =>
    {
        var (numeroOrdem, dbContext) = p;
        
        return dbContext.NotasFiscaisSaidas
            .SelectMany(
                p => dbContext.HistoricosAtendimentosExpedicao
                    .Where(q => q.NumeroOrdem == p.NumeroOrdem)
                    .Where(q => q.TipoHistorico == "5")
                    .OrderByDescending(q => q.DataHistorico)
                    .Take(1)
                    .DefaultIfEmpty(),
                resultSelector: (a, b) => new { NotaFiscalSaida = a, HistoricoAtendimentoExpedicao = b })
            .GroupJoin(
                dbContext.Transportadoras,
                outerKeySelector: (a => a.HistoricoAtendimentoExpedicao.CodigoTransportadora),
                innerKeySelector: (b => b.CodigoTran),
                resultSelector: (a, b) => new
                    { a.NotaFiscalSaida, a.HistoricoAtendimentoExpedicao, TabelaDeTransportadora = b })
            .SelectMany(
                p => p.TabelaDeTransportadora.DefaultIfEmpty(),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida, a.HistoricoAtendimentoExpedicao, TabelaDeTransportadora = b
                })
            .Join(
                dbContext.Pedidos,
                outerKeySelector: (a => a.NotaFiscalSaida.NumeroPedido),
                innerKeySelector: (b => b.NumeroPedido),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida,
                    a.HistoricoAtendimentoExpedicao,
                    a.TabelaDeTransportadora,
                    Pedido = b
                })
            .GroupJoin(
                dbContext.Expedicoes,
                outerKeySelector: (a => a.NotaFiscalSaida.NumeroOrdem),
                innerKeySelector: (b => b.NumeroOrdemNota),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida,
                    a.HistoricoAtendimentoExpedicao,
                    a.TabelaDeTransportadora,
                    a.Pedido,
                    Expedicao = b
                })
            .SelectMany(
                p => p.Expedicao.DefaultIfEmpty(),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida,
                    a.HistoricoAtendimentoExpedicao,
                    a.TabelaDeTransportadora,
                    a.Pedido,
                    Expedicao = b
                })
            .GroupJoin(
                dbContext.VendasRegistradasCaixa,
                outerKeySelector: (a => a.NotaFiscalSaida.NumeroOrdemVenda),
                innerKeySelector: (b => b.NumeroOrdem),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida,
                    a.HistoricoAtendimentoExpedicao,
                    a.TabelaDeTransportadora,
                    a.Pedido,
                    a.Expedicao,
                    VendaRegistradaCaixa = b
                })
            .SelectMany(
                p => p.VendaRegistradaCaixa.DefaultIfEmpty(),
                resultSelector: (a, b) => new
                {
                    a.NotaFiscalSaida,
                    a.HistoricoAtendimentoExpedicao,
                    a.TabelaDeTransportadora,
                    a.Pedido,
                    a.Expedicao,
                    VendaRegistradaCaixa = b
                })
            .Where(p => p.NotaFiscalSaida.NumeroOrdem == numeroOrdem)
            .Select(p => new Output
            {
                NumeroOrdem = p.NotaFiscalSaida.NumeroOrdem,
                NumeroNotaFiscal = p.NotaFiscalSaida.NumeroNota.TrimEnd(),
                Serie = p.NotaFiscalSaida.Serie.TrimEnd(),
                Filial = new Filial()
                {
                    Codigo = p.NotaFiscalSaida.CodigoFilial.TrimEnd(),
                    Nome = p.NotaFiscalSaida.Filial.Nome.TrimEnd(),
                },
                DataEmissao = p.NotaFiscalSaida.DataEmissao,
                Valor = p.NotaFiscalSaida.ValorContabil,
                Pedido = new Pedido
                {
                    CodigoFilial = p.Pedido.Filial,
                    NumeroPedido = p.Pedido.NumeroPedido,
                    CodigoVendedor = p.Pedido.CodigoVendedor,
                    Observacao = p.Pedido.Observacao.TrimEnd(),
                    ClienteOid = p.Pedido.ClienteOid,
                },
                Montagem = new Montagem
                {
                    NumeroOrdemMontagem = p.HistoricoAtendimentoExpedicao.NumeroOrdemMontagem,
                    DataPrevisao = p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega,
                    Responsavel = p.HistoricoAtendimentoExpedicao.ResponsavelEntrega.TrimEnd(),
                    Montadora = new Montadora
                    {
                        Codigo = p.HistoricoAtendimentoExpedicao.CodigoTransportadora.TrimEnd(),
                        Nome = p.TabelaDeTransportadora.Nome.TrimEnd(),
                        Telefone = p.TabelaDeTransportadora.Telefone.TrimEnd(),
                    }
                },
                Frete = new Frete
                {
                    NumeroOrdemFrete = p.Expedicao.NumeroOrdemFrete.TrimEnd(),
                    Valor = p.Expedicao.ValorFrete,
                },
                DataVenda = p.VendaRegistradaCaixa.DataVenda
            })
            .FirstOrDefault();
    }).Memoize();
    
    /// <summary>
    /// Resolves an address through IObterEnderecosPessoa using classification 1064 and the given
    /// address id. The person id is 7 when the id is above 7, and the order's customer otherwise.
    /// Returns null when the lookup finds nothing.
    /// </summary>
    private static readonly Func<
        (Pedido, int, IObterEnderecosPessoa, EnterpriseDBContext),
        Endereco?
    > _ObterEnderecoEntrega = new MemoizeOneArgument<(Pedido, int, IObterEnderecosPessoa, EnterpriseDBContext), Endereco?>(p =>
    {
        var (pedido, numeroEnderecoEntrega, obterEnderecosPessoa, dbContext) = p;
        
        List<ObterEnderecosPessoaOutput> enderecos = obterEnderecosPessoa.Executar(
            new ObterEnderecosPessoaInput
            {
                OidPessoa = numeroEnderecoEntrega > 7
                    ? 7
                    : pedido.ClienteOid,
                OidClassificacaoEndereco = new[] { 1064 },
                OidEndereco = numeroEnderecoEntrega
            },
            dbContext).RBang();

        // Only the first returned address is used.
        if (enderecos.Count > 0)
        {
            // Rua, Numero and Complemento are joined and trimmed at each step: "Av X  " + "10" +
            // "" becomes "Av X 10" with no trailing space. SiglaUF is cut to its first two
            // characters when its trimmed length exceeds 2, so "SPX" becomes "SP".
            return new Endereco
            {
                Logradouro = $@"{enderecos[0].Rua.TrimEnd()} {enderecos[0].Numero}".TrimEnd() + $@" {enderecos[0].Complemento}".TrimEnd(),
                Bairro = enderecos[0].Bairro.TrimEnd(),
                Cidade = enderecos[0].Cidade.TrimEnd(),
                Estado = enderecos[0].SiglaUF.TrimEnd().Length > 2
                    ? enderecos[0].SiglaUF.Substring(0, 2)
                    : enderecos[0].SiglaUF.TrimEnd(),
                Cep = enderecos[0].CEP.TrimEnd(),
            };
        }

        return null;
    }).Memoize();
    
    /// <summary>
    /// Prefers the customer snapshot stored for the order in ClienteNota. Only when that is missing
    /// is the customer built from Pessoas, the phone lookup and a delivery address.
    /// </summary>
    private static Cliente _ObterDadosCliente(
        Pedido pedido,
        int usuarioOid,
        EnterpriseDBContext dbContext,
        IObterEnderecosPessoa obterEnderecosPessoa,
        IObterTelefonesPessoa obterTelefonesPessoa,
        IObterDadosUsuario obterDadosUsuario)
    {
        // With several ClienteNota rows for the order, FirstOrDefault takes one of them.
        Cliente? cliente = dbContext.ClienteNota
            .Where(p => p.NumeroPedido == pedido.NumeroPedido)
            .Select(p => new Cliente
            {
                Oid = p.ClienteOid ?? 7,
                Nome = p.Nome.TrimEnd(),
                Endereco = new Endereco
                {
                    Logradouro = p.Endereco.TrimEnd(),
                    Bairro = p.Bairro.TrimEnd(),
                    Cidade = p.Cidade.TrimEnd(),
                    Estado = p.Uf.TrimEnd(),
                    Cep = p.Cep.TrimEnd(),
                },
                Telefone = p.Telefone.TrimEnd(),
            })
            .FirstOrDefault();

        if (cliente is null)
        {
            // Uses the same memoized delegate as _ContinuarAposValidacoes, so the code is looked
            // up with the same key.
            int codigoEnderecoEntregaPedido = _ObterCodigoEnderecoEntregaPedido((pedido.NumeroPedido, dbContext));
            
            Endereco? enderecoEntrega;

            // Codes above 7 go through the address lookup. Otherwise the address comes from the
            // EntregasCliente row for this branch and order flagged Selecionado == 1, or is null
            // when there is none.
            if (codigoEnderecoEntregaPedido > 7)
            {
                enderecoEntrega = _ObterEnderecoEntrega((pedido, codigoEnderecoEntregaPedido, obterEnderecosPessoa, dbContext));
            }
            else
            {
                enderecoEntrega = dbContext.EntregasCliente
                    .Where(p => p.CodigoFilial == pedido.CodigoFilial)
                    .Where(p => p.NumeroPedido == pedido.NumeroPedido)
                    .Where(p => p.Selecionado == 1)
                    .Select(p => new Endereco
                    {
                        Logradouro = p.Endereco.TrimEnd(),
                        Bairro = p.Bairro.TrimEnd(),
                        Cidade = p.Cidade.TrimEnd(),
                        Estado = p.Estado.TrimEnd(),
                        Cep = p.Cep.TrimEnd(),
                    })
                    .FirstOrDefault();
            }
            
            // First() throws when no Pessoas row has the order's ClienteOid. Executar's catch
            // turns that into a failed result.
            cliente = new Cliente
            {
                Oid = pedido.ClienteOid,
                Nome = dbContext.Pessoas
                    .Where(p => p.Oid == pedido.ClienteOid)
                    .Select(p => p.Nome.TrimEnd())
                    .First(),
                Telefone = _ObterTelefoneCliente(
                    pedido.ClienteOid,
                    usuarioOid,
                    dbContext,
                    obterTelefonesPessoa,
                    obterDadosUsuario),
                Endereco = enderecoEntrega
            };
        }

        return cliente;
    }

    /// <summary>
    /// Returns the number of the first phone the phone use case reports for the customer, or null
    /// when it reports none.
    /// </summary>
    private static string? _ObterTelefoneCliente(
        int clienteOid,
        int usuarioOid,
        EnterpriseDBContext dbContext,
        IObterTelefonesPessoa obterTelefonesPessoa,
        IObterDadosUsuario obterDadosUsuario)
    {
        var input = new ObterTelefonesPessoa.Input
        {
            PessoaOid = clienteOid,
            UsuarioOid = usuarioOid,
        };

        ObterTelefonesPessoa.Output output = obterTelefonesPessoa.Executar(
                input,
                dbContext,
                obterDadosUsuario)
            .RBang()!;

        if (output.Telefones.Count > 0)
        {
            return output.Telefones[0].Numero;
        }

        return null;
    }

    /// <summary>
    /// True only when the company parameter value equals "S" ignoring case, so "s" gives true. "N",
    /// a null value or a null parameter output all give false.
    /// </summary>
    private static bool _ObterParametroUtilizarDescricaoLongaProdutos(
        int empresaOid,
        EnterpriseDBContext dbContext)
    {
        var input = new ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
            OidItem = empresaOid
        };
            
        // The third argument true is passed as is to ObterParametros.
        ObterParametroOutput? output = new ObterParametros().Executar(
                input,
                dbContext,
                true)
            .RBang();

        string? valor = output?.Valor;

        if (valor is not null && string.Compare(valor, "S", true) == 0)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Reads the order's nullable CodigoEnderecoEntrega. Both a missing order and a null code map
    /// to 0, so callers only compare against 7.
    /// </summary>
    private static readonly Func<
        (int, EnterpriseDBContext),
        int
    > _ObterCodigoEnderecoEntregaPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(p =>
    {
        var (numeroPedido, dbContext) = p;
        
        return dbContext.Pedidos
            .Where(p => p.NumeroPedido == numeroPedido)
            .Select(p => p.CodigoEnderecoEntrega)
            .FirstOrDefault() ?? 0;
    }).Memoize();
}
