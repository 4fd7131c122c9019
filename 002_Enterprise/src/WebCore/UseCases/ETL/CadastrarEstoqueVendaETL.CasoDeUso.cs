/*
 * Loads a branch's sales stock from an ETL payload. Executar opens a transaction, validates the
 * input, and either runs the load or rolls back: a dry run or a failed validation rolls back,
 * success commits. The load prepares every item first (unit conversion and totals), updates the
 * ITEMFILEST rows, and saves them. It then inserts one managerial entry note (header plus items)
 * with raw SQL and adds a LogOperacao, saved by a second SaveChanges. The lookup fields at the end
 * of the class are used by both validation and processing.
 */
using System.Collections.Immutable;
using System.Globalization;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.ETL;
using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...

/// <summary>
/// Carga ETL do estoque de venda de uma filial (POST /api/ETL/estoque-venda).
/// Para cada item: converte a quantidade para a unidade principal do produto, grava os acumuladores do ITEMFILEST
/// (mínimo, máximo, compra mínima, tipo de entrega, venda mínima, última compra) e gera uma nota gerencial de
/// entrada de estoque inicial (NFEntraCad/ItNFEntCad) no TpO de outras entradas informado, que soma a quantidade
/// ao estoque quando o TpO atualiza estoque. Consome 2 OIDs (número de ordem da nota e LogOperacao).
/// </summary>
public class CadastrarEstoqueVendaETL
{
    /// <summary>
    /// Every note header and item row gets this series, and the log reference quotes it after the
    /// note number.
    /// </summary>
    private const string SerieNotaGerencial = "ETL";
    /// <summary>
    /// _ValidarTipoEntrega checks each comma-separated delivery code against this list after
    /// trimming and upper-casing it.
    /// </summary>
    private static readonly string[] TiposEntregaValidos = { "CA", "EL", "EO", "FL", "FO" };

    /// <summary>
    /// With dryRun set, the validations run in full and a valid input returns SUCESSO with a null
    /// Resultado, but nothing is written. The transaction is always either committed or rolled back
    /// before returning.
    /// </summary>
    public ResultadoOperacao<CadastrarEstoqueVendaETLOutput> Executar(CadastrarEstoqueVendaETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, bool dryRun = false)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // A null payload skips the pipeline and gets the generic invalid-input result, which
            // then takes the E000A path below.
            var resultadoValidacao = dados != null ? _ExecutarValidacoes(dados, dbContext) : new DadosInvalidosValidacao<CadastrarEstoqueVendaETLInput>().ObterResutadoInvalidoInputDados();

