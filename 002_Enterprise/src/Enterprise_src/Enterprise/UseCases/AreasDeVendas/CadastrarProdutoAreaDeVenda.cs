/*
 * Registers one product's prices for one sales area. Executar opens a transaction and runs the
 * validation pipeline. If validation passes, _ContinuarAposValidacao builds a
 * RelacionaAreaDeVendasProduto row from the input and the stored Produto, saves it, stamps the
 * product's last-adjustment date, writes an operation log and returns the saved row as an output
 * object. The three delegate fields at the end look up the product, the sales area and any
 * existing product/area link, and both the validations and the insert step use them. Markup and
 * profit margin can each be derived from the other, and whichever one is missing or zero is
 * computed from the one that was given.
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

public class CadastrarProdutoAreaDeVenda
{
    /// <summary>
    /// Validation helper: it succeeds when the stored product has a non-blank second unit
    /// (Unidade2), which is the condition for accepting a second-unit price.
    /// </summary>
    public bool _ChecarPrecoDeVendaUnidade2(
        string codigoProduto, 
        decimal? precoVenda2, 
        EnterpriseDBContext dbContext)
    {
        // The local variable holds the product's Unidade2 text, not a price.
        string? precoVendaUnidade2 = _ObterProduto((codigoProduto,dbContext)).Unidade2;
        return precoVendaUnidade2 != null && !string.IsNullOrWhiteSpace(precoVendaUnidade2);
    }

    /// <summary>
    /// Converts a profit margin (a percentage of the sale price) into a markup (a percentage over
    /// cost). For example, a margin of 20 gives 20 / 80 * 100 = 25.000 when rounded to 3 places. A
    /// null input yields null.
    /// </summary>
    public decimal? _CalcularMarkup(decimal? margemDeLucro, int numeroCasasDecimais)
    {
        if (margemDeLucro == null) return null;
        return decimal.Round(margemDeLucro.Value / (100.0M - margemDeLucro.Value) * 100.0M, numeroCasasDecimais);
    }

    /// <summary>
    /// Inverse of _CalcularMarkup. For example, a markup of 25 gives 25 / 125 * 100 = 20.000, so
    /// the two values round-trip.
    /// </summary>
    public decimal? _CalcularMargemDeLucro(decimal? markup, int numeroCasasDecimais)
    {
        if (markup == null) return null;
        return decimal.Round(markup.Value / (100.0M + markup.Value) * 100.0M, numeroCasasDecimais);
    }
    
    /// <summary>
    /// Accepts a markup and margin pair only when one of them is zero and the other is
    /// non-negative. For example, (25, 0) and (0, 20) pass, but (25, 20) fails. With a null operand
    /// the lifted comparisons are false, so the result is false. The pipeline calls this only when
    /// both values are present.
    /// </summary>
    public bool _ValidarPreenchimentoMarkupMargemDeLucro(decimal? markup, decimal? margemDeLucro)
    {
        if (margemDeLucro >= 0 && markup == 0) return true;
        if (margemDeLucro == 0 && markup >= 0) return true;
        return false;
    }
    
   /// <summary>
   /// Maps a stored link row to the output type one field at a time. The only extra data is the
   /// sales-area name, which is fetched by OidAreaDeVenda and taken from AreaDeVendas.Descricao.
   /// </summary>
   public RelacionaAreasDeVendasProdutosOutput _ConverterEmAreasDeVendasProdutoOutput(RelacionaAreaDeVendasProduto relacionaAreaDeVendasProduto, EnterpriseDBContext dbContext)
   {
        
        AreaDeVendas? areaDeVendas = _ObterAreaDeVendas((relacionaAreaDeVendasProduto.OidAreaDeVenda, dbContext));
        var relacionaAreaDeVendasProdutoOutput = new RelacionaAreasDeVendasProdutosOutput
        {
            Id = relacionaAreaDeVendasProduto.Id,
            OidAreaDeVenda = relacionaAreaDeVendasProduto.OidAreaDeVenda,
            NomeAreaDeVendas = areaDeVendas.Descricao,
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
            Unidade2 = relacionaAreaDeVendasProduto.Unidade2,
        };
        return relacionaAreaDeVendasProdutoOutput;
   }

    /// <summary>
    /// Entry point for the use case. All database work, including the log write, happens inside the
    /// transaction started here.
    /// </summary>
    public ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput> Executar(
        DadosCadastrarProdutoAreaDeVendasInput dados,
        string codigoProduto,
        int oidUsuario,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        // Any exception from validation, insert or logging is caught here, rolled back and turned
        // into an error result.
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var resultadoValidacao = _ExecutarValidacoes(dados, codigoProduto, oidUsuario, dbContext);

            ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput> resultadoOperacaoCadastrar;

            // A validation failure is reported as error E000A. The pipeline's message replaces the
            // %mensagem placeholder in the error text.
            if (!resultadoValidacao.DadosValidos)
            {
                resultadoOperacaoCadastrar = new ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro()
                            .Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                    }
                };
            }
            else
            {
                resultadoOperacaoCadastrar = _ContinuarAposValidacao(dados, codigoProduto, oidUsuario, dbContext, transactionContext);
            }

            // Commit runs on both the success and the validation-failure paths. On the failure
            // path nothing has been added to the context.
            transactionContext.Commit();
            return resultadoOperacaoCadastrar;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<RelacionaAreasDeVendasProdutosOutput>.Obter(e);
        }
    }

    /// <summary>
    /// Builds the rule list in order as pairs of a predicate and a message. The rules cover the
    /// user id, the presence of input, the sales-area id, non-negative prices, that the sales area
    /// and the product exist, that the product has no row for this area yet, the markup/margin
    /// combination, numeric ranges, and that a second-unit price is only given when the product has
    /// a second unit.
    /// </summary>
    public ResultadoValidacao<DadosCadastrarProdutoAreaDeVendasInput> _ExecutarValidacoes(DadosCadastrarProdutoAreaDeVendasInput dados, 
        string codigoProduto,
        int oidUsuario,
        EnterpriseDBContext dbContext)
    {
        var resultado =
            new PipelineValidacoes<DadosCadastrarProdutoAreaDeVendasInput>(dados)
                .Adicionar(_ =>  oidUsuario > 0,
                    _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => dados != null,
                    _ => $"Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(_ => dados.OidAreaVendas > 0,
                _ => $"Identificador Área De Vendas Inválido.")
                .Adicionar(_ => dados.PrecoDeVendaUnidade1 >= 0,
                    _ => $"Preco De Venda Unidade 1 deve ser informado e ser maior ou igual a zero.")
                .Adicionar(_ => dados.PrecoDeVendaUnidade2 == null || dados.PrecoDeVendaUnidade2 >= 0,
                    _ => $"Preco De Venda Unidade 2 quando informado informado deve ser maior ou igual a zero.")
                .Adicionar(_ => _ObterAreaDeVendas((dados.OidAreaVendas, dbContext)) != null, 
                   _ => $"Área de vendas [{dados.OidAreaVendas}] não cadastrada.")
                .Adicionar(_ => _ObterProduto((codigoProduto, dbContext)) != null, 
                   _ => $"Produto [{codigoProduto}] não cadastrado.")
                .Adicionar(_ => _ObterAreaDeVendasEspecificaProduto((codigoProduto,dados.OidAreaVendas,dbContext)) == null, 
                   _ => $"Área de venda [{dados.OidAreaVendas}] já cadastrada para este produto [{codigoProduto}].")
                .Adicionar(_ => {
                        // The mutual-exclusion check only applies when both markup and margin are
                        // supplied. If either is null, this rule passes.
                        if (dados.Markup != null)
                        {
                            if (dados.MargemDeLucro != null)
                            {
                                return _ValidarPreenchimentoMarkupMargemDeLucro(dados.Markup, dados.MargemDeLucro);    
                            }
                        }
                        return true;
                    }, 
                    _ => "Não pode ser informado margem de lucro e Markup. Deve ser informado apenas um deles.")
                .Adicionar(_ => dados.Markup is >= 0 and <= 999.999M or null, 
                    _ => $"Markup deve ser informado com valor >=0 e <= 999,999.")
                .Adicionar(_ => dados.MargemDeLucro is >= 0 and <= 99.999M or null, 
                    _ => $"Margem De Lucro deve ser informado com valor >=0 e <= 99,999.")
                .Adicionar(_ => dados.PercentualDescontoMaximo is >= 0 and <= 999.99M or null, 
                    _ => $"Percentual de Desconto Maximo deve ser informado com valor >=0 e <= 999,99.")
                .Adicionar(_ => dados.PercentualComissao is >= 0 and <= 99.99M or null, 
                    _ => $"Percentual de Comissao deve ser informado com valor >=0 e <= 99,99.")
                .Adicionar(_ => dados.PrecoDeVendaUnidade2 == null || _ChecarPrecoDeVendaUnidade2(codigoProduto, dados.PrecoDeVendaUnidade2, dbContext), 
                    _ => "Não pode ser informado preço de venda na 2º unidade para produto que não tem 2º unidade cadastrada.")
                .Executar();
        return resultado;
    }

    /// <summary>
    /// Called only after validation has passed, so the product and sales area exist and no link row
    /// exists yet for this pair.
    /// </summary>
    public ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput> _ContinuarAposValidacao(
        DadosCadastrarProdutoAreaDeVendasInput dados,
        string codigoProduto,
        int oidUsuario,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        //Inserir Dados
        var dataBD = new ObterDataHoraBD().Executar(dbContext);
        // Re-fetches the product so the new row can copy its reference, short description,
        // supplier, class, status and units.
        Produto produto = _ObterProduto((codigoProduto,dbContext));
        // Both derived values, markup and margin, are rounded to 3 decimal places.
        const int numeroCasasDecimais = 3;

        var relatcaoAreasDeVendasProduto = new RelacionaAreaDeVendasProduto
        {
            CodigoProduto = codigoProduto,
            OidAreaDeVenda = dados.OidAreaVendas,
            CodigoInterno = produto.Referencia,
            Descricao = produto.DescricaoCurta,
            PrecoVenda1 = dados.PrecoDeVendaUnidade1,
            PrecoVenda2 = dados.PrecoDeVendaUnidade2,
            MargemDeLucro = dados.MargemDeLucro == null || dados.MargemDeLucro == 0 ?
                _CalcularMargemDeLucro(dados.Markup, numeroCasasDecimais) : dados.MargemDeLucro,
            Markup = dados.Markup == null || dados.Markup == 0 ?
                _CalcularMarkup(dados.MargemDeLucro, numeroCasasDecimais) : dados.Markup,
            PercentualDescontoMaximo = dados.PercentualDescontoMaximo,
            PercentualComissaoDeVenda = dados.PercentualComissao,
            DataUtimoReajuste = dataBD,
            OidFornecedor = produto.OidFornecedor ?? 0,
            ClasseDoProduto = produto.ClasseProduto,
            Status = produto.Status,
            Unidade1 = produto.Unidade1,
            Unidade2 = produto.Unidade2
        };

        dbContext.Add(relatcaoAreasDeVendasProduto);
        dbContext.SaveChanges();

        // The product receives the same database timestamp as the new row, so both show the same
        // last-adjustment time.
        produto.DataUtimoReajuste = dataBD;
        dbContext.Update(produto);
        dbContext.SaveChanges();
        // Reads the link row back by product code and area. SingleOrDefault throws if more than
        // one row matches, and that exception is caught in Executar.
        RelacionaAreaDeVendasProduto relacionaAreaDeVendasProduto =
            dbContext.RelacionaAreasDeVendasProdutos.Where(x => x.CodigoProduto == codigoProduto)
                     .Where(x => x.OidAreaDeVenda == dados.OidAreaVendas).SingleOrDefault();
        
        var resultadoGravarLog = new GravarLogOperacao()
            .Executar(
                _GerarDadosLog(dados, codigoProduto, oidUsuario),
                dbContext,
                transactionContext);

        // The overall status and error come from the log write. The output object is built only
        // when logging succeeded; otherwise Resultado is null.
        return new ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput>
        {
            Resultado =
                resultadoGravarLog.Status == StatusOperacao.SUCESSO ?
                _ConverterEmAreasDeVendasProdutoOutput (relacionaAreaDeVendasProduto, dbContext)
                : null,
            Erro = resultadoGravarLog.Erro,
            Status = resultadoGravarLog.Status
        };

    }
    
    /// <summary>
    /// Builds the audit entry for an insertion. The history text identifies the product code and
    /// the sales-area id, the branch is left empty, and the user id comes from the caller.
    /// </summary>
    private GravarLogOperacaoInput _GerarDadosLog(DadosCadastrarProdutoAreaDeVendasInput dados, string codigoProduto, int oidUsuario) =>
        new GravarLogOperacaoInput
        {
            Tipo = Operacao.INCLUSAO,
            Historico = $"Inclusão - Produto [{codigoProduto}] AreaVenda [{dados.OidAreaVendas}]",
            Filial = string.Empty,
            Opcao = "Cadastrar produto por área de vendas",
            Arquivo = "AreaPreCad",
            UsuarioOid = oidUsuario,
        };

    /// <summary>
    /// Finds a product by its Codigo. It yields null when none matches and throws if several match.
    /// </summary>
    Func<(string, EnterpriseDBContext), Produto> _ObterProduto = new MemoizeOneArgument<(string, EnterpriseDBContext), Produto>(
        (input) => input.Item2.Produtos.Where(i => i.Codigo == input.Item1).SingleOrDefault()
    ).Memoize();
    
    /// <summary>
    /// Finds a sales area by its identifier. The result is passed to DisposeEntity before it is
    /// returned. The validations and the output conversion both use this lookup.
    /// </summary>
    Func<(int, EnterpriseDBContext), AreaDeVendas> _ObterAreaDeVendas = new MemoizeOneArgument<(int, EnterpriseDBContext), AreaDeVendas>(
        (input) => {
            var areaDeVenda = input.Item2.AreasDeVendas.Where(x => x.IndetificadorAreaDeVendas == input.Item1).SingleOrDefault();
            input.Item2.DisposeEntity(areaDeVenda);
            return areaDeVenda;
        }
    ).Memoize();

    /// <summary>
    /// Finds the existing product/area link for a product code and area id, or null when none
    /// exists. Validation uses it to reject a duplicate registration.
    /// </summary>
    Func<(string, int, EnterpriseDBContext), RelacionaAreaDeVendasProduto> _ObterAreaDeVendasEspecificaProduto = new MemoizeOneArgument<(string, int, EnterpriseDBContext), RelacionaAreaDeVendasProduto>(
        (input) => {
            var areaDeVendaEspecificaProduto =  input.Item3.RelacionaAreasDeVendasProdutos.Where(x => x.CodigoProduto == input.Item1)
                                            .Where(x => x.OidAreaDeVenda == input.Item2).SingleOrDefault();
            
            return areaDeVendaEspecificaProduto;
        }
    ).Memoize();


}
