/*
 * Lists a product's sales-area links as output records: either the single link for one given area
 * or every link the product has. Executar wraps the work in a transaction on the passed context
 * and validates first. _ContinuarAposValidacao then picks the mode by whether oidAreaVendas has a
 * value. Each link row is converted by copying its fields and adding the area's description,
 * fetched through the memoized area lookup. A failed validation becomes an E000A error result, and
 * an exception rolls back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.AreasDeVendas.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AreasDeVendas;
using Produto = Enterprise.Models.Produto;

public class ListarAreasDeVendaProduto
{
    /// <summary>
    /// An existence check for the product, used only by validation; SingleOrDefault gives null when
    /// no code matches and throws on duplicates.
    /// </summary>
    public Produto _ObterProduto(string codigoProduto, EnterpriseDBContext dbContext)
    {
        var produto = dbContext.Produtos
            .Where(x => x.Codigo == codigoProduto)
            .SingleOrDefault();
        dbContext.DisposeEntity(produto);
        return produto;
    }

    /// <summary>
    /// Area lookup by identifier, held in an instance field and wrapped by Memoize with the key
    /// (area id, context). Validation and every output conversion call it.
    /// </summary>
    readonly Func<(int oidAreaDeVenda, EnterpriseDBContext dbContext), AreaDeVendas> _ObterAreaDeVendas
    = new MemoizeOneArgument<(int, EnterpriseDBContext), AreaDeVendas>
    (((int oidAreaDeVendas, EnterpriseDBContext dbContext) input) =>
    {
        var areaDeVenda = input.dbContext.AreasDeVendas
        .Where(x => x.IndetificadorAreaDeVendas == input.oidAreaDeVendas)
        .SingleOrDefault();
        input.dbContext.DisposeEntity(areaDeVenda);
        return areaDeVenda;
    }).Memoize();

    /// <summary>
    /// Returns the single link for a product code and area pair. Duplicates make SingleOrDefault
    /// throw, which the catch in Executar handles.
    /// </summary>
    readonly Func<(string codigoProduto, int oidAreaVendas, EnterpriseDBContext dbContext), RelacionaAreaDeVendasProduto> _ObterAreaDeVendasEspecificaProduto
    = new MemoizeOneArgument<(string, int, EnterpriseDBContext), RelacionaAreaDeVendasProduto>
    (((string codigoProduto, int oidAreaVendas, EnterpriseDBContext dbContext) input) =>
    {
        var relacaoAreaDeVendaProduto = input.dbContext.RelacionaAreasDeVendasProdutos
        .Where(x => x.CodigoProduto == input.codigoProduto)
        .Where(x => x.OidAreaDeVenda == input.oidAreaVendas)
        .SingleOrDefault();
        return relacaoAreaDeVendaProduto;
    }).Memoize();


    /// <summary>
    /// Used only when an area was given, after validation has confirmed that the link exists.
    /// </summary>
    public RelacionaAreasDeVendasProdutosOutput _ObterAreaDeVendasEspecificaProdutoOutput(
        string codigoProduto, int oidAreaVendas, EnterpriseDBContext dbContext)
    {
        var relacaoAreaDeVendaProduto = _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas, dbContext));

        return _ConverterEmAreasDeVendasProdutoOutput(relacaoAreaDeVendaProduto, dbContext);
    }
    /// <summary>
    /// Returns all link rows for the product, or an empty list when it has none, in which case the
    /// listing succeeds with no entries.
    /// </summary>
    public List<RelacionaAreaDeVendasProduto> _ObterAreasDeVendasProduto(string codigoProduto, EnterpriseDBContext dbContext)
    {
        var relacoesAreaDeVendaProduto = dbContext.RelacionaAreasDeVendasProdutos
            .Where(x => x.CodigoProduto == codigoProduto)
            .ToList();

        return relacoesAreaDeVendaProduto;
    }

    public List<RelacionaAreasDeVendasProdutosOutput> _ObterAreasDeVendasProdutoOuput(string codigoProduto, EnterpriseDBContext dbContext)
    {
        var relacoesAreaDeVendaProduto = _ObterAreasDeVendasProduto(codigoProduto, dbContext);

        var output = new List<RelacionaAreasDeVendasProdutosOutput>();

        // The output keeps the order the query returns, since no sort is applied.
        relacoesAreaDeVendaProduto.ForEach(areaDeVendas =>
        {
            var relacaoAreaOutput = _ConverterEmAreasDeVendasProdutoOutput(areaDeVendas, dbContext);
            output.Add(relacaoAreaOutput);
        });
        return output;
    }

    public RelacionaAreasDeVendasProdutosOutput _ConverterEmAreasDeVendasProdutoOutput(RelacionaAreaDeVendasProduto relacionaAreaDeVendasProduto, EnterpriseDBContext dbContext)
    {
        // The area name comes from the record named by the link's OidAreaDeVenda. In list mode,
        // links that share an area repeat the same lookup key.
        var areaDeVenda = _ObterAreaDeVendas((relacionaAreaDeVendasProduto.OidAreaDeVenda, dbContext));
        var relacionaAreasDeVendasProdutosOutput = new RelacionaAreasDeVendasProdutosOutput
        {
            Id = relacionaAreaDeVendasProduto.Id,
            OidAreaDeVenda = relacionaAreaDeVendasProduto.OidAreaDeVenda,
            NomeAreaDeVendas = areaDeVenda.Descricao,
            ClasseDoProduto = relacionaAreaDeVendasProduto.ClasseDoProduto,
            OidFornecedor = relacionaAreaDeVendasProduto.OidFornecedor,
            CodigoInterno = relacionaAreaDeVendasProduto.CodigoInterno,
            CodigoProduto = relacionaAreaDeVendasProduto.CodigoProduto,
            Descricao = relacionaAreaDeVendasProduto.Descricao,
            PrecoVenda1 = relacionaAreaDeVendasProduto.PrecoVenda1,
            PrecoVenda2 = relacionaAreaDeVendasProduto.PrecoVenda2,
            Markup = relacionaAreaDeVendasProduto.Markup,
            MargemDeLucro = relacionaAreaDeVendasProduto.MargemDeLucro,
            PercentualDescontoMaximo = relacionaAreaDeVendasProduto.PercentualDescontoMaximo,
            PercentualComissaoDeVenda = relacionaAreaDeVendasProduto.PercentualComissaoDeVenda,
            DataUtimoReajuste = relacionaAreaDeVendasProduto.DataUtimoReajuste,
            Status = relacionaAreaDeVendasProduto.Status,
            Unidade1 = relacionaAreaDeVendasProduto.Unidade1,
            Unidade2 = relacionaAreaDeVendasProduto.Unidade2
        };
        return relacionaAreasDeVendasProdutosOutput;
    }


    public ResultadoOperacao<List<RelacionaAreasDeVendasProdutosOutput>> Executar(
        string codigoProduto,
        int? oidAreaVendas,
        int oidUsuario,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<string> validacao = _ExecutarValidacoes(codigoProduto, oidAreaVendas, oidUsuario, dbContext);
            ResultadoOperacao<List<RelacionaAreasDeVendasProdutosOutput>> resultadoOperacao = validacao.DadosValidos
             ? _ContinuarAposValidacao(codigoProduto, oidAreaVendas, oidUsuario, dbContext, transactionContext)
             : new ResultadoOperacao<List<RelacionaAreasDeVendasProdutosOutput>>
             {
                 Resultado = null,
                 Status = StatusOperacao.ERRO,
                 Erro = new ErroSistema
                 {
                     CodigoErro = "E000A",
                     Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{
                        { "%mensagem", validacao.Mensagem}
                    }),
                 },
             };

            // Listing writes nothing, so the commit only ends the transaction on either branch.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception excecao)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<List<RelacionaAreasDeVendasProdutosOutput>>.Obter(excecao);
        }
    }


    /// <summary>
    /// Both area checks pass automatically when oidAreaVendas is null, which means "all areas of
    /// the product". Example: a null area with code "X10" needs only a positive user id and an
    /// existing product.
    /// </summary>
    public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, int? oidAreaVendas, int oidUsuario, EnterpriseDBContext dbContext)
    {
        var pipeline = new PipelineValidacoes<string>(codigoProduto)
            .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(_ => oidAreaVendas.HasValue ? _ObterAreaDeVendas((oidAreaVendas.Value, dbContext)) is not null : true, _ => $"Área de vendas [{oidAreaVendas}] não cadastrada.")
            .Adicionar(_ => _ObterProduto(codigoProduto, dbContext) is not null, _ => $"Produto [{codigoProduto}] não cadastrado.")
            .Adicionar(_ => oidAreaVendas.HasValue ? _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas.Value, dbContext)) is not null : true, _ => $"Área de vendas [{oidAreaVendas}] não cadastrada para este produto [{codigoProduto}].");

        return pipeline.Executar();
    }

    public ResultadoOperacao<List<RelacionaAreasDeVendasProdutosOutput>> _ContinuarAposValidacao(string codigoProduto, int? oidAreaVendas, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // With area 7 the result is a one-element list for that link. With null it holds every
        // link of the product, possibly none.
        var resultadoOperacao = new ResultadoOperacao<List<RelacionaAreasDeVendasProdutosOutput>>
        {
            Status = StatusOperacao.SUCESSO,
            Erro = null,
            Resultado = oidAreaVendas.HasValue ? new List<RelacionaAreasDeVendasProdutosOutput>{
                _ObterAreaDeVendasEspecificaProdutoOutput(codigoProduto, oidAreaVendas.Value, dbContext)
                } : _ObterAreasDeVendasProdutoOuput(codigoProduto, dbContext)
        };

        return resultadoOperacao;
    }
}