            // There are three outcomes: a valid real run does the load; a valid dry run is a bare
            // success; an invalid input becomes error E000A, with the validation message put in
            // place of %mensagem.
            var resultadoOperacao = resultadoValidacao.DadosValidos
                ? !dryRun
                    ? _ContinuarAposValidacoes(dados.UsuarioOid.Value, dados, dbContext)
                    : new ResultadoOperacao<CadastrarEstoqueVendaETLOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.SUCESSO,
                        Erro = null
                    }
                : new ResultadoOperacao<CadastrarEstoqueVendaETLOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };

            // The tracker is cleared before the rollback so that entities changed during the load
            // are not written by a later SaveChanges on the same context.
            if (dryRun || resultadoOperacao.Status == StatusOperacao.ERRO)
            {
                dbContext.ChangeTracker.Clear();
                transactionContext.Rollback();
            }
            else
            {
                transactionContext.Commit();
            }

            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            // Any exception during the load, including one from the raw SQL inserts or from
            // Single, undoes everything. An ErroSistemaException keeps its own error; any other
            // exception becomes E0000 with its message plus the innermost one.
            dbContext.ChangeTracker.Clear();
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<CadastrarEstoqueVendaETLOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// Filial and TpO codes are trimmed once here and captured by the rules, so lookups use the
    /// trimmed value while messages show the value as sent.
    /// </summary>
    public ResultadoValidacao<CadastrarEstoqueVendaETLInput> _ExecutarValidacoes(CadastrarEstoqueVendaETLInput dados, EnterpriseDBContext dbContext)
    {
        string codigoFilial = dados.CodigoFilial?.Trim();
        string tpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim();

        var pipeline = new PipelineValidacoes<CadastrarEstoqueVendaETLInput>(dados)
            .Adicionar(dados => dados.UsuarioOid.HasValue, "É obrigatório informar Oid do usuário no payload (UsuarioOid).")
            .Adicionar(dados => !string.IsNullOrWhiteSpace(codigoFilial), "Código da filial é obrigatório.")
            .Adicionar(dados => _ObterFilial((codigoFilial, dbContext)) != null, dados => $"Filial [{dados.CodigoFilial}] não cadastrada.")
            .Adicionar(dados => !string.IsNullOrWhiteSpace(tpoHierarquiaMascara), "TpO de outras entradas (TpoHierarquiaMascara) é obrigatório.")
            .Adicionar(dados => _ObterTpo((tpoHierarquiaMascara, dbContext)) != null, dados => $"TpO [{dados.TpoHierarquiaMascara}] não cadastrado.")
            .Adicionar(dados => _ObterTpo((tpoHierarquiaMascara, dbContext))!.AceitaLancamento, dados => $"TpO [{dados.TpoHierarquiaMascara}] não aceita lançamento.")
            .Adicionar(dados => dados.Itens != null && dados.Itens.Count > 0, "É necessário informar ao menos um item para importação do estoque de venda.")
            .Adicionar(dados => _ValidarCodigosProdutosUnicos(dados), "Não é permitido informar código de produto repetido na lista de itens.");

        // When Itens is null this loop adds no rules, and the earlier "at least one item" rule
        // reports the problem instead.
        foreach (var item in dados.Itens ?? ImmutableList<CadastrarEstoqueVendaItemETLInput>.Empty)
        {
            // codigoProduto is null when the item itself is null; the rules below use
            // null-conditional access for the same reason.
            string codigoProduto = item?.CodigoProduto?.Trim();

            // The product must already have an ITEMFILEST row for this branch, because the load
            // updates that row and creates none. Quantidade must be positive with at most three
            // decimals, and the unit must be one of the product's units. The optional minimum,
            // maximum, minimum purchase and price fields pass when null, since GetValueOrDefault
            // yields 0, which passes the non-negative checks.
            pipeline
                .Adicionar(dados => item != null, "Os dados de um item do estoque de venda não podem ser vazios.")
                .Adicionar(dados => !string.IsNullOrWhiteSpace(codigoProduto), "Código do produto é obrigatório.")
                .Adicionar(dados => _ObterProduto((codigoProduto, dbContext)) != null, dados => $"Produto [{codigoProduto}] não cadastrado.")
                .Adicionar(dados => _ObterItemFilialEstoque((codigoFilial, codigoProduto, dbContext)) != null, dados => $"Produto [{codigoProduto}] não possui estoque cadastrado para a filial [{dados.CodigoFilial}].")
                .Adicionar(dados => item?.Quantidade != null, dados => $"Quantidade é obrigatória para o produto [{codigoProduto}].")
                .Adicionar(dados => (item?.Quantidade).GetValueOrDefault() > 0, dados => $"Quantidade do produto [{codigoProduto}] deve ser maior que 0.")
                .Adicionar(dados => item?.Quantidade == null || _ValidarQuantidadeCasasDecimais(item.Quantidade.Value, 3), dados => $"Quantidade do produto [{codigoProduto}] deve possuir no máximo 3 casas decimais.")
                .Adicionar(dados => !string.IsNullOrWhiteSpace(item?.Unidade), dados => $"Unidade é obrigatória para o produto [{codigoProduto}].")
                .Adicionar(dados => _ObterFatorConversao(_ObterProduto((codigoProduto, dbContext)), item?.Unidade) != null,
                    dados => $"Unidade [{item?.Unidade}] não é uma unidade do produto [{codigoProduto}].")
                .Adicionar(dados => !string.IsNullOrWhiteSpace(item?.TipoEntrega), dados => $"Tipo de entrega é obrigatório para o produto [{codigoProduto}].")
                .Adicionar(dados => string.IsNullOrWhiteSpace(item?.TipoEntrega) || _ValidarTipoEntrega(item.TipoEntrega),
                    dados => $"Tipo de entrega [{item?.TipoEntrega}] do produto [{codigoProduto}] inválido. Valores aceitos: {string.Join(", ", TiposEntregaValidos)}.")
                .Adicionar(dados => item?.FatorVendaMinima != null, dados => $"Fator de venda mínima é obrigatório para o produto [{codigoProduto}].")
                .Adicionar(dados => (item?.FatorVendaMinima).GetValueOrDefault() >= 0, dados => $"Fator de venda mínima do produto [{codigoProduto}] não pode ser negativo.")
                .Adicionar(dados => (item?.QuantidadeEstoqueMinimo).GetValueOrDefault() >= 0, dados => $"Quantidade de estoque mínimo do produto [{codigoProduto}] não pode ser negativa.")
                .Adicionar(dados => (item?.QuantidadeEstoqueMaximo).GetValueOrDefault() >= 0, dados => $"Quantidade de estoque máximo do produto [{codigoProduto}] não pode ser negativa.")
                .Adicionar(dados => (item?.QuantidadeMinimaCompra).GetValueOrDefault() >= 0, dados => $"Quantidade mínima de compra do produto [{codigoProduto}] não pode ser negativa.")
                .Adicionar(dados => (item?.PrecoUltimaCompraUnitario).GetValueOrDefault() >= 0, dados => $"Preço unitário da última compra do produto [{codigoProduto}] não pode ser negativo.");
        }

        // Its DadosValidos and Mensagem decide the branch taken in Executar.
        return pipeline.Executar();
    }

    /// <summary>
    /// Preconditions: the validations have passed, so trimmed codes, the TpO, every product, unit
    /// factor and quantity exist. The null-forgiving operators and .Value calls below rely on this.
    /// </summary>
    public ResultadoOperacao<CadastrarEstoqueVendaETLOutput> _ContinuarAposValidacoes(int oidUsuario, CadastrarEstoqueVendaETLInput dados, EnterpriseDBContext dbContext)
    {
        string codigoFilial = dados.CodigoFilial.Trim();
        // The key is the trimmed mask with the same context, matching the key used in validation.
        var tpo = _ObterTpo((dados.TpoHierarquiaMascara.Trim(), dbContext))!;
        var integracoes = _ObterIntegracoesTpo(tpo.Oid, dbContext);
        // Only an integration value of "S" (trimmed, any case) adds the quantity to stock. A
        // missing value or a failed lookup leaves ITEMFILEST.Quantidade unchanged.
        bool atualizaEstoque = _EhSim(integracoes.AtualizaEstoque);
        // One database timestamp feeds the ITEMFILEST purchase date, the note dates and the log,
        // so they all agree.
        DateTime dataHoraBancoDados = new ObterDataHoraBD().Executar(dbContext);

        // Every item is converted before any row changes, so the note items and the stock updates
        // use the same factors and totals.
        List<ItemEstoqueVendaPreparadoETL> itens = dados.Itens
            .Select(item => _PrepararItem(item, dbContext))
            .ToList();

        foreach (var itemPreparado in itens)
        {
            _AtualizarItemFilialEstoque(codigoFilial, itemPreparado, atualizaEstoque, dataHoraBancoDados, dbContext);
        }

        // This first save writes the ITEMFILEST changes. The note inserts that follow run
        // immediately through ExecuteSqlRaw, while the log is only tracked until the second save.
        dbContext.SaveChanges();

        // The note number comes from a fresh OID, the first of the two OIDs this load takes.
        var nota = _GerarNotaGerencial(codigoFilial, integracoes, itens, dataHoraBancoDados, dbContext);
        _IncluirNotaGerencial(codigoFilial, tpo.HierarquiaMascara, nota, itens, dbContext);
        _IncluirLog(codigoFilial, oidUsuario, nota, dataHoraBancoDados, dbContext);

        dbContext.SaveChanges();

        return new ResultadoOperacao<CadastrarEstoqueVendaETLOutput>
        {
            Resultado = new CadastrarEstoqueVendaETLOutput
            {
                EstoqueVenda = _GerarOutput(dados)
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// Example: 2 CX with a CX factor of 12 gives QuantidadeConvertida 24. A unit price of 30 gives
    /// PrecoTotal 2 × 30 = 60, priced in the unit as sent. A null price counts as 0.
    /// </summary>
    private ItemEstoqueVendaPreparadoETL _PrepararItem(CadastrarEstoqueVendaItemETLInput item, EnterpriseDBContext dbContext)
    {
        // The product is read with AsNoTracking through the lookup field, so it is never saved
        // back.
        var produto = _ObterProduto((item.CodigoProduto.Trim(), dbContext))!;
        decimal fatorConversao = _ObterFatorConversao(produto, item.Unidade)!.Value;

        return new ItemEstoqueVendaPreparadoETL
        {
            Item = item,
            Produto = produto,
            FatorConversao = fatorConversao,
            QuantidadeConvertida = Math.Round(item.Quantidade!.Value * fatorConversao, 3),
            PrecoTotal = Math.Round(item.Quantidade.Value * item.PrecoUltimaCompraUnitario.GetValueOrDefault(), 2)
        };
    }

    /// <summary>
    /// The validation lookup used AsNoTracking, so the row is queried again here as a tracked
    /// entity, and its changes are saved by SaveChanges. Single throws when zero or several rows
    /// match, and Executar catches that.
    /// </summary>
    private void _AtualizarItemFilialEstoque(string codigoFilial, ItemEstoqueVendaPreparadoETL itemPreparado, bool atualizaEstoque, DateTime dataHoraBancoDados, EnterpriseDBContext dbContext)
    {
        var item = itemPreparado.Item!;
        var itemFilialEstoque = dbContext.ItensFiliaisEstoque
            .Single(x => x.CodigoFilial == codigoFilial && x.CodigoProduto == itemPreparado.Produto!.Codigo);

        if (atualizaEstoque)
        {
            // The converted quantity is in the product's main unit, e.g. 24 for 2 CX.
            itemFilialEstoque.Quantidade += itemPreparado.QuantidadeConvertida;
        }

        // A null optional field keeps the value already stored in the row.
        if (item.QuantidadeEstoqueMinimo.HasValue) itemFilialEstoque.QuantidadeEstoqueMinimo = item.QuantidadeEstoqueMinimo.Value;
        if (item.QuantidadeEstoqueMaximo.HasValue) itemFilialEstoque.QuantidadeEstoqueMaximo = item.QuantidadeEstoqueMaximo.Value;
        if (item.QuantidadeMinimaCompra.HasValue) itemFilialEstoque.QuantidadeMinimaCompra = item.QuantidadeMinimaCompra.Value;

        // TipoEntrega and VendaMinima are always overwritten; both are required by validation.
        itemFilialEstoque.TipoEntrega = item.TipoEntrega.Trim();
        itemFilialEstoque.VendaMinima = item.FatorVendaMinima;

        if (item.PrecoUltimaCompraUnitario.HasValue)
        {
            // The price is turned into a price per main unit: 30 per CX ÷ 12 = 2.5. The
            // last-purchase quantity is the converted one, and the date drops the time.
            itemFilialEstoque.PrecoUnitarioUltimaCompra = item.PrecoUltimaCompraUnitario / itemPreparado.FatorConversao;
            itemFilialEstoque.QuantidadeUltimaCompra = itemPreparado.QuantidadeConvertida;
            itemFilialEstoque.DataUltimaCompra = dataHoraBancoDados.Date;
        }
    }

    private NotaGerencialEstoqueVendaETL _GerarNotaGerencial(string codigoFilial, IntegracoesTpoEstoqueVendaETL integracoes, List<ItemEstoqueVendaPreparadoETL> itens, DateTime dataHoraBancoDados, EnterpriseDBContext dbContext)
    {
        // The OID is used both as the order number and, as invariant text, as the note number;
        // e.g. 12345 gives numnota "12345".
        int numeroOrdem = new GerarOid().Executar<Item>(dbContext);

        // ValorContabil is the sum of the item PrecoTotal values. A missing CFOP integration is
        // stored as an empty string.
        return new NotaGerencialEstoqueVendaETL
        {
            NumeroOrdem = numeroOrdem,
            NumeroNota = numeroOrdem.ToString(CultureInfo.InvariantCulture),
            Serie = SerieNotaGerencial,
            Data = dataHoraBancoDados.Date,
            CFOP = integracoes.CFOP?.Trim() ?? string.Empty,
            AtualizaEstoque = _EhSim(integracoes.AtualizaEstoque),
            IntegraComContabilidade = _EhSim(integracoes.IntegraComContabilidade),
            ValorContabil = itens.Sum(x => x.PrecoTotal)
        };
    }

    /// <summary>
    /// Grava a nota gerencial de estoque inicial (cabeçalho em NFEntraCad e itens em ItNFEntCad).
    /// </summary>
    private void _IncluirNotaGerencial(string codigoFilial, string tpoHierarquiaMascara, NotaGerencialEstoqueVendaETL nota, List<ItemEstoqueVendaPreparadoETL> itens, EnterpriseDBContext dbContext)
    {
        // The emission and arrival dates are both the database date. Est takes "S"/"N", while
        // Atualiz and ctb take 1/0 as decimals, from the same integration flags.
        dbContext.Database.ExecuteSqlRaw(@"INSERT INTO NFEntraCad
                (numord, numnota, serie, codfor, dtemis, dtcheg, FILIAL, Tpo, CFO, Est, VALCONTAB, Atualiz, ctb)
            VALUES
                (@numord, @numnota, @serie, @codfor, @data, @data, @filial, @tpo, @cfo, @est, @valcontab, @atualiz, @ctb)",
            new SqlParameter("@numord", nota.NumeroOrdem),
            new SqlParameter("@numnota", nota.NumeroNota),
            new SqlParameter("@serie", nota.Serie),
            new SqlParameter("@codfor", 7),
            new SqlParameter("@data", nota.Data),
            new SqlParameter("@filial", codigoFilial),
            new SqlParameter("@tpo", tpoHierarquiaMascara),
            new SqlParameter("@cfo", nota.CFOP),
            new SqlParameter("@est", nota.AtualizaEstoque ? "S" : "N"),
            new SqlParameter("@valcontab", nota.ValorContabil),
            new SqlParameter("@atualiz", nota.AtualizaEstoque ? 1m : 0m),
            new SqlParameter("@ctb", nota.IntegraComContabilidade ? 1m : 0m));

        // Item numbers are zero-padded to three digits: the first is "001", the twelfth "012".
        // Past 999 they grow to four digits, because D3 is a minimum width.
        int sequencia = 0;
        foreach (var itemPreparado in itens)
        {
            sequencia++;
            var item = itemPreparado.Item!;

            // Each item row stores the quantity and price in the unit as sent, together with
            // faconv. ITEMFILEST, by contrast, received the converted quantity.
            dbContext.Database.ExecuteSqlRaw(@"INSERT INTO ItNFEntCad
                    (numord, numnota, serie, Item, CodPro, FILIAL, dv, quant, unidade, faconv, preco, PRECOTOTAL, DtCheg, AtuaItem)
                VALUES
                    (@numord, @numnota, @serie, @item, @codpro, @filial, @dv, @quant, @unidade, @faconv, @preco, @precototal, @dtcheg, @atuaitem)",
                new SqlParameter("@numord", nota.NumeroOrdem),
                new SqlParameter("@numnota", nota.NumeroNota),
                new SqlParameter("@serie", nota.Serie),
                new SqlParameter("@item", sequencia.ToString("D3", CultureInfo.InvariantCulture)),
                new SqlParameter("@codpro", itemPreparado.Produto!.Codigo),
                new SqlParameter("@filial", codigoFilial),
                new SqlParameter("@dv", itemPreparado.Produto.DigitoVerificador ?? string.Empty),
                new SqlParameter("@quant", item.Quantidade!.Value),
                new SqlParameter("@unidade", item.Unidade.Trim().ToUpperInvariant()),
                new SqlParameter("@faconv", itemPreparado.FatorConversao),
                new SqlParameter("@preco", item.PrecoUltimaCompraUnitario.GetValueOrDefault()),
                new SqlParameter("@precototal", itemPreparado.PrecoTotal),
                new SqlParameter("@dtcheg", nota.Data),
                new SqlParameter("@atuaitem", nota.AtualizaEstoque ? 1m : 0m));
        }
    }

    /// <summary>
    /// The log takes the second OID and references the note by its order number and number/series.
    /// It is only added to the tracker and is written by the second SaveChanges.
    /// </summary>
    private void _IncluirLog(string codigoFilial, int oidUsuario, NotaGerencialEstoqueVendaETL nota, DateTime dataHoraBancoDados, EnterpriseDBContext dbContext)
    {
        var log = new LogOperacao
        {
            Oid = new GerarOid().Executar<LogOperacao>(dbContext),
            NumeroOrdem = nota.NumeroOrdem,
            Arquivo = "ITEMFILEST",
            Data = dataHoraBancoDados,
            UsuarioOid = oidUsuario,
            CodigoOperacao = "I",
            Opcao = "API Enterprise/ Importacao estoque de venda via ETL",
            CodigoFilial = codigoFilial,
            NumeroDocumento = nota.NumeroNota,
            Referencia = $"Migração Estoque de Venda - Nota gerencial de estoque inicial [{nota.NumeroNota}/{nota.Serie}]",
            ClienteOid = 7,
            CodigoProduto = string.Empty,
            Sistema = "API",
            HistoricoAlteracao = string.Empty
        };

        dbContext.Add(log);
    }

    /// <summary>
    /// Each integration is read with its own call. Any of them can come back null when the lookup
    /// fails or has no value.
    /// </summary>
    private IntegracoesTpoEstoqueVendaETL _ObterIntegracoesTpo(int tpoOid, EnterpriseDBContext dbContext)
    {
        return new IntegracoesTpoEstoqueVendaETL
        {
            AtualizaEstoque = _ObterValorIntegracaoTpo(tpoOid, TipoIntegracaoTpO.AtualizaEstoque, dbContext),
            IntegraComLivrosFiscais = _ObterValorIntegracaoTpo(tpoOid, TipoIntegracaoTpO.IntegraComLivrosFiscais, dbContext),
            IntegraComFaturamento = _ObterValorIntegracaoTpo(tpoOid, TipoIntegracaoTpO.IntegraComFaturamento, dbContext),
            IntegraComContabilidade = _ObterValorIntegracaoTpo(tpoOid, TipoIntegracaoTpO.IntegraComContabilidade, dbContext),
            CFOP = _ObterValorIntegracaoTpo(tpoOid, TipoIntegracaoTpO.CFOP, dbContext)
        };
    }

    /// <summary>
    /// A failed lookup yields null instead of an error, so the load goes on and treats that flag as
    /// not "S".
    /// </summary>
    private string? _ObterValorIntegracaoTpo(int tpoOid, TipoIntegracaoTpO integracao, EnterpriseDBContext dbContext)
    {
        var resultado = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput
        {
            TpoOid = tpoOid,
            OidTpoIntegracao = (int)integracao
        }, dbContext);

        return resultado.Status == StatusOperacao.SUCESSO ? resultado.Resultado?.Valor : null;
    }

    /// <summary>
    /// The output repeats the trimmed input. Quantidade.Value and FatorVendaMinima.Value assume the
    /// validations already required both.
    /// </summary>
    private EstoqueVendaETLOutput _GerarOutput(CadastrarEstoqueVendaETLInput dados)
    {
        return new EstoqueVendaETLOutput
        {
            UsuarioOid = dados.UsuarioOid.Value,
            TpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim(),
            CodigoFilial = dados.CodigoFilial?.Trim(),
            Itens = (dados.Itens ?? ImmutableList<CadastrarEstoqueVendaItemETLInput>.Empty)
                .Select(item => new EstoqueVendaItemETLOutput
                {
                    CodigoProduto = item.CodigoProduto?.Trim(),
                    Quantidade = item.Quantidade.Value,
                    Unidade = item.Unidade?.Trim(),
                    QuantidadeEstoqueMinimo = item.QuantidadeEstoqueMinimo,
                    QuantidadeEstoqueMaximo = item.QuantidadeEstoqueMaximo,
                    QuantidadeMinimaCompra = item.QuantidadeMinimaCompra,
                    TipoEntrega = item.TipoEntrega?.Trim(),
                    FatorVendaMinima = item.FatorVendaMinima.Value,
                    PrecoUltimaCompraUnitario = item.PrecoUltimaCompraUnitario
                })
                .ToImmutableList()
        };
    }

    /// <summary>
    /// Fator para converter a unidade informada na unidade principal do produto (Unidade1 = 1, Unidade2 = FatorConversao,
    /// Unidade3 = FatorConversao3). Nulo quando a unidade não é do produto.
    /// </summary>
    public decimal? _ObterFatorConversao(Produto? produto, string? unidade)
    {
        // Example: with Unidade1 "UN", Unidade2 "CX" and FatorConversao 12, the value " cx "
        // returns 12 and "un" returns 1. A second or third unit whose factor is 0 or negative
        // returns null, so validation rejects it.
        if (produto == null || string.IsNullOrWhiteSpace(unidade)) return null;

        string unidadeInformada = unidade.Trim();

        if (string.Equals(produto.Unidade1?.Trim(), unidadeInformada, StringComparison.OrdinalIgnoreCase)) return 1m;
        if (string.Equals(produto.Unidade2?.Trim(), unidadeInformada, StringComparison.OrdinalIgnoreCase) && produto.FatorConversao > 0) return produto.FatorConversao;
        if (string.Equals(produto.Unidade3?.Trim(), unidadeInformada, StringComparison.OrdinalIgnoreCase) && produto.FatorConversao3 > 0) return produto.FatorConversao3;

        return null;
    }

    /// <summary>
    /// "ca, EL" is accepted because both codes are listed. "CA,,EL" fails because the empty entry
    /// is not in the list.
    /// </summary>
    public bool _ValidarTipoEntrega(string tipoEntrega)
    {
        return tipoEntrega
            .Split(',')
            .Select(tipo => tipo.Trim().ToUpperInvariant())
            .All(tipo => TiposEntregaValidos.Contains(tipo));
    }

    /// <summary>
    /// 1.2345 rounds to three decimals as a different value, so it fails; 1.25 is unchanged and
    /// passes.
    /// </summary>
    private bool _ValidarQuantidadeCasasDecimais(decimal valor, int quantidadeCasasDecimais)
    {
        return Math.Round(valor, quantidadeCasasDecimais) == valor;
    }

    /// <summary>
    /// Blank codes are ignored here, since other rules report them. The comparison is trimmed and
    /// ignores case, so "abc" and " ABC" count as a repeat.
    /// </summary>
    private bool _ValidarCodigosProdutosUnicos(CadastrarEstoqueVendaETLInput dados)
    {
        var codigosProdutos = (dados.Itens ?? ImmutableList<CadastrarEstoqueVendaItemETLInput>.Empty)
            .Where(item => !string.IsNullOrWhiteSpace(item?.CodigoProduto))
            .Select(item => item.CodigoProduto.Trim())
            .ToList();

        return codigosProdutos.Count == codigosProdutos.Distinct(StringComparer.OrdinalIgnoreCase).Count();
    }

    /// <summary>
    /// Used for the integration flags: only "S" (trimmed, any case) is true; null or anything else
    /// is false.
    /// </summary>
    private static bool _EhSim(string? valor) => string.Equals(valor?.Trim(), "S", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Each lookup goes through MemoizeOneArgument keyed by the whole tuple, context included. The
    /// rules and the load call them with the same arguments many times; filial and TpO are queried
    /// as tracked, while products and ITEMFILEST rows use AsNoTracking.
    /// </summary>
    private Func<(string codigoFilial, EnterpriseDBContext dbContext), Filial?> _ObterFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), Filial?>(input => input.dbContext.Filiais.SingleOrDefault(x => x.CodigoFilial == input.codigoFilial)).Memoize();
    private Func<(string hierarquiaMascara, EnterpriseDBContext dbContext), TPO?> _ObterTpo = new MemoizeOneArgument<(string hierarquiaMascara, EnterpriseDBContext dbContext), TPO?>(input => input.dbContext.TPOs.SingleOrDefault(x => x.HierarquiaMascara == input.hierarquiaMascara)).Memoize();
    private Func<(string codigoProduto, EnterpriseDBContext dbContext), Produto?> _ObterProduto = new MemoizeOneArgument<(string codigoProduto, EnterpriseDBContext dbContext), Produto?>(input => input.dbContext.Produtos.AsNoTracking().SingleOrDefault(x => x.Codigo == input.codigoProduto)).Memoize();
    private Func<(string codigoFilial, string codigoProduto, EnterpriseDBContext dbContext), ItemFilialEstoque?> _ObterItemFilialEstoque = new MemoizeOneArgument<(string codigoFilial, string codigoProduto, EnterpriseDBContext dbContext), ItemFilialEstoque?>(input => input.dbContext.ItensFiliaisEstoque.AsNoTracking().SingleOrDefault(x => x.CodigoFilial == input.codigoFilial && x.CodigoProduto == input.codigoProduto)).Memoize();
}
