/*
 * Moves product lots for a confirmed, stock-integrated inbound invoice. Executar opens a
 * transaction and runs every check in _ExecutarValidacoes through a validation pipeline; only
 * valid data reaches _ContinuarAposValidacoes, which handles each requested item and lot. For each
 * lot it finds or creates the LoteProduto row in the invoice's branch, spreads the lot quantity
 * over that product's invoice lines as MovimentacaoLoteProduto rows, and writes a history entry.
 * Database lookups live in delegate fields wrapped by MemoizeOneArgument, each keyed by one tuple
 * that includes the dbContext. Every write saves at once, and Executar commits or rolls back all
 * of them together.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace Enterprise.UseCases.LoteProduto;

using LoteProduto = Enterprise.Models.LoteProduto;

/// <summary>
/// The lookup delegates are instance fields, so validation and the later movement step call the
/// same wrapper instances during one use of this object.
/// </summary>
public class MovimentarFluxoLote
{
    /// <summary>
    /// Entry point returning a ResultadoOperacao. Status is SUCESSO with the created or updated
    /// lots, ERRO with code E000A carrying the pipeline's message, or whatever the shared exception
    /// converter builds when anything throws.
    /// </summary>
    public ResultadoOperacao<LotesProdutoNotaEntradaOutput> Executar(int numeroOrdem, MovimentarFluxoLoteInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // Widens the command timeout for this context to two minutes, because one request can
            // run many queries and saves in a row.
            dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(2));

            // A null input is replaced by an empty one, so the pipeline reports the missing item
            // list instead of the code throwing a null reference.
            dados ??= new MovimentarFluxoLoteInput();

            // Opened before the checks, so the reads made during validation and every SaveChanges
            // in the movement step share one transaction.
            transactionContext.BeginTransaction(dbContext);

            var validacoes = _ExecutarValidacoes(numeroOrdem, dados, oidUsuario, dbContext);

            // Invalid data never reaches the write step. The E000A message is built by putting the
            // pipeline's message into the %mensagem placeholder.
            var resultadoOperacao = validacoes.DadosValidos ?
                _ContinuarAposValidacoes(numeroOrdem, dados, dbContext, oidUsuario, transactionContext) :
                new ResultadoOperacao<LotesProdutoNotaEntradaOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {{ "%mensagem", validacoes.Mensagem }}) }
                };

            // Runs on both the success and the validation-error branch; on the error branch no
            // write has been made, so the commit only closes the transaction.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception ex)
        {
             // Any exception, from validation queries or from a SaveChanges in the middle of a
             // movement, undoes every row written so far in this request.
             transactionContext.Rollback();

             return Utils.ObterResultadoOperacaoParaExcecao<LotesProdutoNotaEntradaOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// Builds the whole rule list before running any of it. It first adds invoice-level rules, then
    /// per item and per lot rules, by walking the input lists. The rules are lambdas, so the
    /// closures capture nota and each item or lot, and queries run only when pipeline.Executar
    /// evaluates them.
    /// </summary>
    public ResultadoValidacao<MovimentarFluxoLoteInput> _ExecutarValidacoes(int numeroOrdem, MovimentarFluxoLoteInput dados, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // Loads the invoice with its items, products and product complements through the memoized
        // query, keyed by order number and context.
        var nota = _ObterNota((numeroOrdem, dbContext));

        // Função local para obtém a quantidade total lançada nas movimentações do loteProduto.
        decimal ObterQuantidadadeLancadaLote(List<MovimentacaoLoteProduto> movimentacoesLoteProduto) => movimentacoesLoteProduto?.Count > 0 ? movimentacoesLoteProduto.Sum(x => x.Quantidade ?? 0) : 0;

        // Invoice rules: the order number is positive, the invoice exists, it is not cancelled,
        // and IntegracaoEstoque is neither blank nor "0". It must also be confirmed (Atualizado
        // true), no item may already have stock updated, the TPO must start with 6 or 9, and at
        // least one item must be sent.
        var pipeline = new PipelineValidacoes<MovimentarFluxoLoteInput>(dados)
                .Adicionar(dados => numeroOrdem > 0, "O numeroOrdem deve ser maior que 0.")
                .Adicionar(dados => nota is not null, dados => $"Nota não encontrada para numeroOrdem {numeroOrdem}.")
                .Adicionar(dados => !nota.DataCancelamento.HasValue, dados => $"Nota numeroOrdem {numeroOrdem} encontra-se cancelada.")
                .Adicionar(dados => !string.IsNullOrWhiteSpace(nota.IntegracaoEstoque) && _ObterNota((numeroOrdem, dbContext)).IntegracaoEstoque != "0", dados => $"Nota numeroOrdem {numeroOrdem} não está integrada com controle de estoque.")
                .Adicionar(dados => nota.Atualizado.GetValueOrDefault(), dados => $"Nota numeroOrdem {numeroOrdem} não foi confirmada.")
                .Adicionar(dados => nota.ItensNota.FirstOrDefault(x => x.EstoqueAtualizado == true) is null , dados => "Os itens da nota fiscal precisam estar pendentes de atualização de estoque (ITNFEntCad.AtuaItem = 0)")
                .Adicionar(dados => nota.TPO.Substring(0, 1) == "6" || nota.TPO.Substring(0, 1) == "9", dados => $"Nota numeroOrdem {numeroOrdem} não é uma nota de 'devolução de venda' ou 'entrada por transferência'.")
                .Adicionar(dados => dados.ListaItens != null && dados.ListaItens.Count > 0, "É necessário informar a lista de itens.");

        // Per-item rules use the item's CodigoProduto to find the matching invoice line. The
        // supplier found here is 0 when the product is not on the invoice or has no supplier.
        dados.ListaItens?.ForEach(item =>
        {
            var oidFornecedor = nota?.ItensNota?.FirstOrDefault(x => x.CodigoProduto == item?.CodigoProduto)?.Produto?.OidFornecedor ?? 0;

            // The product must be non-blank, be on the invoice, and appear among the branch stock
            // records that control lots. It must also bring at least one lot.
            pipeline.Adicionar(_ => !string.IsNullOrWhiteSpace(item.CodigoProduto), _ => "É necessário informar o CodigoProduto para o item.")
                    .Adicionar(_ => _ValidarProdutoExisteNota(nota, item.CodigoProduto), _ => $"O produto [{item.CodigoProduto}], não existe na nota de numeroOrdem [{numeroOrdem}].")
                    .Adicionar(_ => _ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)) is not null && _ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).Select(x => x.CodigoProduto).Contains(item.CodigoProduto), _ => $"O produto [{item.CodigoProduto}], não controla lote para a filial [{nota.CodigoFilial}].")
                    .Adicionar(_ => item.ListaLotes is not null && item.ListaLotes.Count > 0, _ => $"É necessário informar a lista de lotes (produto: {item.CodigoProduto}).");

            // Each lot needs a non-blank name and a first-unit quantity above zero.
            item.ListaLotes?.ForEach(lote =>
            {
                // These per-lot rules are added before the quantity totals below, so the pipeline
                // holds them in that order.
                pipeline.Adicionar(dados => !string.IsNullOrWhiteSpace(lote.Lote), dados => $"É necessário informar o Lote (produto: {item.CodigoProduto}).")
                        .Adicionar(dados => lote.QuantidadePrimeiraUnidade > 0, dados => $"É necessário informar a QuantidadePrimeiraUnidade maior que 0 (produto: {item.CodigoProduto}).");
            });

            // Valida se a Soma das quantidades dos Lotes do produto é menor que o item da nota.
            pipeline.Adicionar(dados => item.ListaLotes.Sum(x => x.QuantidadePrimeiraUnidade) <= _CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()), dados => $"A soma das QuantidadePrimeiraUnidade dos lotes do produto: [{item.CodigoProduto}] deve ser menor ou igual ao item da nota fiscal.")
                    // 06/08/2024 - Valida se a Soma das quantidades dos Lotes do produto + quantidade já lançado é menor ou igual ao item da nota.
                    .Adicionar(dados => item.ListaLotes.Sum(x => x.QuantidadePrimeiraUnidade) <= _CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()) - ObterQuantidadadeLancadaLote(_ObterMovimentacaoesLoteProdutoNota((nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto), dbContext))), dados =>
                    {
                        // The error message recomputes the remaining room for the text. For
                        // example, a product whose lines convert to 100 units, with 60 already
                        // posted, allows 40, so lots summing 50 fail with "(40)". InvariantCulture
                        // keeps the decimal point independent of the server locale.
                        var quantidadeLancada = ObterQuantidadadeLancadaLote(_ObterMovimentacaoesLoteProdutoNota((nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto), dbContext)));
                        // The first rule above compares the lots' sum with the product's full
                        // invoice quantity. The second subtracts the positive movements already
                        // recorded for the product's first invoice line.
                        return $"A soma das QuantidadePrimeiraUnidade dos lotes do produto: [{item.CodigoProduto}] deve ser menor ou igual a quantidade que falta lançamento no lote ({(_CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()) - quantidadeLancada).ToString(CultureInfo.InvariantCulture)}).";
                    });

            // Per-lot rules that need lookups. Each lot's quantity must meet the minimum-sale
            // multiple. Its gauge (bitola) and shade (tonalidade) must be non-blank and
            // registered. A lot with that name, gauge, shade and product must already exist in
            // some branch.
            item.ListaLotes?.ForEach(lote =>
            {
                // When no minimum sale is configured (_ObterVendaMinimaProduto returns null), the
                // multiple rule passes. Otherwise _ValidarVendaMinima decides.
                pipeline.Adicionar(dados => _ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).SingleOrDefault(x => x.CodigoProduto == item.CodigoProduto)) is null || _ValidarVendaMinima(lote.QuantidadePrimeiraUnidade, _ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).SingleOrDefault(x => x.CodigoProduto == item.CodigoProduto)).Value), dados => $"A QuantidadePrimeiraUnidade informada do produto: {item.CodigoProduto} [{lote.QuantidadePrimeiraUnidade}], deve ser um multiplo da venda mínima do produto.")
                        .Adicionar(dados => !string.IsNullOrWhiteSpace(lote.DescricaoBitola), dados => $"É necessário informar a DescricaoBitola (produto: {item.CodigoProduto}).")
                        .Adicionar(dados => _ValidarDescricaoTonalidadeOuBitola(lote.DescricaoBitola, Oid.Categoria.BITOLA, nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto).Produto.OidFornecedor ?? 0, dbContext, oidUsuario), dados => $"DescricaoBitola (produto: {item.CodigoProduto}) não foi previamente cadastrada.")
                        .Adicionar(dados => !string.IsNullOrWhiteSpace(lote.DescricaoTonalidade), dados => $"É necessário informar a DescricaoTonalidade (produto: {item.CodigoProduto}).")
                        .Adicionar(dados => _ValidarDescricaoTonalidadeOuBitola(lote.DescricaoTonalidade, Oid.Categoria.TONALIDADE, nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto).Produto.OidFornecedor ?? 0, dbContext, oidUsuario), dados => $"DescricaoTonalidade (produto: {item.CodigoProduto}) não foi previamente cadastrada.")
                        .Adicionar(dados => _BuscarLote((item.CodigoProduto, lote.Lote, _ObterDadosTonalidadeOuBitola(lote.DescricaoBitola, Oid.Categoria.BITOLA, oidFornecedor, dbContext, oidUsuario).Oid, _ObterDadosTonalidadeOuBitola(lote.DescricaoTonalidade, Oid.Categoria.TONALIDADE, oidFornecedor, dbContext, oidUsuario).Oid, dbContext)).Count > 0,
                            dados => $"Lote [{lote.Lote}], DescricaoBitola [{lote.DescricaoBitola}] e DescricaoTonalidade [{lote.DescricaoTonalidade}] do produto: {item.CodigoProduto} não encontrado.");
            });
        });

        // Runs the accumulated rules against dados and returns the pipeline's verdict and message.
        return pipeline.Executar();
    }

    /// <summary>
    /// Reads the DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE parameter for the given
    /// item oid, which is the user's branch in _ObterDadosTonalidadeOuBitola, through
    /// ObterParametros with its third argument set to true.
    /// </summary>
    private Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>(input =>
    {
        // OidItem comes from the first tuple element.
        var dadosDoParametro = new ObterParametroInput { NomeInterno = "DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE", OidItem = input.Item1 };

        return new ObterParametros().Executar(dadosDoParametro, input.Item2, true);
    }).Memoize();

    /// <summary>
    /// Loads the user's data; only its OidFilial is read in this class, to pick the branch whose
    /// parameter applies.
    /// </summary>
    public Func<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
    {
        return new ObterDadosUsuario().Executar(input.OidUsuario, input.dbContext);
    }).Memoize();

    /// <summary>
    /// SingleOrDefault returns null when no invoice has the order number and throws if more than
    /// one does. The Include chain loads items, their products and complements, which the unit
    /// conversion and minimum-sale rules read later.
    /// </summary>
    private Func<(int NumeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada> _ObterNota = new MemoizeOneArgument<(int NumeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada>(input =>
    {
        return input.dbContext.NotasFiscaisEntradas
                        .Include(x => x.ItensNota)
                        .ThenInclude(x => x.Produto)
                        .ThenInclude(y => y.Complemento)
                        .Where(x => x.NumeroOrdem == input.NumeroOrdem)
                        .SingleOrDefault();
    }).Memoize();

    /// <summary>
    /// Supplier-bound lookup. It finds a classification of the supplier (ItemOid) whose category
    /// sits under the gauge or shade root (CategoriaPaiOid) and whose trimmed name equals the
    /// chosen text. Classifications with Oid of 7 or less are excluded. The result is null when
    /// none matches.
    /// </summary>
    private Func<(int ItemOid, int CategoriaPaiOid, string escolhido, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade> _ObterDadosTonalidadeOuBitolaClassificacao = new MemoizeOneArgument<(int ItemOid, int CategoriaPaiOid, string escolhido, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade>(input =>
    {
        // Only the stored name is trimmed, so a chosen text with surrounding spaces never matches
        // here.
        var categoria = input.dbContext.Classificacoes.Include(x => x.Categoria).Where(x => x.ItemOid == input.ItemOid && x.Categoria.CategoriaPaiOid == input.CategoriaPaiOid && x.Oid > 7 && x.Categoria.Nome.Trim() == input.escolhido)
                                        .FirstOrDefault();

        if (categoria is null)
            return null;

        return new DadosBitolaOuTonalidade { Oid = categoria.Categoria.Oid, Descricao = categoria.Categoria.Nome };
    }).Memoize();

    /// <summary>
    /// Supplier-free lookup. It finds a category directly below the given root whose trimmed name
    /// equals the chosen text, skipping a row that points the root to itself. The result is null
    /// when none matches.
    /// </summary>
    private Func<(int CategoriaSuperiorOid, string escolhido, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade> _ObterDadosTonalidadeOuBitolaDescendencia = new MemoizeOneArgument<(int CategoriaSuperiorOid, string escolhido, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade>(input =>
    {
        var descendencia = input.dbContext.Descendencias.Include(x => x.CategoriaInferior)
                                    .Where(x => x.OidCategoriaSuperior == input.CategoriaSuperiorOid && x.OidCategoriaInferior != input.CategoriaSuperiorOid && x.CategoriaInferior.Nome.Trim() == input.escolhido)
                                    .FirstOrDefault();

        if (descendencia is null)
            return null;

        return new DadosBitolaOuTonalidade { Oid = descendencia.OidCategoriaInferior, Descricao = descendencia.CategoriaInferior.Nome };
    }).Memoize();

    /// <summary>
    /// True only when a gauge or shade is found for the text and its trimmed stored name equals the
    /// text exactly. A missing match or a blank stored name gives false.
    /// </summary>
    public bool _ValidarDescricaoTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, int oidFornecedor, EnterpriseDBContext dbContext, int oidUsuario)
    {
        var dadosTonalidadeBitola = _ObterDadosTonalidadeOuBitola(descricaoTonalidadeOuBitola, oidTonalidadeOuBitola, oidFornecedor, dbContext, oidUsuario);

        if (dadosTonalidadeBitola is not null && !string.IsNullOrWhiteSpace(dadosTonalidadeBitola.Descricao))
            return dadosTonalidadeBitola.Descricao?.Trim() == descricaoTonalidadeOuBitola;

        return false;
    }

    /// <summary>
    /// Chooses the lookup by the branch parameter of the user: "S" (after trimming) uses the
    /// category tree with no supplier, any other value uses the supplier's classifications. The
    /// second argument is the gauge or shade root category oid.
    /// </summary>
    public DadosBitolaOuTonalidade _ObterDadosTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, int oidFornecedor, EnterpriseDBContext dbContext, int oidUsuario)
    {
        // Two memoized steps: the user's branch first, then the parameter for that branch.
        var resultadoParametroUtilizado = _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola((_ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial, dbContext));

        var ParametroDesvincularFornecedorCadastroTonalidadeBitola = resultadoParametroUtilizado.Resultado.Valor;

        // The value is trimmed before comparing, so "S " also selects the supplier-free path.
        if (ParametroDesvincularFornecedorCadastroTonalidadeBitola?.Trim() == "S")
            return _ObterDadosTonalidadeOuBitolaDescendencia((oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext));

        return _ObterDadosTonalidadeOuBitolaClassificacao((oidFornecedor, oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext));
    }

    /// <summary>
    /// The quantity must be at least the minimum sale and an exact multiple of it. With a minimum
    /// of 2.5: 7.5 passes (remainder 0), 6 fails (remainder 1), and 2 fails because CompareTo
    /// returns -1.
    /// </summary>
    public bool _ValidarVendaMinima(decimal quantidadePrimeiraUnidade, decimal valorVendaMinima)
        => quantidadePrimeiraUnidade.CompareTo(valorVendaMinima) switch
        {
            0 or 1 => quantidadePrimeiraUnidade % valorVendaMinima == 0,
            _ => false,
        };

    /// <summary>
    /// The branch stock record's VendaMinima wins when positive; otherwise the product complement's
    /// positive value is used; otherwise null, meaning no minimum applies.
    /// </summary>
    private Func<ItemFilialEstoque, decimal?> _ObterVendaMinimaProduto = new MemoizeOneArgument<ItemFilialEstoque, decimal?>(itemFilialEstoque => 
    {
        if (itemFilialEstoque.VendaMinima is not null && itemFilialEstoque.VendaMinima > 0)
            return itemFilialEstoque.VendaMinima;
        
        if (itemFilialEstoque.Produto.Complemento.VendaMinima is not null && itemFilialEstoque.Produto.Complemento.VendaMinima > 0)
            return itemFilialEstoque.Produto.Complemento.VendaMinima;
        
        return null;
    }).Memoize();

    /// <summary>
    ///   Obtém a movimentação de lote de produto com base na chave primária composta (CodigoFilial, NumeroOrdem e CodigoProduto)
    /// </summary>
    /// <param name="input">
    ///     input.CodigoProduto, NumeroOrdem;
    ///     dbContext.
    /// </param>
    private Func<(ItemNotaFiscalEntrada, EnterpriseDBContext), List<MovimentacaoLoteProduto>> _ObterMovimentacaoesLoteProdutoNota = new MemoizeOneArgument<(ItemNotaFiscalEntrada, EnterpriseDBContext), List<MovimentacaoLoteProduto>>(input =>
    {
        // Only rows with a positive quantity count as already posted, so zero or null quantities
        // do not reduce the room left for new lots.
        return input.Item2.MovimentacoesLotesProdutos.Where(x => x.NumeroOrdem == input.Item1.NumeroOrdem && x.CodigoFilial == input.Item1.CodigoFilial && x.CodigoProduto == input.Item1.CodigoProduto && x.Quantidade > 0).ToList();
    }).Memoize();

    /// <summary>
    /// Returns the branch's stock records with ControlaLote true (null counts as false) for
    /// products on the invoice. The product-code list is built in memory and sent into the query as
    /// a Contains filter. Product and complement are loaded for the minimum-sale fallback.
    /// </summary>
    private Func<(NotaFiscalEntrada, EnterpriseDBContext), List<ItemFilialEstoque>> _ObterItensFiliaisEstoqueControlamLoteNota = new MemoizeOneArgument<(NotaFiscalEntrada, EnterpriseDBContext), List<ItemFilialEstoque>>(input =>
    {
        return input.Item2.ItensFiliaisEstoque.Include(x => x.Produto).ThenInclude(y => y.Complemento)
                                .Where(x => x.CodigoFilial == input.Item1.CodigoFilial && (x.ControlaLote ?? false) && input.Item1.ItensNota.Select(y => y.CodigoProduto).ToList().Contains(x.CodigoProduto))
                                .ToList();
    }).Memoize();

    /// <summary>
    /// Sums each line's quantity converted to the first unit. Several lines of the same product add
    /// up, and an empty list gives 0.
    /// </summary>
    public decimal _CalcularQuantidadeTotalItensNota(List<ItemNotaFiscalEntrada> itens) => itens.Aggregate((decimal)0, (acc, cur) => acc += _ConverterQuantidadeParaPrimeiraUnidade(cur));
    /// <summary>
    /// Converts by matching the line's trimmed unit against the product's trimmed units. Unidade1
    /// keeps the quantity, and Unidade2 multiplies by FatorConversao. Any other unit multiplies by
    /// FatorConversao3. For example, 10 of a unit equal to Unidade2 with factor 1.5 gives 15.
    /// </summary>
    public decimal _ConverterQuantidadeParaPrimeiraUnidade(ItemNotaFiscalEntrada item)
        => item.Unidade.Trim() switch
        {
            var x when x == item.Produto.Unidade1.Trim() => item.Quantidade,
            var x when x == item.Produto.Unidade2.Trim() => item.Quantidade * Convert.ToDecimal(item.Produto.FatorConversao),
            _ => item.Quantidade * Convert.ToDecimal(item.Produto.FatorConversao3)
        };

    /// <summary>
    /// Product codes on the invoice, including repeats when a product has several lines.
    /// </summary>
    private Func<NotaFiscalEntrada, List<string>> _ObterListaProdutosNota = new MemoizeOneArgument<NotaFiscalEntrada, List<string>>(nota =>
    {
        return nota.ItensNota?.Select(x => x.CodigoProduto).ToList();
    }).Memoize();

    public bool _ValidarProdutoExisteNota(NotaFiscalEntrada nota, string codigoProduto) => _ObterListaProdutosNota(nota).Contains(codigoProduto);

    /// <summary>
    /// Reloads the same invoice through the memoized query and moves every requested item in input
    /// order. Each item's output collects the lot rows it touched.
    /// </summary>
    public ResultadoOperacao<LotesProdutoNotaEntradaOutput> _ContinuarAposValidacoes(int numeroOrdem, MovimentarFluxoLoteInput dados, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
    {
        var nota = _ObterNota((numeroOrdem, dbContext));

        var cadastrarLotesProdutoNotaEntradaOutput = new LotesProdutoNotaEntradaOutput { LotesProduto = new() };

        dados.ListaItens.ForEach(item =>
        {
            cadastrarLotesProdutoNotaEntradaOutput.LotesProduto.Add(MovimentarLoteFilial(nota, item, dbContext, oidUsuario, transactionContext));
        });

        return new ResultadoOperacao<LotesProdutoNotaEntradaOutput>
        {
            Resultado = cadastrarLotesProdutoNotaEntradaOutput,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// For each lot, resolves gauge and shade oids from the descriptions the pipeline accepted. It
    /// then looks for the lot in the invoice's branch and creates it when absent. Finally it
    /// records the quantity on the invoice lines and saves a history entry. The supplier comes from
    /// the product's first invoice line.
    /// </summary>
    private LoteProdutoNotaEntradaOutput MovimentarLoteFilial(NotaFiscalEntrada nota, ItemLotesProdutoInput item, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
    {
        var lotesProdutoOutput = new LoteProdutoNotaEntradaOutput { CodigoProduto = item.CodigoProduto, Lotes = new() };

        var oidFornecedor = nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault().Produto.OidFornecedor ?? 0;

        item.ListaLotes.ForEach(loteInput =>
        {
            var oidBitola = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoBitola, Oid.Categoria.BITOLA, oidFornecedor, dbContext, oidUsuario).Oid;
            var oidTonalidade = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoTonalidade, Oid.Categoria.TONALIDADE, oidFornecedor , dbContext, oidUsuario).Oid;

            // The pipeline accepts a lot found in any branch, but here the match is narrowed to
            // the invoice's branch. SingleOrDefault throws if that branch has two matching rows.
            var lote = _BuscarLote((item.CodigoProduto, loteInput.Lote, oidBitola, oidTonalidade, dbContext)).Where(x => x.CodigoFilial == nota.CodigoFilial).SingleOrDefault();

            // A lot that exists only in another branch is therefore created fresh in this one,
            // with the input quantity.
            lote = lote ?? _CadastrarLoteProduto(nota, loteInput, item.CodigoProduto, oidUsuario, dbContext, oidBitola, oidTonalidade, transactionContext);

            lotesProdutoOutput.Lotes.Add(lote);

            // Quantities are distributed before the history is written, so both run inside the
            // same transaction for every lot.
            _GravarAtualizarSaidaLote(nota, lote, loteInput, dbContext);

            _GravarHistoricoLoteProduto(lote, oidUsuario, dbContext);
        });

        return lotesProdutoOutput;
    }

    /// <summary>
    /// Adds one history row per lot, tagged "Inclusão/Alteração" unless exclusao is true; the
    /// caller in this class leaves exclusao false. The row records the lot's branch, internal code,
    /// product and quantity, plus the route text. The date comes from the database clock, and the
    /// row is saved immediately.
    /// </summary>
    public void _GravarHistoricoLoteProduto(LoteProduto lote, int oidUsuario, EnterpriseDBContext dbContext, bool exclusao = false)
    {
        var historico = new HistoricoLoteProduto
        {
            CodigoProduto = lote.CodigoProduto,
            LoteInterno = lote.LoteInterno,
            Historico = $"{(exclusao ? "Exclusão" : "Inclusão/Alteração")} em SaidaLote \"{lote.Lote.Trim()}\" ({lote.CodigoFilial}, {lote.LoteInterno}, {lote.CodigoProduto}, {lote.Quantidade} 1)  [POST: NotaFiscalEntrada/{lote.NumeroOrdem}/MovimentarFluxoLote]",
            Data = new ObterDataHoraBD().Executar(dbContext),
            UsuarioOid = oidUsuario
        };

        dbContext.Add(historico);
        dbContext.SaveChanges();
    }

    /// <summary>
    /// Spreads the lot's input quantity over the invoice lines of the same product in ascending
    /// item order, carrying the unplaced balance to the next line. Once the balance reaches 0,
    /// every later line is skipped.
    /// </summary>
    public void _GravarAtualizarSaidaLote(NotaFiscalEntrada nota, LoteProduto lote, LoteProdutoInput loteInput, EnterpriseDBContext dbContext)
    {
        var log = new Log("XXXXXX");

        // Ordering by Item makes the fill order repeatable, so earlier lines fill first.
        var itensDaNotaDoMesmoProduto = nota.ItensNota.Where(x => x.CodigoProduto == lote.CodigoProduto).OrderBy(x => x.Item).ToList();

        decimal saldoQuantidadeParaRegistrarSaidaLote = loteInput.QuantidadePrimeiraUnidade;

        itensDaNotaDoMesmoProduto.ForEach(item =>
        {
            // Re-queried for every line instead of cached, so rows saved for earlier lines and
            // earlier lots in this request are seen.
            var saidasLotesExistentes = dbContext.MovimentacoesLotesProdutos.Where(x => x.CodigoFilial == lote.CodigoFilial && x.NumeroOrdem == lote.NumeroOrdem && x.CodigoProduto == lote.CodigoProduto && x.Item == item.Item).ToList();

            // Line with no movements: a new row is written. Line already filled to its converted
            // quantity: the balance passes through unchanged. Partly filled line: this lot's own
            // row is topped up, or a new row is added if the lot has none yet.
            saldoQuantidadeParaRegistrarSaidaLote = saldoQuantidadeParaRegistrarSaidaLote switch
            {
                > 0 => saidasLotesExistentes.Count switch
                {
                    > 0 => (saidasLotesExistentes.Sum(x => x.Quantidade) < _ConverterQuantidadeParaPrimeiraUnidade(item)) switch
                    {
                        true => saidasLotesExistentes.SingleOrDefault(x => x.LoteInterno == lote.LoteInterno) switch
                        {
                            null => _GravarSaidaLote(lote, item, saldoQuantidadeParaRegistrarSaidaLote, saidasLotesExistentes, dbContext),
                            _ => _AtualizarSaidaLote(saidasLotesExistentes.Where(x => x.LoteInterno == lote.LoteInterno).SingleOrDefault(), item, saldoQuantidadeParaRegistrarSaidaLote, dbContext)
                        },
                        _ => saldoQuantidadeParaRegistrarSaidaLote
                    },
                    _ => _GravarSaidaLote(lote, item, saldoQuantidadeParaRegistrarSaidaLote, saidasLotesExistentes, dbContext)
                },
                _ => 0
            };
        });
    }

    /// <summary>
    /// Room left on the line is its converted quantity minus every movement already on it, reloaded
    /// from the database. The row grows by the smaller of the balance and that room, and the rest
    /// of the balance is returned. For example, a 10-unit line with 6 recorded and a balance of 5
    /// adds 4 and returns 1.
    /// </summary>
    public decimal _AtualizarSaidaLote(MovimentacaoLoteProduto movimentacaoLoteExistente, ItemNotaFiscalEntrada item, decimal saldoQuantidadeParaRegistrarSaidaLote, EnterpriseDBContext dbContext)
    {
        var diferencaParaRegistrarSaidaLoteAtual = _ConverterQuantidadeParaPrimeiraUnidade(item) - dbContext.MovimentacoesLotesProdutos.Where(x => x.CodigoFilial == movimentacaoLoteExistente.CodigoFilial && x.NumeroOrdem == movimentacaoLoteExistente.NumeroOrdem && x.CodigoProduto == movimentacaoLoteExistente.CodigoProduto && x.Item == movimentacaoLoteExistente.Item).ToList().Sum(x => x.Quantidade ?? 0);

        var valorParaRegistrarSaidaLote = saldoQuantidadeParaRegistrarSaidaLote <= diferencaParaRegistrarSaidaLoteAtual ? saldoQuantidadeParaRegistrarSaidaLote : diferencaParaRegistrarSaidaLoteAtual;

        movimentacaoLoteExistente.Quantidade += valorParaRegistrarSaidaLote;
        movimentacaoLoteExistente.Atualizado = true;

        // Saved at once so the next line's query sees the new total.
        dbContext.Update(movimentacaoLoteExistente);
        dbContext.SaveChanges();

        return saldoQuantidadeParaRegistrarSaidaLote - valorParaRegistrarSaidaLote;
    }

    /// <summary>
    /// Writes a movement for as much of the balance as the line can take and returns what is left.
    /// For example, a 15-unit lot over two 10-unit lines with no movements records 10 on the first
    /// and returns 5, then records 5 on the second and returns 0.
    /// </summary>
    public decimal _GravarSaidaLote(LoteProduto lote, ItemNotaFiscalEntrada item, decimal saldoQuantidadeParaRegistrarSaidaLote, List<MovimentacaoLoteProduto> saidasLotesExistentes, EnterpriseDBContext dbContext)
    {
        // If the balance fits the line's converted quantity, it is capped by the room left after
        // existing movements, or taken whole when there are none. If the balance exceeds the line,
        // the row gets the line quantity minus existing movements.
        var quantidadeParaCadastrar = saldoQuantidadeParaRegistrarSaidaLote <= _ConverterQuantidadeParaPrimeiraUnidade(item) ? saidasLotesExistentes.Count > 0 ? _ConverterQuantidadeParaPrimeiraUnidade(item) - saidasLotesExistentes.Sum(x => x.Quantidade ?? 0) >= saldoQuantidadeParaRegistrarSaidaLote ? saldoQuantidadeParaRegistrarSaidaLote : _ConverterQuantidadeParaPrimeiraUnidade(item) - saidasLotesExistentes.Sum(x => x.Quantidade ?? 0) : _ConverterQuantidadeParaPrimeiraUnidade(item) >= saldoQuantidadeParaRegistrarSaidaLote ? saldoQuantidadeParaRegistrarSaidaLote : _ConverterQuantidadeParaPrimeiraUnidade(item) : _ConverterQuantidadeParaPrimeiraUnidade(item) - saidasLotesExistentes.Sum(x => x.Quantidade ?? 0);

        // The movement takes branch, order and product from the lot row, and the item number from
        // the invoice line. It is marked Atualizado, with an empty deposit code.
        var movimentacaoLoteProduto = new MovimentacaoLoteProduto
        {
            CodigoFilial = lote.CodigoFilial,
            NumeroOrdem = lote.NumeroOrdem.Value,
            CodigoProduto = lote.CodigoProduto,
            LoteInterno = lote.LoteInterno,
            Quantidade = quantidadeParaCadastrar,
            Item = item.Item,
            Atualizado = true,
            CodigoDeposito = string.Empty
        };

        dbContext.Add(movimentacaoLoteProduto);

        dbContext.SaveChanges();

        return saldoQuantidadeParaRegistrarSaidaLote - quantidadeParaCadastrar;
    }

    /// <summary>
    /// Creates a lot in the invoice's branch with a new seven-digit internal code for the product.
    /// The code is one more than the highest existing code, starting at 0000001. Gauge, shade,
    /// input quantity, user and database time are stored, with Situacao "0". The lot is saved
    /// immediately so its internal code can be used for the movements that follow.
    /// </summary>
    private LoteProduto _CadastrarLoteProduto(NotaFiscalEntrada nota, LoteProdutoInput loteInput, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext, int oidBitola, int oidTonalidade, ITransactionContext transactionContext)
    {
        // The highest code is taken by descending string order, which matches numeric order only
        // because codes are zero-padded to the same width.
        var ultimaLoteInternoProduto = dbContext.LotesProdutos.Where(x => x.CodigoProduto == codigoProduto).OrderByDescending(x => x.LoteInterno).FirstOrDefault()?.LoteInterno ?? "0";

        // For example, "0000042" loses its leading zeros, becomes 43, and is padded back to
        // "0000043".
        var novoLoteInterno = ultimaLoteInternoProduto != "0" ? (Convert.ToInt32(ultimaLoteInternoProduto.TrimStart('0')) + 1).ToString().PadLeft(7, '0') : "0000001";

        var valorAtual = $"{codigoProduto}{novoLoteInterno}";

        // The candidate key is the product code followed by the internal code. GerarChaveUnica
        // receives the "##LI##" tag and a callback that builds each retry by adding the attempt
        // count to the internal code. For example, 0000043 on attempt 2 gives the product code
        // plus 0000045.
        var valorFinal = new GerarChaveUnica().Executar(valorAtual, "##LI##", dbContext, (valorAtual, numeroTentativas) =>
        {
            var lote = (Convert.ToInt32(novoLoteInterno) + numeroTentativas).ToString().PadLeft(7, '0');

            return $"{codigoProduto}{lote}";
        });

        // LoteInterno is the accepted key with the product-code prefix cut off, so it keeps only
        // the numeric part.
        var lote = new LoteProduto
        {
            CodigoFilial = nota.CodigoFilial,
            NumeroOrdem = nota.NumeroOrdem,
            CodigoProduto = codigoProduto,
            LoteInterno = valorFinal.Substring(codigoProduto.Length),
            Lote = loteInput.Lote,
            Quantidade = loteInput.QuantidadePrimeiraUnidade,
            Observacao = string.Empty,
            UsuarioOid = oidUsuario,
            Data = new ObterDataHoraBD().Executar(dbContext),
            OidBitola = oidBitola,
            VendeApenasSaldo = false,
            OidTonalidade = oidTonalidade,
            Situacao = "0"
        };

        dbContext.Add(lote);
        dbContext.SaveChanges();

        return lote;
    }

    /// <summary>
    /// Finds a lot by its name, branch and order number. SingleOrDefault returns null when none
    /// matches and throws when more than one does.
    /// </summary>
    public LoteProduto _BuscarLoteComLoteNota(string lote, string codigoFilial, int numeroOrdem, EnterpriseDBContext dbContext)
        => dbContext.LotesProdutos.Where(x => x.Lote == lote && x.CodigoFilial == codigoFilial && x.NumeroOrdem == numeroOrdem).SingleOrDefault();

    /// <summary>
    /// Lots with this name, gauge, shade and product in every branch. The validation rule needs the
    /// list to be non-empty, and the movement step narrows it to the invoice's branch.
    /// </summary>
    private Func<(string CodigoProduto, string lote, int OidBitola, int OidTonalidade, EnterpriseDBContext dbContext), List<LoteProduto>> _BuscarLote = new MemoizeOneArgument<(string CodigoProduto, string lote, int OidBitola, int OidTonalidade, EnterpriseDBContext dbContext), List<LoteProduto>>(input =>
    {
        var lote = input.dbContext.LotesProdutos.Where(x => x.Lote == input.lote && x.OidTonalidade == input.OidTonalidade && x.OidBitola == input.OidBitola && x.CodigoProduto == input.CodigoProduto).ToList();

        return lote;
    }).Memoize();
}
