/*
 * Builds a physical stock position report for one or all branches. The report lists each product's
 * stock per branch, optionally broken down by lot. Its run has four steps. _ExecutarValidacoes
 * checks the incoming filter record. _InicializaFiltros turns that record into typed filter
 * objects. _InicializaParametros turns those filters into display text for the report header.
 * _Carregar assembles one SQL statement from ConsultaBase, ClausulaWhere and ClausulaOrdenacao,
 * maps each row, derives availability and volume in memory, and optionally merges rows per
 * product. Company and branch parameters are read through ObterParametros, and only the
 * product-class structure is cached for the instance.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;
using GalraRo.Core;
using static Enterprise.Datasets.Estoque.PosicaoFisicaEstoque.PosicaoFisicaEstoqueDataSet;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

/// <summary>
/// Dataset for report R0014. The typed filter properties are filled from
/// FiltrosPosicaoFisicaDeEstoqueModeloSete and then read by both the SQL builders and the
/// header-text builder, so they must be initialized before either runs.
/// </summary>
[Relatorio("R0014")]
public class PosicaoFisicaEstoqueAtualModeloSeteDataSet : Dataset<PosicaoFisicaEstoqueAtualModeloSeteDataSet>
{
    /// <summary>
    /// An empty value means no branch was chosen; ClausulaWhere then restricts the query to the
    /// branches the user is authorized for instead.
    /// </summary>
    public FiltroIgual<string> Filial { get; set; }

    /// <summary>
    /// Always applied to E.QUANT in the outer WHERE. A value above zero also adds a HAVING on the
    /// lot subquery in ConsultaBase.
    /// </summary>
    public Filtro<decimal> QuantidadeEmEstoque { get; set; }

    public Filtro<string> Classe { get; set; }

    /// <summary>
    /// Supplier OIDs. They filter P.CODFOR in the outer query and PDT.CODFOR in the lot subquery.
    /// </summary>
    public FiltroIn<int[]> Fornecedores { get; set; }

    public FiltroIgual<string> Status { get; set; }

    /// <summary>
    /// "S" merges rows per product code in _Carregar. Validation rejects it when a branch code is
    /// given.
    /// </summary>
    public FiltroIgual<string> Agrupado { get; set; }

    public FiltroIn<string[]> Produtos { get; set; }

    public FiltroIgual<int> Modelo { get; set; }

    public TipoOrdenacaoPosicaoFisicaEstoque TipoDeOrdenacao { get; set; }

    /// <summary>
    /// "S" adds the deposit quantity to E.QUANT and appends the deposit LEFT JOIN in ConsultaBase.
    /// </summary>
    public FiltroIgual<string> ConsiderarEstoqueEmDeposito { get; set; }

    /// <summary>
    /// Product codes to exclude, applied through a NOT IN filter in both the lot subquery and the
    /// outer WHERE.
    /// </summary>
    public FiltroNotIn<string[]> ProdutosParaExcecao { get; set; }

    /// <summary>
    /// Availability codes. They are applied only to P.DISPONIBILIDADE in the outer WHERE, not
    /// inside the lot subquery.
    /// </summary>
    public FiltroIn<int[]> Disponibilidades { get; set; }

    /// <summary>
    /// "S" widens the lot situation list from '0' to '0','1'.
    /// </summary>
    public FiltroIgual<string> ImprimirLotesBloqueados { get; set; }

    public FiltroMenorOuIgual<DateTime> DataFinal { get; set; }

    public TipoDeRelatorio TipoRelatorio { get; set; }

    /// <summary>
    /// The Parametro* properties below hold header text derived in _InicializaParametros, mostly
    /// "Sim"/"Não" flags, "Todas" defaults or joined lists.
    /// </summary>
    [Parametro]
    public string ParametroFilial { get; set; }

    [Parametro]
    public string ParametroQuantidadeEmEstoque { get; set; }

    [Parametro]
    public string ParametroClasse { get; set; }

    [Parametro]
    public string ParametroSelecionaFornecedor { get; set; }

    [Parametro]
    public string ParametroStatus { get; set; }

    [Parametro]
    public string ParametroAgrupado { get; set; }

    [Parametro]
    public string ParametroSelecionaProduto { get; set; }

    [Parametro]
    public string ParametroModelo { get; set; }

    [Parametro]
    public string ParametroTipoOrdenacao { get; set; }

    [Parametro]
    public string ParametroConsiderarEstoqueEmDeposito { get; set; }

    [Parametro]
    public string ParametroSelecionaProdutoParaExcecao { get; set; }

    [Parametro]
    public string ParametroSelecionaDisponibilidade { get; set; }

    [Parametro]
    public string ParametroImprimirLotesBloqueados { get; set; }

    [Parametro]
    public string ParametroPosicaoEstoqueFimDe { get; set; }

    public string ParametroListaProduto { get; set; }

    [Parametro]
    public string ParametroListaFornecedor { get; set; }

    [Parametro]
    public string ParametroListaDisponibilidade { get; set; }

    [Parametro]
    public string ParametroListaExcecao { get; set; }

    /// <summary>
    /// Set to true by ConsultaBase when the stock movement key is "C". In that case the CODINTERNO
    /// column is filled with P.CODPRO instead of the internal code.
    /// </summary>
    [Parametro]
    public bool ParametroValidadeLoteParametro { get; set; }
    
    [Parametro]
    public bool ParametroExibirColunaCodigoProduto { get; set; }

    /// <summary>
    /// Cache for the company's product-class structure. It is null until the first
    /// ObterEstruturaClasseProduto call, so validation and filter setup share one parameter lookup.
    /// </summary>
    private string? _estruturaClasseProduto;

    /// <summary>
    /// Keeps the report type and sets the menu access code; the filter object and the DB context
    /// are handed to the base Dataset.
    /// </summary>
    public PosicaoFisicaEstoqueAtualModeloSeteDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis, TipoDeRelatorio tipoDeRelatorio)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        TipoRelatorio = tipoDeRelatorio;
        CodigoMenuAcesso = "4";
    }

    /// <summary>
    /// Returns false with an E000A error when the filter object is missing or any rule fails;
    /// otherwise it sets erroSistema to null and returns true.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        // A null filter object is rejected before the cast below, which would otherwise fail.
        if (Filtros is null)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string> { { "%mensagem", "Dados de entrada inválidos" } }
                )
            };
            return false;
        }

        // Operators accepted for the quantity and class conditions. The quantity condition is
        // mandatory, while the class condition is checked only when a class value is present.
        var condicaoFiltro = new List<string>
            {
                CondicaoFiltro.IGUAL,
                CondicaoFiltro.DIFERENTE,
                CondicaoFiltro.MAIOR,
                CondicaoFiltro.MAIOR_IGUAL,
                CondicaoFiltro.MENOR,
                CondicaoFiltro.MENOR_IGUAL,
                CondicaoFiltro.IN,
                CondicaoFiltro.NOT_IN
            };

        // Direct cast: any other filter type throws InvalidCastException here.
        var filtros = (FiltrosPosicaoFisicaDeEstoqueModeloSete)Filtros;

        // The structure string is the company parameter read once and cached; it also appears in
        // the error text when a class does not match it.
        var estrutura = ObterEstruturaClasseProduto(dbContext, ParametrosImutaveis.OidEmpresa);

        var mascaraClasse = new MascaraClasseProduto(estrutura);

        // Each rule is a predicate paired with its message. The pipeline reports DadosValidos and
        // a Mensagem that is passed into the E000A text.
        var validacao = new PipelineValidacoes<FiltrosPosicaoFisicaDeEstoqueModeloSete>(filtros)
            .Adicionar(p => !string.IsNullOrEmpty(p.CondicaoFiltroQuantidadeEmEstoque) && condicaoFiltro.Contains(p.CondicaoFiltroQuantidadeEmEstoque), "Filtro 'CondicaoFiltroQuantidadeEmEstoque' inválido.")
            .Adicionar(p => string.IsNullOrEmpty(p.Classe) || !string.IsNullOrEmpty(p.CondicaoFiltroClasse) && condicaoFiltro.Contains(p.CondicaoFiltroClasse), "Filtro 'CondicaoFiltroClasse' inválido.")
            .Adicionar(p => string.IsNullOrEmpty(p.Classe) || mascaraClasse.ClasseAderente(p.Classe), $"Filtro 'Classe' não corresponde à estrutura de classes da empresa ({estrutura}).")
            .Adicionar(p => p.TipoDeOrdenacao > 0, "Informe o filtro 'TipoDeOrdenacao'.")
            .Adicionar(p => (p.Agrupado ?? "") != "S" || (p.CodigoFilial ?? "").Length == 0 , "Filtro 'Agrupado' não pode ser utilizado para uma filial.")
            .Executar();

        // Only the pipeline's message is surfaced, wrapped under the same E000A code used for the
        // null-input case.
        if (!validacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } }
                )
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Maps each raw filter field to its typed filter object. FiltroIn and FiltroNotIn also receive
    /// the DB context, while the equality filters take only the raw value.
    /// </summary>
    protected override void _InicializaFiltros()
    {
        var filtros = (FiltrosPosicaoFisicaDeEstoqueModeloSete)Filtros;
        Filial = new FiltroIgual<string>(filtros.CodigoFilial);

        QuantidadeEmEstoque = new Filtro<decimal>(filtros.CondicaoFiltroQuantidadeEmEstoque, filtros.QuantidadeEmEstoque);

        // Reuses the cached class structure, so this costs no extra parameter query after
        // validation.
        Classe = new FiltroClasse(filtros.CondicaoFiltroClasse, filtros.Classe, new MascaraClasseProduto(ObterEstruturaClasseProduto(dbContext, ParametrosImutaveis.OidEmpresa)));

        Fornecedores = new FiltroIn<int[]>(filtros.ListaOidFornecedor, dbContext);

        Status = new FiltroIgual<string>(filtros.CodigoStatus);

        Agrupado = new FiltroIgual<string>(filtros.Agrupado);

        Produtos = new FiltroIn<string[]>(filtros.ListaCodigoProduto, dbContext);

        Modelo = new FiltroIgual<int>(filtros.Modelo);

        // Copied as the raw enum; ClausulaOrdenacao switches on it and _InicializaParametros shows
        // its description.
        TipoDeOrdenacao = filtros.TipoDeOrdenacao;

        ConsiderarEstoqueEmDeposito = new FiltroIgual<string>(filtros.ConsiderarEstoqueEmDeposito);

        ProdutosParaExcecao = new FiltroNotIn<string[]>(filtros.ProdutosParaExcecao, dbContext);

        Disponibilidades = new FiltroIn<int[]>(filtros.Disponibilidades, dbContext);

        ImprimirLotesBloqueados = new FiltroIgual<string>(filtros.ImprimirLotesBloqueados);

        DataFinal = new FiltroMenorOuIgual<DateTime>(filtros.DataFinal);
    }

    /// <summary>
    /// Reads only the filter objects from _InicializaFiltros, so it must run after that method. The
    /// four Lista* values hit the database only when the matching flag is "Sim".
    /// </summary>
    protected override void _InicializaParametros()
    {
        ParametroFilial = string.IsNullOrEmpty(Filial.Valor) ? "Todas" : Filial.Valor;

        // Shows the operator followed by the value, separated by a space.
        ParametroQuantidadeEmEstoque = $"{QuantidadeEmEstoque.Operador} {QuantidadeEmEstoque.Valor}";

        ParametroClasse = string.IsNullOrEmpty(Classe.Valor) ? "Todas" : Classe.Valor;

        // "Sim" only when the supplier array is non-null and has at least one element.
        ParametroSelecionaFornecedor = Fornecedores.Valor != null && Fornecedores.Valor.Any() ? "Sim" : "Não";

        ParametroStatus = string.IsNullOrEmpty(Status.Valor) ? "Nenhum" : Status.Valor;

        ParametroAgrupado = Agrupado.Valor == "S" ? "Sim" : "Não";

        // A null filter or a null array both count as no selection, because the null array is
        // replaced by an empty one before Any.
        ParametroSelecionaProduto = Produtos is null || !(Produtos.Valor ?? new string[] { }).Any() ? "Não" : "Sim";

        ParametroModelo = Modelo.Valor.ToString();

        ParametroTipoOrdenacao = TipoDeOrdenacao.GetEnumDescription();

        ParametroConsiderarEstoqueEmDeposito = ConsiderarEstoqueEmDeposito.Valor == "S" ? "Sim" : "Não";

        ParametroSelecionaProdutoParaExcecao = ProdutosParaExcecao is null || !(ProdutosParaExcecao.Valor ?? new string[] { }).Any() ? "Não" : "Sim";

        ParametroSelecionaDisponibilidade = Disponibilidades is null || !(Disponibilidades.Valor ?? new int[] { }).Any() ? "Não" : "Sim";

        ParametroImprimirLotesBloqueados = ImprimirLotesBloqueados.Valor == "S" ? "Sim" : "Não";

        // The cut-off date is printed in day/month/year form.
        ParametroPosicaoEstoqueFimDe = DataFinal.Valor.ToString("dd/MM/yyyy");

        // These list builders depend on the Sim/Não flags computed above, so the flag assignments
        // must stay before them.
        ParametroListaProduto = ParametroSelecionaProduto == "Não" ? "Não" : ObterCodigoOuReferenciaProdutos(dbContext);

        ParametroListaExcecao = ParametroSelecionaProdutoParaExcecao == "Não" ? "Não" : ObterCodigoOuReferenciaProdutosParaExcecao(dbContext);

        ParametroListaFornecedor = ParametroSelecionaFornecedor == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, Fornecedores);

        ParametroListaDisponibilidade = ParametroSelecionaDisponibilidade == "Não" ? "Não" : MontarListaFiltro.NomesDisponibilidadesProduto(dbContext, Disponibilidades);
    }

    /// <summary>
    /// Runs the composed SQL, maps each row to ObjetoFinalModeloSete, derives availability and
    /// volume per row, optionally merges rows per product, and stores the list in Dados.
    /// </summary>
    public override ResultadoOperacao<PosicaoFisicaEstoqueAtualModeloSeteDataSet> _Carregar()
    {
        // ConsultaBase ends with the lot LEFT JOIN, so the WHERE and ORDER BY fragments follow it
        // directly; both fragments begin with their own keyword.
        var sql = $"{ConsultaBase()} {ClausulaWhere()} {ClausulaOrdenacao()}";

        Console.WriteLine(sql);

        // The SQL returns VOLUME and DISPONIVEL as zero placeholders; the real values are computed
        // in the loop below.
        var result = ExecutarSQL
            .DictAsObject(sql, dbContext)
            .Select(row => new ObjetoFinalModeloSete
            {
                CodigoProduto       = (string)row["CODPRO"],
                Descricao           = (string)row["DESCR"],
                Unidade             = (string)row["UNID1"],
                CodigoFilial        = (string)row["FILIAL"],
                QuantidadeEstoque   = Convert.ToDecimal(row["QUANT"]),
                EstoqueMaximo       = Convert.ToDecimal(row["ESTMAXIMO"]),
                EstoqueMinimo       = Convert.ToDecimal(row["ESTMINIMO"]),
                PesoUnitario        = Convert.ToDecimal(row["PESOUNIT"]),
                LocalFisico         = (string)row["LOCALFISICO"],
                ControleValidade    = Convert.ToDecimal(row["CONTROLEVALIDADE"]),
                Lote                = (string)row["LOTE"],
                Validade            = row["VALIDADE"] != null ? Convert.ToDateTime(row["VALIDADE"]) : null,
                Bitola              = (string)row["BITOLA"],
                Tonalidade          = (string)row["TONALIDADE"],
                ClasseLocal         = (string)row["CLASLOC"],
                Quantidade          = Convert.ToDecimal(row["QUANTIDADE"]),
                LoteInterno         = (string)row["LOTEINTERNO"],
                LocalFisicoLote     = (string)row["LOCFISICOLOTE"],
                VendaMinima         = Convert.ToDecimal(row["VENDAMINIMAPROD"]),
                VendaMinimaProduto  = Convert.ToDecimal(row["VENDAMINIMAPROD"]),
                VendaMinimaFilial   = Convert.ToDecimal(row["VENDAMINIMAFILIAL"]),
                ClasseProduto       = (string)row["CLASPROD"],
                Fornecedor          = (string)row["FORNEC"],
                CodigoInterno       = (string)row["CODINTERNO"],
                QuantidadeReservada     = Convert.ToDecimal(row["QTDERESERVA"]),
                QuantidadeReservadaLote = Convert.ToDecimal(row["QTDERESERVALOTE"]),
                Peso                    = Convert.ToDouble(row["PESO"]),
                Volume                  = Convert.ToDecimal(row["VOLUME"]),
                DescricaoLonga          = (string)row["DESCRICAOLONGA"],
                Situacao                = (string)row["SITUACAO"],
                Disponivel              = Convert.ToDecimal(row["DISPONIVEL"])
            }).ToList();

        // Derives per-row values from the mapped quantities. For stock 100 and reserved 30,
        // Disponivel becomes 70.
        foreach (var item in result)
        {
            var quantidadeReservada = item.QuantidadeReservada;

            var quantidadeEstoque = item.QuantidadeEstoque;

            var disponibilidade = quantidadeEstoque - quantidadeReservada;

            // The branch minimum wins when it is positive, otherwise the product minimum is used.
            // For example, branch 0 and product 12 gives 12.
            var vendaMinimaFilial = item.VendaMinimaFilial > decimal.Zero ? item.VendaMinimaFilial : item.VendaMinimaProduto;

            // Volume is stock divided by the chosen minimum, or zero when that minimum is zero or
            // the quotient is not positive. For example, 100 / 12 = 8.333… is then cut to 8 by
            // FormatarVolume.
            var volumek = vendaMinimaFilial != decimal.Zero ?
                (quantidadeEstoque / vendaMinimaFilial > decimal.Zero ? quantidadeEstoque / vendaMinimaFilial : decimal.Zero) :
                decimal.Zero;

            item.Disponivel = disponibilidade;

            item.QuantidadeReservada = quantidadeReservada;

            item.Volume = FormatarVolume(volumek);
        }

        // Merging keeps the first row seen per product code as the accumulator. Each later row
        // with the same code has its quantities, weights, reserves, minimums, volume and
        // availability added into that first row.
        if (Agrupado.Valor == "S")
        {
            List<ObjetoFinalModeloSete> objetoFinal = new();

            foreach (var item in result)
            {
                // Linear lookup per row, so the cost grows with the square of the number of rows.
                var exist = objetoFinal.Where(p => p.CodigoProduto == item.CodigoProduto).ToList();

                if (!exist.Any())
                {
                    objetoFinal.Add(item);
                    continue;
                }

                // This loop runs only when a duplicate is found. It adds into the matching
                // accumulator and relabels every entry already in the list with branch "Todas".
                foreach (var agrupado in objetoFinal)
                {
                    if (agrupado.CodigoProduto == item.CodigoProduto)
                    {
                        var quantidade                  = item.Quantidade + agrupado.Quantidade;
                        var quantidadeReservadaLote     = item.QuantidadeReservadaLote + agrupado.QuantidadeReservadaLote;
                        var peso                        = item.Peso + agrupado.Peso;
                        var quantidadeReservada         = item.QuantidadeReservada + agrupado.QuantidadeReservada;
                        var vendaMinimaFilial           = item.VendaMinimaFilial + agrupado.VendaMinimaFilial;
                        var vendaMinimaProduto          = item.VendaMinimaProduto + agrupado.VendaMinimaProduto;
                        var volume                      = item.Volume + agrupado.Volume;
                        var disponivel                  = item.Disponivel + agrupado.Disponivel;

                        agrupado.Quantidade                 = quantidade;
                        agrupado.QuantidadeReservadaLote    = quantidadeReservadaLote;
                        agrupado.Peso                       = peso;
                        agrupado.QuantidadeReservada        = quantidadeReservada;
                        agrupado.VendaMinimaFilial          = vendaMinimaFilial;
                        agrupado.VendaMinimaProduto         = vendaMinimaProduto;
                        agrupado.Volume                     = volume;
                        agrupado.Disponivel                 = disponivel;
                    }
                    agrupado.CodigoFilial = "Todas";
                }
            }
            // The merged list replaces the row-level list; rows whose code appeared only before
            // any duplicate keep their own branch code.
            result = objetoFinal;
        }
        Dados = result;
        return ResultadoOperacao<PosicaoFisicaEstoqueAtualModeloSeteDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Keeps the integer part of the value and drops the fraction. 8.333 becomes "8.333" in
    /// invariant form, the integer part "8" gets ",000" appended, and parsing in pt-BR gives 8. An
    /// integer part of five or more digits is cut to its first five characters, so 123456.7 gives
    /// 12345.
    /// </summary>
    private static decimal FormatarVolume(decimal valor)
    {
        // Invariant culture guarantees '.' as the separator, which the Split below relies on.
        string valorString = valor.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
        string[] partesDoValor = valorString.Split('.');

        if (partesDoValor.Length > 1)
        {
            string parteInteira;
            if (partesDoValor[0].Length >= 5)
            {
                parteInteira = partesDoValor[0].Substring(0, 5);
            }
            else if (partesDoValor[0].Length == 4)
            {
                parteInteira = partesDoValor[0];
            }
            else
            {
                parteInteira = partesDoValor[0];
            }

            string parteDecimal = "000";

            string resultado = parteInteira + "," + parteDecimal;

            // The pt-BR culture reads ',' as the decimal separator, so the rebuilt "NNN,000"
            // string parses back to the integer part.
            return decimal.Parse(resultado, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
        }
        return valor;
    }

    /// <summary>
    /// Builds the header list of selected products. Returns empty when the filter is not filled.
    /// </summary>
    private string ObterCodigoOuReferenciaProdutos(EnterpriseDBContext dbContext)
    {
        if (!Produtos.FiltroPreenchido())
            return string.Empty;

        string listaItens = string.Empty;

        string tipoDescricao = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);

        // With movement key "R" the list shows internal product codes fetched through
        // MontarListaFiltro; any other key lists the raw codes.
        if(tipoDescricao == "R")
        {
            listaItens = MontarListaFiltro.CodigosInternosProdutos(dbContext, Produtos);
        }
        else
        {
            // Sorting a cloned array keeps the filter's own value order unchanged, so the SQL
            // built from it is unaffected.
            var arrayCodigosProdutos = (string[])Produtos.Valor.Clone();

            Array.Sort(arrayCodigosProdutos);

            // Codes are joined with ", ". For example, {"B2","A1"} becomes "A1, B2".
            listaItens = string.Join(", ", arrayCodigosProdutos);
        }

        return listaItens;
    }

    /// <summary>
    /// Same logic as ObterCodigoOuReferenciaProdutos, applied to the excluded-product filter.
    /// </summary>
    private string ObterCodigoOuReferenciaProdutosParaExcecao(EnterpriseDBContext dbContext)
    {
        if (!ProdutosParaExcecao.FiltroPreenchido())
            return string.Empty;

        string listaItens = string.Empty;

        string tipoDescricao = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);

        if(tipoDescricao == "R")
        {
            listaItens = MontarListaFiltro.CodigosInternosProdutos(dbContext, ProdutosParaExcecao);
        }
        else
        {
            var arrayCodigosProdutos = (string[])ProdutosParaExcecao.Valor.Clone();

            Array.Sort(arrayCodigosProdutos);

            listaItens = string.Join(", ", arrayCodigosProdutos);
        }

        return listaItens;
    }

    /// <summary>
    /// Builds the SELECT and FROM part: branch stock joined to product, product complement and
    /// supplier, plus an optional deposit join, the location table and a lot subquery. It also sets
    /// ParametroExibirColunaCodigoProduto as a side effect, so that flag is valid only after this
    /// call.
    /// </summary>
    public string ConsultaBase()
    {
        var clausulaWhereLote = ClausalaWhereLote();

        // Deposit quantity is added with ISNULL, so a product with no deposit row keeps its plain
        // branch quantity.
        var quantAdicionadaNoDeposito = ConsiderarEstoqueEmDeposito.Valor == "S" ? $@"E.QUANT + ISNULL(DEP.AGG_QUANT, 0) QUANT" : "E.QUANT QUANT";

        // Read again on every call; this value is not cached, unlike the class structure.
        var tipoDescricao = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);

        ParametroExibirColunaCodigoProduto = tipoDescricao == "C";

        // QTDERESERVA sums the open quantity (ordered minus delivered) of reserved, unbilled order
        // items for the product at this branch, either as the selling or as the pickup branch.
        // QTDERESERVALOTE sums lot reservations for those same items, narrowed to the row's
        // internal lot. PESO is branch quantity times unit weight, with null treated as zero.
        var consulta = $@"
        SELECT 
            P.CODPRO, 
            P.CODINTERNO CODREFERENCIA, 
            P.DESCR, 
            P.UNID1, 
            E.FILIAL,
            {quantAdicionadaNoDeposito}, 
            E.ESTMINIMO, 
            E.ESTMAXIMO, 
            P.PESOUNIT, 
            LF.DESCR LOCALFISICO,
            E.CONTROLEVALIDADE, 
            ISNULL(LOTE.LOTE, '' ) LOTE, 
            LOTE.VALIDADE,  
            LOTE.BITOLA, 
            LOTE.TONALIDADE, 
            LOTE.CLASLOC, 
            LOTE.QUANTIDADE,
            LOTE.LOTEINTERNO, 
            LOTE.LOCFISICOLOTE, 
            CP.VENDAMINIMA VENDAMINIMAPROD, 
            E.VENDAMINIMA VENDAMINIMAFILIAL, 
            P.CLASPROD, 
            F.NOME FORNEC, 
            {(ParametroExibirColunaCodigoProduto ? "P.CODPRO AS CODINTERNO, " : "P.CODINTERNO, ")}
            CP.DESCRICAOLONGA,
            (SELECT SUM(ISNULL(IT.QUANT,0)-ISNULL(IT.QUANTENT,0)) QTDERESERVA
             FROM PEDICLICAD PD
             JOIN ITEMCLICAD IT ON PD.NUMPED = IT.NUMPED
             WHERE IT.CODPRO = E.CODPRO
               AND (IT.FILIAL = E.FILIAL OR IT.FILIALRETIRADA = E.FILIAL)
               AND IT.RESERVA = 'S'
               AND IT.SITFAT = 0) QTDERESERVA,
            (SELECT SUM(ISNULL(RL.QUANT,0)) QTDERESERVALOTE
             FROM PEDICLICAD PD
             JOIN ITEMCLICAD IT ON PD.NUMPED = IT.NUMPED
             JOIN RESERVALOTE RL ON IT.NUMPED = RL.NUMPED AND IT.CODPRO = RL.CODPRO AND IT.ITEM = RL.RITEM
             WHERE IT.CODPRO = E.CODPRO 
               AND (IT.FILIAL = E.FILIAL OR IT.FILIALRETIRADA = E.FILIAL)
               AND IT.RESERVA = 'S' 
               AND IT.SITFAT = 0 
               AND RL.LOTEINTERNO = LOTE.LOTEINTERNO) QTDERESERVALOTE,             
            (ISNULL(E.QUANT * P.PESOUNIT, 0)) AS PESO,
            0.000000000 VOLUME, 
            0.000000000 DISPONIVEL, 
            0.000000000 TOT_QUANT, 
            0.000000000 TOT_VOL, 
            0.000000000 TOT_PESO, 
            0.000000000 TOTG_QUANT, 
            0.000000000 TOTG_VOL,
            0.000000000 TOTG_PESO, 
            LOTE.SITUACAO
        FROM 
            ITEMFILEST E
            JOIN FILIALCAD ON FILIALCAD.FILIAL = E.FILIAL
            JOIN COMPLEMENTOPRODUTO CP ON E.CODPRO = CP.CODPRO
            JOIN PRODUTOCAD P ON E.CODPRO = P.CODPRO
            JOIN PESSOA_R F ON P.CODFOR = F.OID ";

        // ROW_NUMBER keeps one arbitrary deposit row per product and branch, taken only from
        // branches linked to the current user through UTILIZACAO. This keeps the join from
        // multiplying stock rows.
        if (ConsiderarEstoqueEmDeposito.FiltroPreenchido() && ConsiderarEstoqueEmDeposito.Valor == "S")
        {
            consulta = consulta + $@"
                LEFT JOIN (
                        -- Seleciona apenas uma ocorrência de cada combinação de CODPRO e FILIAL
                        SELECT CODPRO, FILIAL, QUANT AS AGG_QUANT
                        FROM (
                            SELECT 
                                CODPRO, 
                                FILIAL, 
                                QUANT,
                                ROW_NUMBER() OVER (PARTITION BY CODPRO, FILIAL ORDER BY (SELECT NULL)) AS RN
                            FROM ITEMDEPEST
                            WHERE FILIAL IN (SELECT FILIAL FROM FILIALCAD WHERE OID IN (SELECT RUTILIZADO FROM UTILIZACAO WHERE RITEM = {ParametrosImutaveis.OidUsuario}))                                                                                                                                        
                        ) DEP_FILTRADO
                        WHERE RN = 1 -- Seleciona apenas a primeira ocorrência
                    ) DEP ON DEP.CODPRO = E.CODPRO AND DEP.FILIAL = E.FILIAL";
        }

        // The lot subquery sums updated lot outputs (Atualizado = 1) per lot. BITOLA and
        // TONALIDADE names are joined only when their ids are above 7. Because it is a LEFT JOIN
        // on product and branch, stock rows without lots still appear, and their LOTE is turned
        // into an empty string by ISNULL.
        consulta = consulta + $@"
            LEFT JOIN TABLOCACAD LF ON E.localiz = LF.clasloc
            LEFT JOIN (
            SELECT 
                L.CodPro, 
                L.Filial, 
                L.LOTE, 
                L.VALIDADE, 
                ITB.NOME BITOLA, 
                ITT.NOME TONALIDADE, 
                LF.CLASLOC, 
                SUM(ISNULL(SL.Quant,0)) Quantidade,
                L.LoteInterno, 
                TLC.descr LOCFISICOLOTE, 
                L.Situacao
            FROM 
                LOTE L
                JOIN PRODUTOCAD PDT ON L.CODPRO = PDT.CODPRO
                LEFT JOIN ITEM ITB ON L.BITOLA = ITB.OID AND L.BITOLA > 7
                LEFT JOIN ITEM ITT ON L.TONALIDADE = ITT.OID  AND L.TONALIDADE > 7
                JOIN SAIDALOTE SL ON L.FILIAL = SL.FILIAL AND L.CODPRO = SL.CODPRO AND L.LOTEINTERNO = SL.LOTEINTERNO
                LEFT JOIN LOCALFISICOLOTE LF ON L.FILIAL = LF.FILIAL AND L.CODPRO = LF.CODPRO AND L.LOTEINTERNO = LF.LOTEINTERNO
                LEFT JOIN TABLOCACAD TLC ON TLC.CLASLOC = LF.CLASLOC
            WHERE  
                SL.Atualizado = 1 
                {clausulaWhereLote}
                AND L.Situacao IN ('0'";

        // Closes the situation list opened in the string above, adding '1' only when blocked lots
        // are requested.
        consulta += ImprimirLotesBloqueados.Valor == "S" ? ",'1')" : ")";

        consulta += $@" 
            GROUP BY 
                L.CodPro, 
                L.Filial, 
                L.Quantidade, 
                L.Lote,  
                L.VALIDADE, 
                ITB.NOME, 
                ITT.NOME,  
                LF.CLASLOC, 
                L.LOTEINTERNO, 
                TLC.descr, 
                L.Situacao ";

        // With a positive quantity filter, lots whose summed outputs are not above zero are
        // dropped from the subquery.
        if (QuantidadeEmEstoque.Valor > decimal.Zero)
        {
            consulta += $@"
            HAVING SUM(ISNULL(SL.Quant,0)) > 0 ";

            // In grouped mode one more HAVING condition, a comparison of the row count with -1, is
            // appended.
            if (Agrupado.Valor == "S")
            {
                consulta += $@"
                AND COUNT(L.CodPro) = -1 ";
            }
        }

        consulta += $@"
        ) LOTE ON LOTE.CodPro = E.CODPRO AND LOTE.Filial = E.FILIAL ";

        return consulta;
    }

    /// <summary>
    /// Builds the lot-subquery filters against the L and PDT aliases. Each filled filter adds a
    /// fragment that starts with " AND ", because it is appended after SL.Atualizado = 1.
    /// </summary>
    private string ClausalaWhereLote()
    {
        string clausulaWhereLote = string.Empty;

        if (Filial.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {Filial.ToSqlWhere("L.FILIAL")}";
        }

        if (Classe.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {Classe.ToSqlWhere("PDT.CLASPROD")}";
        }

        if (Fornecedores.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {Fornecedores.ToSqlWhere("PDT.CODFOR")}";
        }

        if (Status.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {Status.ToSqlWhere("PDT.Status")}";
        }

        if (Produtos.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {Produtos.ToSqlWhere("PDT.Codpro")}";
        }

        if (ProdutosParaExcecao.FiltroPreenchido())
        {
            clausulaWhereLote = $"{clausulaWhereLote} AND {ProdutosParaExcecao.ToSqlWhere("PDT.Codpro")}";
        }

        return clausulaWhereLote;
    }

    /// <summary>
    /// Builds the outer WHERE on the E, P and FILIALCAD aliases. It always starts with the quantity
    /// condition, so the list is never empty and the "WHERE " prefix is always followed by a
    /// condition.
    /// </summary>
    private string ClausulaWhere()
    {
        var parametroUtilizarDescricaoLongaProdutos = ParametroUtilizarDescricaoLongaProdutos(dbContext, ParametrosImutaveis.OidEmpresa);

        var clausulaWhere = new List<string>();

        clausulaWhere.Add(QuantidadeEmEstoque.ToSqlWhere("E.QUANT"));

        if (FiltroDefinido(Filial))
        {
            clausulaWhere.Add(Filial.ToSqlWhere("E.FILIAL"));
        }
        else
        {
            // Without a branch filter, rows are limited to the branches authorized for the current
            // user, matched by FILIALCAD.OID; if the user has none, no branch restriction is
            // added.
            var filiaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario()
                .Executar(ParametrosImutaveis.OidUsuario, dbContext);

            if (filiaisAutorizadas.Resultado.Filiais.Any())
            {
                clausulaWhere.Add(SqlHelper.ToSqlWhereIn("FILIALCAD.OID", filiaisAutorizadas.Resultado.Filiais.Select(f => f.Oid).ToArray()) ?? "");
            }
        }

        if (QuantidadeEmEstoque.FiltroPreenchido())
        {
            clausulaWhere.Add(QuantidadeEmEstoque.ToSqlWhere("E.QUANT"));
        }

        if (Classe.FiltroPreenchido())
        {
            clausulaWhere.Add(Classe.ToSqlWhere("P.CLASPROD"));
        }

        if (Fornecedores.FiltroPreenchido())
        {
            clausulaWhere.Add(Fornecedores.ToSqlWhere("P.CODFOR"));
        }

        if (Status.FiltroPreenchido())
        {
            clausulaWhere.Add(Status.ToSqlWhere("P.STATUS"));
        }

        if (Produtos.FiltroPreenchido())
        {
            clausulaWhere.Add(Produtos.ToSqlWhere("P.CODPRO"));
        }

        if (Disponibilidades.FiltroPreenchido())
        {
            clausulaWhere.Add(Disponibilidades.ToSqlWhere("P.DISPONIBILIDADE"));
        }

        if (ProdutosParaExcecao.FiltroPreenchido())
        {
            clausulaWhere.Add(ProdutosParaExcecao.ToSqlWhere("P.CODPRO"));
        }

        return "WHERE " + String.Join(" AND ", clausulaWhere);
    }

    /// <summary>
    /// Picks the ORDER BY from TipoDeOrdenacao. The branch CHAVE2PROD parameter chooses the
    /// secondary sort column for the alphabetic, class and supplier orders.
    /// </summary>
    private string ClausulaOrdenacao()
    {
        var chaveParam2 = ParametroChave2Prod(dbContext, ParametrosImutaveis.OidFilial).ToInt32();

        // Three specific parameter values map to description, code or internal code; any other
        // value falls to the empty-string default.
        var campoDescricaoPeloParametro2Prod = chaveParam2 switch
        {
            19926 => "UPPER(P.DESCR)",
            19930 => "P.CODPRO",
            19934 => "P.CODINTERNO",
            _ => string.Empty
        };

        // An unmatched parameter falls back to P.CODPRO as the secondary key.
        campoDescricaoPeloParametro2Prod = string.IsNullOrEmpty(campoDescricaoPeloParametro2Prod) ? "P.CODPRO "
                                                                                                   : campoDescricaoPeloParametro2Prod;

        // Code and reference orders ignore the secondary key. An unlisted enum value yields an
        // empty string, which leaves the query unordered.
        var resultado = TipoDeOrdenacao switch
        {
            TipoOrdenacaoPosicaoFisicaEstoque.Alfabetica => $" ORDER BY P.DESCR, {campoDescricaoPeloParametro2Prod}, E.FILIAL ",
            TipoOrdenacaoPosicaoFisicaEstoque.Classe      => $" ORDER BY P.CLASPROD, {campoDescricaoPeloParametro2Prod}, E.FILIAL ",
            TipoOrdenacaoPosicaoFisicaEstoque.Fornecedor  => $" ORDER BY NOMEFOR, {campoDescricaoPeloParametro2Prod}, E.FILIAL ",
            TipoOrdenacaoPosicaoFisicaEstoque.Codigo      => " ORDER BY P.CODPRO, E.FILIAL ",
            TipoOrdenacaoPosicaoFisicaEstoque.Referencia  => " ORDER BY P.CODINTERNO, E.FILIAL ", 
            _ => string.Empty
        };

        return resultado;
    }

    /// <summary>
    /// Reads the CHAVE2PROD parameter for the given item id; ClausulaOrdenacao passes the current
    /// branch OID.
    /// </summary>
    private string ParametroChave2Prod(EnterpriseDBContext dbContext, int oidItem)
    {
        var param = new ObterParametroInput
        {
            NomeInterno = ControleDeEstoque.Filial.CHAVE2PROD,
            OidItem = oidItem
        };

        return new ObterParametros()
            .Executar(param, dbContext, true)
            .Resultado
            .Valor;
    }

    /// <summary>
    /// True only when the company parameter's value is exactly "S".
    /// </summary>
    private bool ParametroUtilizarDescricaoLongaProdutos(EnterpriseDBContext dbContext, int oidItem)
    {
        var param = new ObterParametroInput
        {
            NomeInterno = NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
            OidItem = oidItem
        };

        return new ObterParametros()
            .Executar(param, dbContext, true)
            .Resultado
            .Valor == "S";
    }

    /// <summary>
    /// Queries the company ESTR_CLASSEPRODUTO parameter once. A null output or value is cached as
    /// an empty string, so later calls do not query again.
    /// </summary>
    private string ObterEstruturaClasseProduto(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        if (_estruturaClasseProduto is null)
        {
            var param = new ObterParametroInput
            {
                NomeInterno = NucleoComercial.Empresa.ESTR_CLASSEPRODUTO,
                OidItem = oidEmpresa
            };

            var parametroObterOutput = new ObterParametros()
                .Executar(param, dbContext, true);

            _estruturaClasseProduto = parametroObterOutput?.Resultado?.Valor ?? string.Empty;
        }

        return _estruturaClasseProduto;
    }

    /// <summary>
    /// Returns the company stock movement key, or an empty string when the output, its result or
    /// its value is null. Callers compare it with "R" and "C".
    /// </summary>
    private string ParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        var param = new ObterParametroInput
        {
            NomeInterno = ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
            OidItem = oidEmpresa
        };

        var parametroObterOutput = new ObterParametros()
            .Executar(param, dbContext, true);

        if (parametroObterOutput is null || parametroObterOutput.Resultado is null || parametroObterOutput.Resultado.Valor is null)
            return string.Empty;

        return parametroObterOutput?.Resultado.Valor;
    }

    /// <summary>
    /// Raw filter input cast from Filtros. Nullable strings and arrays mean that no value was
    /// given, and "S" marks a yes for the flag-like strings.
    /// </summary>
    public record FiltrosPosicaoFisicaDeEstoqueModeloSete
    {
        public string? CodigoFilial { get; set; }
        public string? CondicaoFiltroQuantidadeEmEstoque { get; set; }
        public decimal QuantidadeEmEstoque { get; set; }
        public string? CondicaoFiltroClasse { get; set; }
        public string? Classe { get; set; }
        public int[]? ListaOidFornecedor { get; set; }
        public string? CodigoStatus { get; set; }
        public string? Agrupado { get; set; }
        public string[]? ListaCodigoProduto { get; set; }
        public int Modelo { get; set; }
        public TipoOrdenacaoPosicaoFisicaEstoque TipoDeOrdenacao { get; set; }
        public string? ConsiderarEstoqueEmDeposito { get; set; }
        public string[]? ProdutosParaExcecao { get; set; }
        public int[]? Disponibilidades { get; set; }
        public string? ImprimirLotesBloqueados { get; set; }
        public DateTime ValidadeLoteInicial { get; set; }
        public DateTime ValidadeLoteFinal { get; set; }
        public DateTime DataFinal { get; set; }
        public string? UtilizaSaldoDaRentabilidade { get; set; }
    }
}
