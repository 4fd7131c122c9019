/*
 * Builds the R0034 purchasing report, which lists per product the sales in the chosen period, a
 * three-month average of earlier sales, current stock and open supplier orders. _InicializaFiltros
 * builds filter objects from FiltrosRelatorioR0034. _InicializaParametros turns them into readable
 * header strings, and the SQL builders that _Carregar calls read them again.
 * MontarQueryMediaTrimestral combines the movement subquery from MontarSubQueryMovimentacao, a
 * grouped stock subquery and the WHERE and ORDER BY pieces into one raw SQL string. _Carregar maps
 * each result row into ObjetoRetorno and, when asked, attaches a per-filial stock string taken
 * from a second query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Compras.EspecialDeCompras.MediaTrimestral;

/// <summary>
/// _InicializaParametros and _Carregar read the filter properties that _InicializaFiltros assigns,
/// so those properties are null until it has run. MontarSubQueryMovimentacao reads
/// SomenteMovimentados.Valor and ImprimirApenasProdutosMovimentadosPorSaida.Valor directly, so it
/// needs that initialization first.
/// </summary>
[Relatorio("R0034")]
public class EspecialDeComprasMediaTrimestralDataSet : Dataset<EspecialDeComprasMediaTrimestralDataSet>
{
    /// <summary>
    /// Comparison operators accepted for the available-quantity filter in MontarWhereEstoque; any
    /// other text is replaced by "&gt;=" before it reaches the SQL.
    /// </summary>
    private static readonly string[] OperadoresPermitidos = { "=", ">", ">=", "<", "<=", "<>", "!=" };

    public EspecialDeComprasMediaTrimestralDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0034 filtros,
        ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "23";
    }

    public FiltroIgual<string> ClasseProduto { get; set; }

    /// <summary>
    /// Raw comparison operator copied unchanged from the input. It feeds both the
    /// Filtro&lt;decimal&gt; and the header text, and it is checked against OperadoresPermitidos
    /// only when the SQL is built.
    /// </summary>
    public string CondicaoListarApenasItensQuantidadeDisponivel { get; set; }

    public FiltroIgual<string> Consolidado { get; set; }

    /// <summary>
    /// Lower bound of the period. Besides limiting the period sums, it anchors the trimester
    /// window, which runs from three months before this date up to just before it.
    /// </summary>
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }

    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }

    public FiltroIgual<string> DeduzirQuantidadeReservada { get; set; }

    public FiltroIgual<string> EmitirCodFabricanteNoLugarDoCodReferencia { get; set; }

    public FiltroIgual<string> ImprimirApenasProdutosMovimentadosPorSaida { get; set; }

    public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

    public FiltroIgual<string> ImprimirQuantidadeEstoqueFiliais { get; set; }

    public FiltroIgual<string> ImprimirTextoTecnicoOuDescricaoProduto { get; set; }

    /// <summary>
    /// _InicializaFiltros fills this with the user's authorized filial codes when the input brings
    /// no selection, so a missing selection never means "all filiais".
    /// </summary>
    public FiltroIn<string[]> ListaCodigoFiliais { get; set; }

    public FiltroIn<string[]> ListaCodigoProduto { get; set; }

    public FiltroIn<int[]> ListaDisponibilidades { get; set; }

    public FiltroIn<int[]> ListaFornecedores { get; set; }

    public FiltroIn<string[]> ListaTpoNota { get; set; }

    /// <summary>
    /// Pairs the operator in CondicaoListarApenasItensQuantidadeDisponivel with a threshold; it
    /// affects the query and the header only when DeduzirQuantidadeReservada is "S".
    /// </summary>
    public Filtro<decimal> ListarApenasItensQuantidadeDisponivel { get; set; }

    public FiltroIgual<string> OrdenarCodigoOuDescricao { get; set; }

    public FiltroIgual<string> PaginarPorFornecedor { get; set; }

    public FiltroIgual<string> RemoverCasasDecimaisDoEstoqueFiliais { get; set; }

    public FiltroIgual<string> SomenteMovimentados { get; set; }

    public FiltroIgual<string> Status { get; set; }

    /// <summary>
    /// Properties marked Parametro hold display text for the report header, computed in
    /// _InicializaParametros; unselected options mostly read "Não".
    /// </summary>
    [Parametro]
    public string ParamClasseProduto { get; set; }

    [Parametro]
    public string ParamDeduzirQuantidadeReserva { get; set; }

    [Parametro]
    public string ParamEmitirCodFabricanteNoLugarDoCodReferencia { get; set; }

    [Parametro]
    public string ParamImprimirApenasProdutosMovimentadosPorSaida { get; set; }

    [Parametro]
    public string ParamImprimirDescricaoLonga { get; set; }

    [Parametro]
    public string ParamImprimirQuantidadeEstoqueFiliais { get; set; }

    [Parametro]
    public string ParamImprimirTextoTecnicoOuDescricaoProduto { get; set; }

    [Parametro]
    public string ParamListaCodigoProduto { get; set; }

    [Parametro]
    public string ParamListaCodigoProdutoSelecionados { get; set; }

    [Parametro]
    public string ParamListaDisponibilidades { get; set; }

    [Parametro]
    public string ParamListaDisponibilidadesSelecionadas { get; set; }

    [Parametro]
    public string ParamListaFiliais { get; set; }

    [Parametro]
    public string ParamListaFiliaisSelecionadas { get; set; }

    [Parametro]
    public string ParamListaFornecedores { get; set; }

    [Parametro]
    public string ParamListaFornecedoresSelecionados { get; set; }

    [Parametro]
    public string ParamListaTpoNota { get; set; }

    [Parametro]
    public string ParamListaTpoNotaSelecionados { get; set; }

    [Parametro]
    public string ParamListarApenasItensQuantidadeDisponivel { get; set; }

    [Parametro]
    public string ParamOrdenarCodigoOuDescricao { get; set; }

    [Parametro]
    public string ParamPaginarPorFornecedor { get; set; }

    /// <summary>
    /// Period shown as "dd/MM/yyyy até dd/MM/yyyy", with __/__/____ in place of any bound that was
    /// not given.
    /// </summary>
    [Parametro]
    public string ParamPeriodo { get; set; }

    [Parametro]
    public string ParamRemoverCasasDecimaisDoEstoqueFiliais { get; set; }

    [Parametro]
    public string ParamSomenteMovimentos { get; set; }

    [Parametro]
    public string ParamStatus { get; set; }

    [Parametro]
    public string ParamConsolidado { get; set; }

    /// <summary>
    /// Runs the validation pipeline over the raw filters. On failure it returns false and sets
    /// erroSistema to an E000A error whose message template has %mensagem replaced by the
    /// pipeline's message; on success erroSistema stays null.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        erroSistema = null;
        FiltrosRelatorioR0034 filtros = (FiltrosRelatorioR0034)Filtros;
        // The rules live in the pipeline for FiltrosRelatorioR0034; this method only turns its
        // result into the error contract.
        ResultadoValidacao<FiltrosRelatorioR0034> resultado = new PipelineValidacoes<FiltrosRelatorioR0034>(filtros).Executar();
        if (!resultado.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    ["%mensagem"] = resultado.Mensagem
                })
            };
        }

        return resultado.DadosValidos;
    }

    /// <summary>
    /// Wraps each raw value in the filter type that decides its SQL comparison: equality for flags,
    /// &gt;= for the start date, &lt;= for the end date, and IN for the lists.
    /// </summary>
    protected override void _InicializaFiltros()
    {
        FiltrosRelatorioR0034 filtros = (FiltrosRelatorioR0034)Filtros;

        ClasseProduto = new FiltroIgual<string>(filtros.ClasseProduto);
        CondicaoListarApenasItensQuantidadeDisponivel = filtros.CondicaoListarApenasItensQuantidadeDisponivel;
        DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
        DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
        DeduzirQuantidadeReservada = new FiltroIgual<string>(filtros.DeduzirQuantidadeReservada);
        EmitirCodFabricanteNoLugarDoCodReferencia = new FiltroIgual<string>(filtros.EmitirCodFabricanteNoLugarDoCodReferencia);
        ImprimirApenasProdutosMovimentadosPorSaida = new FiltroIgual<string>(filtros.ImprimirApenasProdutosMovimentadosPorSaida);
        ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        ImprimirTextoTecnicoOuDescricaoProduto = new FiltroIgual<string>(filtros.ImprimirTextoTecnicoOuDescricaoProduto);
        ImprimirQuantidadeEstoqueFiliais = new FiltroIgual<string>(filtros.ImprimirQuantidadeEstoqueFiliais);

        // A null or empty filial list is replaced by the filiais the user is authorized for, so
        // the stock and movement queries stay restricted to those filiais.
        if (filtros.ListaCodigoFiliais == null || !filtros.ListaCodigoFiliais.Any())
        {
            // Only the Codigo of each authorized filial is kept, because the filters compare
            // against the Filial code columns.
            string[] codigosFiliais = new ListarFiliaisAutorizadasPorUsuario()
                .Executar(ParametrosImutaveis.OidUsuario, dbContext)
                .Resultado
                .Filiais
                .Select(f => f.Codigo)
                .ToArray();
            ListaCodigoFiliais = new FiltroIn<string[]>(codigosFiliais, dbContext);
        }
        else
        {
            ListaCodigoFiliais = new FiltroIn<string[]>(filtros.ListaCodigoFiliais, dbContext);
        }
        ListaCodigoProduto = new FiltroIn<string[]>(filtros.ListaCodigoProduto, dbContext);
        ListaDisponibilidades = new FiltroIn<int[]>(filtros.ListaDisponibilidades, dbContext);
        ListaFornecedores = new FiltroIn<int[]>(filtros.ListaFornecedores, dbContext);
        ListaTpoNota = new FiltroIn<string[]>(filtros.ListaTpoNota, dbContext);
        // Receives the operator text and the threshold together; the header and MontarWhereEstoque
        // later read them back separately.
        ListarApenasItensQuantidadeDisponivel = new Filtro<decimal>(filtros.CondicaoListarApenasItensQuantidadeDisponivel, filtros.ListarApenasItensQuantidadeDisponivel);
        PaginarPorFornecedor = new FiltroIgual<string>(filtros.PaginarPorFornecedor);
        OrdenarCodigoOuDescricao = new FiltroIgual<string>(filtros.OrdenarCodigoOuDescricao);
        RemoverCasasDecimaisDoEstoqueFiliais = new FiltroIgual<string>(filtros.RemoverCasasDecimaisDoEstoqueFiliais);
        SomenteMovimentados = new FiltroIgual<string>(filtros.SomenteMovimentados);
        Status = new FiltroIgual<string>(filtros.Status);
        Consolidado = new FiltroIgual<string>(filtros.Consolidado);
    }

    /// <summary>
    /// Converts the filters into header strings. List filters report both a "Sim"/"Não" flag and,
    /// through MontarListaFiltro, the names behind the selected codes.
    /// </summary>
    protected override void _InicializaParametros()
    {
        // FiltroDefinido decides each branch, so a date filter with no value counts as missing and
        // its half of the period prints as __/__/____.
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParamPeriodo = "__/__/____ até __/__/____";
        }

        // "Sim" needs a filled filter and at least one element, so an empty array counts as no
        // selection.
        ParamListaCodigoProdutoSelecionados = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor.Any() ? "Sim" : "Não";
        ParamListaDisponibilidadesSelecionadas = ListaDisponibilidades.FiltroPreenchido() && ListaDisponibilidades.Valor.Any() ? "Sim" : "Não";
        ParamListaFiliaisSelecionadas = ListaCodigoFiliais.FiltroPreenchido() && ListaCodigoFiliais.Valor.Any() ? "Sim" : "Não";
        ParamListaFornecedoresSelecionados = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? "Sim" : "Não";
        ParamListaTpoNotaSelecionados = ListaTpoNota.FiltroPreenchido() && ListaTpoNota.Valor.Any() ? "Sim" : "Não";

        // The class shows its raw typed value rather than "Sim", because it is a text prefix and
        // not a flag.
        ParamClasseProduto = ClasseProduto.FiltroPreenchido() ? ClasseProduto.Valor : "Não";

        ParamDeduzirQuantidadeReserva = DeduzirQuantidadeReservada.FiltroPreenchido()
           && DeduzirQuantidadeReservada.Valor == "S" ? "Sim" : "Não";

        ParamEmitirCodFabricanteNoLugarDoCodReferencia = EmitirCodFabricanteNoLugarDoCodReferencia.FiltroPreenchido()
           && EmitirCodFabricanteNoLugarDoCodReferencia.Valor == "S" ? "Sim" : "Não";

        ParamPaginarPorFornecedor = PaginarPorFornecedor.FiltroPreenchido() && PaginarPorFornecedor.Valor == "S" ? "Sim" : "Não";
        ParamSomenteMovimentos = SomenteMovimentados.FiltroPreenchido() && SomenteMovimentados.Valor == "S" ? "Sim" : "Não";
        // The status code is looked up in StatusProdutos; a code with no match yields null here,
        // not "Não".
        ParamStatus = Status.FiltroPreenchido() ? ObterDescricaoStatus(dbContext, Status.Valor) : "Não";

        ParamImprimirApenasProdutosMovimentadosPorSaida = ImprimirApenasProdutosMovimentadosPorSaida.FiltroPreenchido()
            && ImprimirApenasProdutosMovimentadosPorSaida.Valor == "S" ? "Sim" : "Não";

        ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido()
            && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";

        ParamImprimirQuantidadeEstoqueFiliais = ImprimirQuantidadeEstoqueFiliais.FiltroPreenchido()
            && ImprimirQuantidadeEstoqueFiliais.Valor == "S" ? "Sim" : "Não";

        // Only "T" selects technical text. Any other value, or none, reads as product description,
        // matching the fallback in MontarQueryMediaTrimestral.
        ParamImprimirTextoTecnicoOuDescricaoProduto = ImprimirTextoTecnicoOuDescricaoProduto.FiltroPreenchido()
            && ImprimirTextoTecnicoOuDescricaoProduto.Valor == "T" ? "Texto Técnico" : "Descrição do Produto";

        ParamListaCodigoProduto = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor.Any()
            ? string.Join(" - ", ListaCodigoProduto.Valor) : "Não";

        ParamListaDisponibilidades = ListaDisponibilidades.FiltroPreenchido() && ListaDisponibilidades.Valor.Any()
            ? MontarListaFiltro.NomesDisponibilidadesProduto(dbContext, ListaDisponibilidades) : "Não";

        // There is no emptiness check here because _InicializaFiltros assigns ListaCodigoFiliais
        // in both of its branches.
        ParamListaFiliais = MontarListaFiltro.NomesFiliais(dbContext, ListaCodigoFiliais);

        ParamListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any()
           ? MontarListaFiltro.NomesFornecedores(dbContext, ListaFornecedores) : "Não";

        ParamListaTpoNota = ListaTpoNota.FiltroPreenchido() && ListaTpoNota.Valor.Any()
            ? MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpoNota) : "Não";

        ParamRemoverCasasDecimaisDoEstoqueFiliais = RemoverCasasDecimaisDoEstoqueFiliais.FiltroPreenchido()
            && RemoverCasasDecimaisDoEstoqueFiliais.Valor == "S" ? "Sim" : "Não";

        // Mirrors MontarWhereEstoque: the available-quantity condition is shown only when reserved
        // quantity is deducted. For example, operator "<" with threshold 5 prints "< 5"; otherwise
        // the header reads "Não" even if a threshold was given.
        ParamListarApenasItensQuantidadeDisponivel = DeduzirQuantidadeReservada.FiltroPreenchido()
            && DeduzirQuantidadeReservada.Valor == "S"
            ? ListarApenasItensQuantidadeDisponivel.FiltroPreenchido()
                ? $"{CondicaoListarApenasItensQuantidadeDisponivel} {ListarApenasItensQuantidadeDisponivel.Valor}" : "Não"
                : "Não";

        // "D" means description order; anything else, including no value, means code order, as in
        // MontarOrdenacaoProdutoConsolidado.
        ParamOrdenarCodigoOuDescricao = OrdenarCodigoOuDescricao.FiltroPreenchido()
            && OrdenarCodigoOuDescricao.Valor == "D" ? "Descrição" : "Código";

        ParamConsolidado = Consolidado.FiltroPreenchido() && Consolidado.Valor == "S" ? "Sim" : "Não";
    }

    /// <summary>
    /// Runs the assembled SQL once and maps each result dictionary to ObjetoRetorno by column key.
    /// The Get helpers turn a missing or null column into "", 0 or null instead of failing. For
    /// PRECOVEN 100 and ALIQIPI 10, ValorUnitario is 100 + 100 × 0.10 = 110. The list is then
    /// stored in Dados and success is reported.
    /// </summary>
    public override ResultadoOperacao<EspecialDeComprasMediaTrimestralDataSet> _Carregar()
    {
        string sql = MontarQueryMediaTrimestral();

        var lista = ExecutarSQL
            .DictAsObject(sql, dbContext)
            .Select(row => new ObjetoRetorno
            {
                CodigoFilial = GetStringValue(row, "FILIAL"),
                NomeFilial = GetStringValue(row, "NOMEFILIAL"),
                CodigoProduto = GetStringValue(row, "CODPRO"),
                Descricao = GetStringValue(row, "DESCR"),
                NomeFornecedor = GetStringValue(row, "NOMEFORNECEDOR"),
                Referencia = GetStringValue(row, "CODINTERNO"),
                Unidade = GetStringValue(row, "UNID1"),
                QuantidadeMinimaCompra = GetDecimalValue(row, "QTMINCOMPR"),
                VendasPeriodo = GetDecimalValue(row, "VENDASPERIODO"),
                MediaTrimestre = GetDecimalValue(row, "MEDIATRIMESTRE"),
                DataUltimaCompra = GetDateTimeValue(row, "DTULTCOMP"),
                EstoqueAtual = GetDecimalValue(row, "QUANT"),
                Custo = GetDecimalValue(row, "PRECOCOMP"),
                // Valor unitário: preço de venda + IPI
                ValorUnitario = GetDecimalValue(row, "PRECOVEN") +
                    GetDecimalValue(row, "PRECOVEN") * (GetDecimalValue(row, "ALIQIPI") / 100m),
                QuantidadeEmAberto = GetDecimalValue(row, "QTDABERTOPEDFOR"),
                QuantidadeCentroDeDistribuicoes = GetDecimalValue(row, "ESTOQUECD"),
                Disponibilidade = GetStringValue(row, "DISPONIBILIDADE"),
                CodigoFornecedor = GetStringValue(row, "CODFOR")
            })
            .ToList();

        // Preencher dados de estoque por filial se o parâmetro estiver habilitado
        if (ImprimirQuantidadeEstoqueFiliais?.Valor == "S" && lista.Any())
        {
            // Coletar todos os códigos de produtos da lista
            Dictionary<string, string> dicionarioEstoquesFiliais = CriarDicionarioEstoquesPorFilial(lista);

            // Preencher EstoquesFiliais para cada item
            foreach (ObjetoRetorno item in lista)
            {
                // Products with no ITEMFILEST row are absent from the dictionary and keep
                // EstoquesFiliais null. The key is CodigoProduto, which holds the manufacturer
                // code when that option is on, matching the code column
                // CriarDicionarioEstoquesPorFilial selects.
                if (dicionarioEstoquesFiliais.ContainsKey(item.CodigoProduto))
                {
                    item.EstoquesFiliais = dicionarioEstoquesFiliais[item.CodigoProduto];
                }
            }
        }

        // Dados is what the report reads: one entry per product, or per product and filial when
        // rows are split by filial.
        Dados = lista;
        return ResultadoOperacao<EspecialDeComprasMediaTrimestralDataSet>.Sucesso(this);
    }

    #region Métodos de Montagem de Query

    /// <summary>
    /// Monta a query principal do relatório de média trimestral
    /// </summary>
    private string MontarQueryMediaTrimestral()
    {
        // True when Consolidado is anything but "S", including a null filter. True splits rows per
        // filial with the filial code and name; "S" sums stock across filiais into one row per
        // product with blank filial columns.
        bool consolidado = Consolidado?.Valor != "S";

        // Appended directly after Estoque.Quant in the SELECT, so with "S" the selected Quant
        // becomes available stock: 50 on hand minus 8 reserved gives 42.
        string deduzirQuantidadeReservada = DeduzirQuantidadeReservada?.Valor == "S"
            ? " - Estoque.QuantReserv " : "";

        // With supplier paging, the supplier Oid is selected and also grouped; otherwise every row
        // carries the same blank CodFor, which GetStringValue trims to "".
        string paginarPorFornecedor = PaginarPorFornecedor?.Valor == "S"
           ? "ForneceCad.Oid AS CodFor," : "' ' AS CodFor,";

        // Aliasing the manufacturer code as CodPro makes it the report's CodigoProduto; ordering
        // and the per-filial stock lookup switch to the same column.
        string emitirCodFabricanteNoLugarDoCodReferencia = EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S"
            ? "ComplementoProduto.CodProFabricante AS CodPro," : "ProdutoCad.CodPro,";

        string filialInclusoNoSelect = consolidado ? "FilialCad.Filial, FilialCad.Nome AS NomeFilial,"
            : "'' AS Filial, '' AS NomeFilial,";

        // The FilialCad join exists only in split mode, to supply the filial name; in summed mode
        // the stock subquery has no Filial column to join on.
        string joinParaFilial = consolidado
            ? "LEFT OUTER JOIN FilialCad ON FilialCad.Filial = Estoque.Filial" : "";

        string agruparPorFilial = consolidado ? "Estoque.Filial, FilialCad.Filial, FilialCad.Nome," : "";

        // Filial goes first in ORDER BY only in split mode, so each filial's products stay
        // together.
        string ordenarPorFilial = consolidado ? "Estoque.Filial, " : "";

        // Montar campo de descrição considerando ImprimirTextoTecnico/ImprimirDescricaoLonga
        // Prioridade: 1º Texto Técnico (ProdGesCad) > 2º Descrição Longa (ComplementoProduto) > 3º Descrição normal
        string descrCampo;
        // Every column the description CASE reads must also be grouped, so descrCampo and
        // descrGroupBy are chosen together in each branch.
        string descrGroupBy;

        // Each CASE falls through on text that is blank after trimming. Texto técnico is Texto01
        // followed by Texto02, with nulls read as empty. When it is blank, the long description is
        // tried, and then ProdutoCad.Descr.
        if (ImprimirTextoTecnicoOuDescricaoProduto?.Valor == "T" || ImprimirDescricaoLonga?.Valor == "S")
        {
            bool usarTextoTecnico = ImprimirTextoTecnicoOuDescricaoProduto?.Valor == "T";
            bool usarDescricaoLonga = ImprimirDescricaoLonga?.Valor == "S";

            if (usarTextoTecnico && usarDescricaoLonga)
            {
                descrCampo = @"CASE 
                    WHEN LTRIM(RTRIM(COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, ''))) <> ''
                    THEN COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, '')
                    WHEN LTRIM(RTRIM(COALESCE(ComplementoProduto.DescricaoLonga, ''))) <> ''
                    THEN ComplementoProduto.DescricaoLonga
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                descrGroupBy = @"ProdutoCad.Descr,
                    ProdGesCad.Texto01,
                    ProdGesCad.Texto02,
                    ComplementoProduto.DescricaoLonga,";
            }
            else if (usarTextoTecnico)
            {
                descrCampo = @"CASE 
                    WHEN LTRIM(RTRIM(COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, ''))) <> ''
                    THEN COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, '')
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                descrGroupBy = @"ProdutoCad.Descr,
                    ProdGesCad.Texto01,
                    ProdGesCad.Texto02,";
            }
            else // usarDescricaoLonga
            {
                descrCampo = @"CASE
                    WHEN LTRIM(RTRIM(COALESCE(ComplementoProduto.DescricaoLonga, ''))) <> ''
                    THEN ComplementoProduto.DescricaoLonga
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                descrGroupBy = @"ProdutoCad.Descr,
                    ComplementoProduto.DescricaoLonga,";
            }
        }
        else
        {
            // Without either option, the plain description is both selected and grouped.
            descrCampo = "ProdutoCad.Descr,";
            descrGroupBy = "ProdutoCad.Descr,";
        }

        // The filial restriction goes into the stock subquery, so stock quantities count only the
        // selected or authorized filiais.
        string codigoFiliaisWhere = FiltroDefinido(ListaCodigoFiliais)
            ? ListaCodigoFiliais.ToSqlWhere("WHERE Filial") : "";

        // Matches the split mode: grouping by Filial as well yields one stock row per product and
        // filial.
        string queryGroupBy = consolidado ? "GROUP BY CodPro, Filial" : "GROUP BY CodPro";

        // Joins ProdutoCad to the movement rows (Dados) and the grouped stock (Estoque) with inner
        // joins, so a product missing from either is left out. VendasPeriodo adds period orders
        // and invoices and subtracts period returns. MediaTrimestre does the same over the
        // trimester columns and divides by 3: 90 + 60 − 30 = 120 gives 40. Open supplier quantity
        // and EstoqueCD come from correlated subqueries on the product code that do not use
        // ListaCodigoFiliais.
        string sql = $@"
            SELECT 
                {filialInclusoNoSelect}
                ForneceCad.Nome AS NomeFornecedor, 
                {paginarPorFornecedor}
                {emitirCodFabricanteNoLugarDoCodReferencia}
                ProdutoCad.CodInterno, 
                MAX(Estoque.QtMinCompr) AS QtMinCompr, 
                {descrCampo}
                ProdutoCad.Unid1,
                SUM(Dados.PedidoMes) + SUM(Dados.NotaMes) - SUM(Dados.DevolvidaMes) AS VendasPeriodo,
                ((SUM(Dados.PedidoTrimestre) + SUM(Dados.NotaTrimestre) - SUM(Dados.DevolvidaTrimestre)) / 3) AS MediaTrimestre,
                ProdutoCad.DtUltComp, 
                ProdutoCad.PrecoComp, 
                ProdutoCad.PrecoVen, 
                Estoque.Quant{deduzirQuantidadeReservada} AS Quant,
                (SELECT SUM(ITFC.QUANT - ITFC.QUANTREC) 
                FROM ITEMFORCAD ITFC 
                WHERE ITFC.CODPRO = ProdutoCad.CodPro) AS QtdAberToPedFor,
                (SELECT SUM(I.QUANT - I.QTDERESERV) 
                FROM ITEMFILEST I 
                WHERE I.FILIAL IN (
                    SELECT F.FILIAL 
                    FROM ADITIVO_R ADT 
                    INNER JOIN FILIALCAD F ON ADT.RITEM = F.OID	
                    WHERE ADT.RDEFINICAO = '26804'
                ) AND I.CODPRO = PRODUTOCAD.CODPRO) AS EstoqueCD,
                C.PercIpi AS AliqIpi,
                REPLACE(item.Nome, 'Não disponível para venda', 'Não Disp.') AS Disponibilidade
            FROM ProdutoCad
                LEFT JOIN item ON item.oid = ProdutoCad.Disponibilidade
                INNER JOIN ({MontarSubQueryMovimentacao()}) Dados ON Dados.CodPro = ProdutoCad.CodPro
                INNER JOIN (
                    SELECT CodPro, 
                        {(consolidado ? "Filial," : "")}
                        SUM(Quant) AS Quant, 
                        SUM(QtdeReserv) AS QuantReserv,
                        MAX(QtMinCompr) AS QtMinCompr
                    FROM ItemFilEst
                    {codigoFiliaisWhere}
                    {queryGroupBy}
                ) Estoque ON Estoque.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ClaFiscCad C ON C.CF = ProdutoCad.CF
                LEFT OUTER JOIN ComplementoProduto ON ComplementoProduto.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ProdGesCad ON ProdGesCad.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ForneceCad ON ForneceCad.Oid = ProdutoCad.CodFor
                {joinParaFilial}
            {MontarWhereEstoque()}
            GROUP BY 
                {agruparPorFilial}
                ProdutoCad.CodPro, 
                ComplementoProduto.CodProFabricante,
                {descrGroupBy}
                ProdutoCad.Unid1, 
                ForneceCad.Nome, 
                ProdutoCad.DtUltComp, 
                ProdutoCad.PrecoComp, 
                ProdutoCad.PrecoVen, 
                Estoque.QuantReserv, 
                Estoque.Quant,
                ProdutoCad.CodInterno,
                {(PaginarPorFornecedor?.Valor == "S" ? "ForneceCad.Oid," : "")}
                C.PercIpi, 
                item.Nome
            ORDER BY 
                {ordenarPorFilial}
                NomeFornecedor,
                {MontarOrdenacaoProdutoConsolidado()}";

        return sql;
    }

    /// <summary>
    /// Monta a subquery de movimentação combinando pedidos, notas de saída e devoluções
    /// </summary>
    private string MontarSubQueryMovimentacao()
    {
        // Condições de filtro para PediCliCad (pedidos de venda)
        string codigoFiliaisPedidoWhere = FiltroDefinido(ListaCodigoFiliais)
            ? ListaCodigoFiliais.ToSqlWhere("AND PediCliCad.Filial") : "";

        // Each filter is built once per table because ToSqlWhere takes the prefixed column. The
        // filial and TPO lists restrict pedidos, notas de saída and entradas the same way.
        string codigoTpoPedidoWhere = FiltroDefinido(ListaTpoNota)
            ? ListaTpoNota.ToSqlWhere("AND PediCliCad.TPO") : "";

        // Condições de filtro para NfSaidaCad (notas de saída)
        string codigoFiliaisSaidaWhere = FiltroDefinido(ListaCodigoFiliais)
            ? ListaCodigoFiliais.ToSqlWhere("AND NfSaidaCad.Filial") : "";

        string codigoTpoSaidaWhere = FiltroDefinido(ListaTpoNota)
            ? ListaTpoNota.ToSqlWhere("AND NfSaidaCad.TPO") : "";

        // Condições de filtro para NfEntraCad (notas de entrada - devoluções)
        string codigoFiliaisEntradaWhere = FiltroDefinido(ListaCodigoFiliais)
            ? ListaCodigoFiliais.ToSqlWhere("AND NfEntraCad.Filial") : "";

        string codigoTpoEntradaWhere = FiltroDefinido(ListaTpoNota)
            ? ListaTpoNota.ToSqlWhere("AND NfEntraCad.TPO") : "";

        // Filtro para excluir TPO Varejo
        string tpoVarejoParam = ObterParametroTpoVarejo(dbContext, ParametrosImutaveis.OidFilial);
        // Stays empty when the parameter is unset or cannot be resolved, and then no TPO is
        // excluded.
        string tpoVarejoWhere = "";
        if (!string.IsNullOrEmpty(tpoVarejoParam))
        {
            // Only the notas de saída branches exclude this TPO; pedidos and entradas do not.
            // Quotes are doubled so the value stays inside the SQL literal.
            tpoVarejoWhere = $"AND NfSaidaCad.Tpo <> '{tpoVarejoParam.Replace("'", "''")}'";
        }

        // Filtro para SomenteMovimentados
        string havingMovimentados = "";
        // Either option adds the same condition to all three outer branches. A product with no
        // matching movement in a branch has NULL Dados columns there, which fail "<> 0", so it
        // drops out of that branch.
        if (SomenteMovimentados.Valor == "S" || ImprimirApenasProdutosMovimentadosPorSaida.Valor == "S")
        {
            havingMovimentados = "AND (Dados.Quant <> 0 OR Dados.QuantTrimestre <> 0)";
        }

        // Filtro para ClasseProduto que usa LIKE
        string filtroClasseProduto = !string.IsNullOrEmpty(ClasseProduto?.Valor)
            ? $"AND ProdutoCad.ClasProd LIKE '{ClasseProduto.Valor.Trim().Replace("'", "''")}%'" : "";

        // Outros filtros para produtos
        string statusWhere = FiltroDefinido(Status) ? Status.ToSqlWhere("AND ProdutoCad.Status") : "";
        // These product filters, like the ClasseProduto prefix match above (class "12" also
        // matches "123"), are repeated in all three branches so each one restricts products the
        // same way.
        string fornecedorWhere = FiltroDefinido(ListaFornecedores) ? ListaFornecedores.ToSqlWhere("AND ProdutoCad.CodFor") : "";
        string produtoWhere = FiltroDefinido(ListaCodigoProduto) ? ListaCodigoProduto.ToSqlWhere("AND ProdutoCad.CodPro") : "";
        string disponibilidadeWhere = FiltroDefinido(ListaDisponibilidades) ? ListaDisponibilidades.ToSqlWhere("AND ProdutoCad.Disponibilidade") : "";

        // Three outer SELECTs, for pedidos, notas de saída and entradas, each LEFT JOIN ProdutoCad
        // to an inner UNION of a period sum and a trimester sum. Each branch fills only its own
        // two columns and writes a literal 0 in the other four, so the caller's SUMs add the
        // branches column by column and still reach a number when a source has no rows. The
        // trimester half covers the three months before DataInicial, excluding that date. Without
        // DataInicial it has no date limit, and DataFinal is not applied to it.
        string sql = $@"
            SELECT ProdutoCad.CodPro, 
                Dados.Quant AS PedidoMes, 
                Dados.QuantTrimestre AS PedidoTrimestre, 
                0 AS NotaMes, 0 AS NotaTrimestre, 0 AS DevolvidaMes, 0 AS DevolvidaTrimestre
            FROM ProdutoCad
            LEFT OUTER JOIN (
                SELECT ItemCliCad.CodPro, SUM(ItemCliCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItemCliCad 
                INNER JOIN PediCliCad ON ItemCliCad.NumPed = PediCliCad.NumPed
                WHERE ItemCliCad.SitFat = '0'
                AND PediCliCad.SitVen = '2'
                AND LEFT(PediCliCad.Tpo, 1) = '2'
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND PediCliCad.DtPedido") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND PediCliCad.DtPedido") : "")}
                {codigoFiliaisPedidoWhere}
                {codigoTpoPedidoWhere}
                GROUP BY ItemCliCad.CodPro
                UNION
                SELECT ItemCliCad.CodPro, 0 AS Quant, SUM(ItemCliCad.Quant) AS QuantTrimestre
                FROM ItemCliCad 
                INNER JOIN PediCliCad ON ItemCliCad.NumPed = PediCliCad.NumPed
                WHERE ItemCliCad.SitFat = '0'
                AND PediCliCad.SitVen = '2'
                AND LEFT(PediCliCad.Tpo, 1) = '2'
                {(FiltroDefinido(DataInicial) ? @"AND PediCliCad.DtPedido >= " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3)) + " " : "")}
                {(FiltroDefinido(DataInicial) ? @"AND PediCliCad.DtPedido < " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value) + " " : "")}
                {codigoFiliaisPedidoWhere}
                {codigoTpoPedidoWhere}
                GROUP BY ItemCliCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {havingMovimentados}
                {filtroClasseProduto}
                {statusWhere}
                {fornecedorWhere}
                {produtoWhere}
                {disponibilidadeWhere}
            
            UNION
            
            SELECT ProdutoCad.CodPro, 
                0 AS PedidoMes, 0 AS PedidoTrimestre, 
                Dados.Quant AS NotaMes, Dados.QuantTrimestre AS NotaTrimestre, 0 AS DevolvidaMes, 0 AS DevolvidaTrimestre
            FROM ProdutoCad 
            LEFT OUTER JOIN (
                SELECT ItNfSaiCad.CodPro, SUM(ItNfSaiCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItNfSaiCad 
                INNER JOIN NfSaidaCad ON ItNfSaiCad.NumOrd = NfSaidaCad.NumOrd
                WHERE LEFT(NfSaidaCad.Tpo,1) = '2'
                {tpoVarejoWhere}
                AND NfSaidaCad.Atualiz = 1
                AND NfSaidaCad.FlagEmit = 1
                AND NfSaidaCad.DtCancel IS NULL
                AND NfSaidaCad.est > 0
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND NfSaidaCad.DtEmis") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND NfSaidaCad.DtEmis") : "")}
                {codigoFiliaisSaidaWhere}
                {codigoTpoSaidaWhere}
                GROUP BY ItNfSaiCad.CodPro
                UNION
                SELECT ItNfSaiCad.CodPro, 0 AS Quant, SUM(ItNfSaiCad.Quant) AS QuantTrimestre
                FROM ItNfSaiCad 
                INNER JOIN NfSaidaCad ON ItNfSaiCad.NumOrd = NfSaidaCad.NumOrd
                WHERE LEFT(NfSaidaCad.Tpo,1) = '2'
                {tpoVarejoWhere}
                AND NfSaidaCad.Atualiz = 1
                AND NfSaidaCad.FlagEmit = 1
                AND NfSaidaCad.DtCancel IS NULL
                AND NfSaidaCad.est > 0
                {(FiltroDefinido(DataInicial) ? @"AND NfSaidaCad.DtEmis >= " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3)) + " " : "")}
                {(FiltroDefinido(DataInicial) ? @"AND NfSaidaCad.DtEmis < " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value) + " " : "")}
                {codigoFiliaisSaidaWhere}
                {codigoTpoSaidaWhere}
                GROUP BY ItNfSaiCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {havingMovimentados}
                {filtroClasseProduto}
                {statusWhere}
                {fornecedorWhere}
                {produtoWhere}
                {disponibilidadeWhere}
            UNION
            SELECT ProdutoCad.CodPro, 
                0 AS PedidoMes, 0 AS PedidoTrimestre, 
                0 AS NotaMes, 0 AS NotaTrimestre, Dados.Quant AS DevolvidaMes, Dados.QuantTrimestre AS DevolvidaTrimestre
            FROM ProdutoCad 
            LEFT OUTER JOIN (
                SELECT ItNfEntCad.CodPro, SUM(ItNfEntCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItNfEntCad 
                INNER JOIN NfEntraCad ON ItNfEntCad.NumOrd = NfEntraCad.NumOrd
                WHERE LEFT(NfEntraCad.Tpo,1) = '6'
                AND NfEntraCad.Atualiz = 1
                AND NfEntraCad.DtCancel IS NULL
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND NfEntraCad.DtEmis") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND NfEntraCad.DtEmis") : "")}                
                {codigoFiliaisEntradaWhere}
                {codigoTpoEntradaWhere}
                GROUP BY ItNfEntCad.CodPro
                UNION
                SELECT ItNfEntCad.CodPro, 0 AS Quant, SUM(ItNfEntCad.Quant) AS QuantTrimestre
                FROM ItNfEntCad 
                INNER JOIN NfEntraCad ON ItNfEntCad.NumOrd = NfEntraCad.NumOrd
                WHERE LEFT(NfEntraCad.Tpo,1) = '6'
                AND NfEntraCad.Atualiz = 1
                AND NfEntraCad.DtCancel IS NULL
                {(FiltroDefinido(DataInicial) ? @"AND NfEntraCad.DtEmis >= " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3)) + " " : "")}
                {(FiltroDefinido(DataInicial) ? @"AND NfEntraCad.DtEmis < " + SqlHelper.FormatarValorSql(DataInicial.Valor.Value) + " " : "")}                
                {codigoFiliaisEntradaWhere}
                {codigoTpoEntradaWhere}
                GROUP BY ItNfEntCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {havingMovimentados}
                {filtroClasseProduto}
                {statusWhere}
                {fornecedorWhere}
                {produtoWhere}
                {disponibilidadeWhere}";

        return sql;
    }

    /// <summary>
    /// Monta a cláusula WHERE para filtros de estoque
    /// </summary>
    private string MontarWhereEstoque()
    {
        // Adiciona filtro de quantidade disponível se necessário
        if (DeduzirQuantidadeReservada?.Valor == "S" && FiltroDefinido(ListarApenasItensQuantidadeDisponivel))
        {
            // A null operator defaults to ">=".
            string operador = CondicaoListarApenasItensQuantidadeDisponivel ?? ">=";
            // Compared after trimming, so " < " is accepted, but the untrimmed text is what goes
            // into the SQL.
            if (!OperadoresPermitidos.Contains(operador.Trim()))
            {
                operador = ">=";
            }
            // The threshold is formatted with the invariant culture, so 5.5 is written with a dot
            // whatever the server culture, e.g. "WHERE Estoque.Quant - Estoque.QuantReserv < 5.5".
            return $"WHERE Estoque.Quant - Estoque.QuantReserv {operador} {Convert.ToString(ListarApenasItensQuantidadeDisponivel.Valor, CultureInfo.InvariantCulture)}";
        }

        // An empty string leaves the main query without a WHERE clause.
        return "";
    }

    /// <summary>
    /// Monta a ordenação de produtos do relatório
    /// </summary>
    private string MontarOrdenacaoProdutoConsolidado()
    {
        // Supplies the last ORDER BY key, after the filial (in split mode) and NomeFornecedor.
        if (FiltroDefinido(OrdenarCodigoOuDescricao))
        {
            if (OrdenarCodigoOuDescricao.Valor == "D")
            {
                // Description order uses the raw DescricaoLonga column when long descriptions are
                // on, not the Descr alias, so texto técnico never changes the order.
                return ImprimirDescricaoLonga?.Valor == "S" ? "ComplementoProduto.DescricaoLonga" : "ProdutoCad.Descr";
            }
            else
            {
                return EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S" ? "ComplementoProduto.CodProFabricante" : "ProdutoCad.CodPro";
            }
        }
        else
        {
            // Code order follows whichever code is emitted as CodPro.
            return EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S" ? "ComplementoProduto.CodProFabricante" : "ProdutoCad.CodPro";
        }
    }

    #endregion

    #region Métodos de Suporte

    /// <summary>
    /// Cria dicionário com a string de estoques por filial para cada produto
    /// Obtém as quantidades de todos os produtos do relatório em uma única query
    /// </summary>
    /// <param name="dados">Lista de dados do relatório</param>
    /// <returns>Dicionário onde Key = Código do Produto e Value = String formatada com estoques</returns>
    private Dictionary<string, string> CriarDicionarioEstoquesPorFilial(List<ObjetoRetorno> dados)
    {
        // Repeats the caller's check, so the method returns an empty dictionary by itself when the
        // option is off.
        if (ImprimirQuantidadeEstoqueFiliais?.Valor != "S")
        {
            return new Dictionary<string, string>();
        }

        // Null or empty input also returns an empty dictionary and skips the query.
        if (dados == null || !dados.Any())
        {
            return new Dictionary<string, string>();
        }

        var dicionario = new Dictionary<string, string>();

        // Determinar campo de quantidade baseado em DeduzirQuantidadeReservada
        string campoQuantidade = DeduzirQuantidadeReservada?.Valor == "S"
            ? "ITEMFILEST.Quant - ITEMFILEST.QtdeReserv AS Quant"
            : "ITEMFILEST.Quant";

        // Campo de código do produto conforme o código emitido no relatório
        string campoCodigo = EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S"
            ? "ComplementoProduto.CodProFabricante"
            : "ITEMFILEST.CodPro";

        // Query única que obtém TODOS os estoques por filial dos produtos do relatório
        string codigosProdutosString = string.Join("','", dados.Select(d => d.CodigoProduto.Replace("'", "''")));

        // The IN list joins the codes with ',' after doubling quotes, so A1 and B'2 give
        // ('A1','B''2'). Only the code is filtered, so every filial with an ITEMFILEST row is
        // listed, not only the selected ones. With the manufacturer option, the compared column is
        // CodProFabricante.
        string sqlEstoquesPorFilial = $@"
            SELECT ITEMFILEST.Filial, {campoCodigo} AS CodPro, {campoQuantidade}
            FROM ITEMFILEST
            LEFT OUTER JOIN ComplementoProduto ON ComplementoProduto.CodPro = ITEMFILEST.CodPro
            WHERE {campoCodigo} IN ('{codigosProdutosString}')
            ORDER BY {campoCodigo}, ITEMFILEST.Filial";

        // Executar a query e carregar resultados em memória
        var resultadosEstoques = ExecutarSQL
            .DictAsObject(sqlEstoquesPorFilial, dbContext)
            .Select(row => new EstoqueTemp
            {
                Filial = GetStringValue(row, "FILIAL"),
                CodPro = GetStringValue(row, "CODPRO"),
                Quant = GetDecimalValue(row, "QUANT")
            })
            .ToList();

        // Agrupar estoques por código de produto e montar a string
        var estoquesPorProduto = resultadosEstoques
            .GroupBy(e => e.CodPro)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Processar cada item da lista e montar a string de estoques
        foreach (ObjetoRetorno item in dados)
        {
            // In split mode the same product appears once per filial; each occurrence writes the
            // same string under the same key.
            if (estoquesPorProduto.ContainsKey(item.CodigoProduto))
            {
                var estoquesFiliais = estoquesPorProduto[item.CodigoProduto];
                string stringEstoques = MontarStringQuantidadesPorFilial(estoquesFiliais);
                dicionario[item.CodigoProduto] = stringEstoques;
            }
        }

        return dicionario;
    }

    /// <summary>
    /// Monta string com quantidades por filial
    /// Utiliza dados já carregados em memória (sem queries adicionais)
    /// </summary>
    /// <param name="estoquesFiliais">Lista de estoques já carregados</param>
    /// <returns>String formatada com estoques por filial (ex: "Filiais: 01: 100,00 | 02: 50,00")</returns>
    private string MontarStringQuantidadesPorFilial(List<EstoqueTemp> estoquesFiliais)
    {
        if (estoquesFiliais == null || !estoquesFiliais.Any())
        {
            return "";
        }

        // N0 and N2 use the current culture because no culture is passed. With N2, 1234.5 becomes
        // "1,234.50" under en-US or "1.234,50" under pt-BR; with N0 it becomes 1,235 or 1.235.
        string formato = RemoverCasasDecimaisDoEstoqueFiliais?.Valor == "S" ? "N0" : "N2";
        // Rows with a blank filial are skipped.
        var estoquesFormatados = estoquesFiliais
            .Where(e => !string.IsNullOrWhiteSpace(e.Filial))
            .Select(e => $"{e.Filial}: {e.Quant.ToString(formato)}");

        // If every filial was blank, the result is just "Filiais: " with nothing after it.
        return "Filiais: " + string.Join(" | ", estoquesFormatados);
    }

    /// <summary>
    /// Obtém o parâmetro TpOVarejo da empresa para exclusão de TpOs
    /// </summary>
    /// <param name="dbContext">Contexto do banco de dados</param>
    /// <param name="oidEmpresa">OID da empresa/filial</param>
    /// <returns>HIERARQUIANUMERO do TpO de varejo ou string vazia se não encontrado</returns>
    private string ObterParametroTpoVarejo(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        // 1. Obter o parâmetro TpOVarejo (que contém o OID do TpO, ex: "99")
        var input = new Enterprise.UseCases.Parametro.ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.TPOVAREJO,
            OidItem = oidEmpresa
        };

        // Reads the TPOVAREJO system parameter for the given OID, which MontarSubQueryMovimentacao
        // passes as ParametrosImutaveis.OidFilial.
        var resultado = new Enterprise.UseCases.Parametro.ObterParametros().Executar(input, dbContext);
        var parametro = resultado.Resultado;

        // A missing parameter means no TPO is excluded.
        if (parametro == null)
        {
            return string.Empty;
        }

        // 2. Converter OID para HIERARQUIANUMERO (que é o que está gravado na NF)
        // O parâmetro retorna o OID (ex: "99"), mas a NF grava HIERARQUIANUMERO (ex: "2.1.1.5")
        if (!int.TryParse(parametro.Valor, out int oidTpo))
        {
            // A non-numeric value also means no TPO is excluded.
            return string.Empty;
        }

        // The value was parsed to int, so concatenating it adds only digits and an optional sign
        // to the SQL.
        string sqlTpo = "SELECT HIERARQUIANUMERO FROM TPO WHERE OID = " + oidTpo;
        
        // FirstOrDefault returns null when no TPO row matches; the caller's IsNullOrEmpty treats
        // null and "" the same.
        var resultadoTpo = ExecutarSQL.DictAsObject(sqlTpo, dbContext)
            .Select(row => GetStringValue(row, "HIERARQUIANUMERO"))
            .FirstOrDefault();

        return resultadoTpo;
    }

    /// <summary>
    /// Trims the text, so fixed-width padding does not reach the codes used as dictionary keys.
    /// </summary>
    private static string GetStringValue(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null ? row[key].ToString().Trim() : "";
    }

    /// <summary>
    /// A missing or null column gives 0, so an absent amount counts as zero in sums such as
    /// ValorUnitario.
    /// </summary>
    private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null ? Convert.ToDecimal(row[key]) : 0;
    }

    /// <summary>
    /// Same contract for integers: 0 when the column is missing or null.
    /// </summary>
    private static int GetIntValue(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null ? Convert.ToInt32(row[key]) : 0;
    }

    /// <summary>
    /// Returns null rather than DateTime.MinValue when there is no value.
    /// </summary>
    private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null ? Convert.ToDateTime(row[key]) : null;
    }

    /// <summary>
    /// Returns null when no status has that code.
    /// </summary>
    private static string ObterDescricaoStatus(EnterpriseDBContext dbContext, string codigoStatus)
    {
        StatusProduto status = dbContext.StatusProdutos.Where(d => d.CodigoStatus == codigoStatus).FirstOrDefault();
        return status?.Descricao;
    }

    #endregion

    /// <summary>
    /// Public row type exposed through Dados; EstoquesFiliais stays null unless the per-filial
    /// option filled it.
    /// </summary>
    public class ObjetoRetorno
    {
        public string NomeFilial { get; set; }

        public string CodigoFilial { get; set; }
        public string CodigoFornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string CodigoProduto { get; set; }
        public string Referencia { get; set; }
        public decimal QuantidadeMinimaCompra { get; set; }
        public string Descricao { get; set; }
        public string Unidade { get; set; }
        public decimal VendasPeriodo { get; set; }
        public decimal MediaTrimestre { get; set; }
        public DateTime? DataUltimaCompra { get; set; }
        public decimal Custo { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal EstoqueAtual { get; set; }
        public decimal QuantidadeEmAberto { get; set; }
        public decimal QuantidadeCentroDeDistribuicoes { get; set; }
        public string Disponibilidade { get; set; }
        public string EstoquesFiliais { get; set; }
    }

    /// <summary>
    /// In-memory row of the per-filial stock query, grouped by CodPro in
    /// CriarDicionarioEstoquesPorFilial.
    /// </summary>
    private class EstoqueTemp
    {
        public string Filial { get; set; }
        public string CodPro { get; set; }
        public decimal Quant { get; set; }
    }
}
