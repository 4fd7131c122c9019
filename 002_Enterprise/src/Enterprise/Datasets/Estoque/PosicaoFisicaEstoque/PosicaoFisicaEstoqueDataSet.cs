/*
 * Builds the rows of a physical stock position report. It checks an incoming filter record, turns
 * it into typed filter objects and display parameters, and runs one SQL query over per-filial
 * stock items. It then reworks the rows in memory. For the by-date report the stored quantity is
 * replaced by a balance rebuilt either from entry and exit invoices or from the RENTABIEST table,
 * and the rows are filtered again by the quantity condition. Optional steps then merge rows per
 * product across filiais, drop products whose lots fall outside a validity range, and set
 * group-break labels for class or supplier ordering. Company and filial parameters read through
 * ObterParametros steer several of these steps.
 */
using GalraRo.Core;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque
{
    public class PosicaoFisicaEstoqueDataSet : Dataset<PosicaoFisicaEstoqueDataSet>
    {
        #region Propriedades
        /// <summary>
        /// Typed filters built from the input record by _InicializaFiltros. Their FiltroPreenchido
        /// and ToSqlWhere results decide which WHERE conditions ClausulaWhere adds, and their Valor
        /// is read again during in-memory processing.
        /// </summary>
        public FiltroIgual<string> Filial { get; set; }
        public Filtro<decimal> QuantidadeEmEstoque { get; set; }
        public Filtro<string> Classe { get; set; }
        public FiltroIn<int[]> Fornecedores { get; set; }
        public FiltroIgual<string> Status { get; set; }
        public FiltroIgual<string> Agrupado { get; set; }
        public FiltroIn<string[]> Produtos { get; set; }
        public FiltroIgual<int> Modelo { get; set; }
        public TipoOrdenacaoPosicaoFisicaEstoque TipoDeOrdenacao { get; set; }
        public FiltroIgual<string> ConsiderarEstoqueEmDeposito { get; set; }
        public FiltroNotIn<string[]> ProdutosParaExcecao { get; set; }
        public FiltroIn<int[]> Disponibilidades { get; set; }
        public FiltroIgual<string> ImprimirLotesBloqueados { get; set; }
        public FiltroMenorOuIgual<DateTime> DataFinal { get; set; }
        public FiltroMaiorOuIgual<DateTime> ValidadeLoteInicial { get; set; }
        public FiltroMenorOuIgual<DateTime> ValidadeLoteFinal { get; set; }
        public TipoDeRelatorio TipoRelatorio { get; set; }
        public FiltroIgual<string> UtilizaSaldoDaRentabilidade { get; set; }

        /// <summary>
        /// Report header values shown to the user, filled by _InicializaParametros as display text
        /// such as "Sim", "Não" or "Todas". The exception is ParametroExibirColunaCodigoProduto,
        /// which ConsultaBase sets while it builds the SQL.
        /// </summary>
        [Parametro]
        public string ParametroFilial { get; set; }
        [Parametro]
        public string ParametroSelecionaFornecedor { get; set; }
        [Parametro]
        public string ParametroSelecionaProduto { get; set; }
        [Parametro]
        public string ParametroQuantidadeEmEstoque { get; set; }
        [Parametro]
        public string ParametroClasse { get; set; }
        [Parametro]
        public string ParametroSelecionaProdutoParaExcecao { get; set; }
        [Parametro]
        public string ParametroSelecionaDisponibilidade { get; set; }
        [Parametro]
        public string ParametroStatus { get; set; }
        [Parametro]
        public string ParametroPosicaoEstoqueFimDe { get; set; }
        [Parametro]
        public string ParametroConsiderarEstoqueEmDeposito { get; set; }
        [Parametro]
        public string ParametroUtilizaSaldoDaRentabilidade { get; set; }
        [Parametro]
        public string ParametroAgrupado { get; set; }
        [Parametro]
        public string ParametroImprimirLotesBloqueados { get; set; }
        [Parametro]
        public string ParametroValidadeLoteInicial { get; set; }
        [Parametro]
        public string ParametroValidadeLoteFinal { get; set; }
        [Parametro]
        public string ParametroTipoOrdenacao { get; set; }
        [Parametro]
        public string ParametroModelo { get; set; }
        [Parametro]
        public string ParametroListaProduto { get; set; }
        [Parametro]
        public string ParametroListaFornecedor { get; set; }
        [Parametro]
        public string ParametroListaDisponibilidade { get; set; }
        [Parametro]
        public string ParametroListaExcecao { get; set; }
        [Parametro]
        public bool ParametroValidadeLoteParametro { get; set; }
        [Parametro]
        public bool ParametroExibirColunaCodigoProduto { get; set; }

        #endregion

        #region Variaveis privadas
        /// <summary>
        /// Cache of the company's class structure parameter. Null means it has not been read yet;
        /// once read it holds the value or an empty string, so it is never looked up twice.
        /// </summary>
        private string? _estruturaClasseProduto;

        #endregion

        #region Construtor
        /// <summary>
        /// Passes null as the base constructor's last argument. It also keeps the report type,
        /// which later picks between the current-stock and by-date paths.
        /// </summary>
        public PosicaoFisicaEstoqueDataSet(
            EnterpriseDBContext dbContext,
            object filtros,
            ParametrosImutaveis parametrosImutaveis,
            TipoDeRelatorio tipoDeRelatorio) : base(dbContext, filtros, parametrosImutaveis, null)
        {
            TipoRelatorio = tipoDeRelatorio;
            CodigoMenuAcesso = "4";
        }

        #endregion

        #region Sobrescritas

        /// <summary>
        /// Returns false with error E000A when Filtros is null or when any pipeline check fails.
        /// The message text comes from the first failing check, as reported by the pipeline's
        /// Mensagem. On success erroSistema is null.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            if (Filtros == null)
            {
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", "Dados de entrada inválidos" } })
                };

                return false;
            }

            // Condition operators accepted for the quantity and class filters.
            var condicaoFiltro = new List<string> {
                CondicaoFiltro.IGUAL,
                CondicaoFiltro.DIFERENTE,
                CondicaoFiltro.MAIOR,
                CondicaoFiltro.MAIOR_IGUAL,
                CondicaoFiltro.MENOR,
                CondicaoFiltro.MENOR_IGUAL,
                CondicaoFiltro.IN,
                CondicaoFiltro.NOT_IN
            };

            // Filtros is assumed to be a FiltrosPosicaoFisicaDeEstoque; any other type throws on
            // this cast.
            FiltrosPosicaoFisicaDeEstoque filtros = (FiltrosPosicaoFisicaDeEstoque)Filtros;
            TipoDeRelatorio tipoRelatorio = (TipoDeRelatorio)TipoRelatorio;

            // Read through the cached accessor, so _InicializaFiltros later reuses the same value
            // without another query.
            var estruturaClasse = ObterEstruturaClasseProduto(dbContext, ParametrosImutaveis.OidEmpresa);
            MascaraClasseProduto mascaraClasse = new(estruturaClasse);

            // The quantity condition is always required, while the class condition is required
            // only when a class is given. Agrupado "S" demands an empty filial: for example,
            // Agrupado "S" with CodigoFilial "01" fails. A by-date report with DataFinal left at
            // default(DateTime) also fails.
            var validacoes = new PipelineValidacoes<FiltrosPosicaoFisicaDeEstoque>(filtros)
                .Adicionar(p => !string.IsNullOrEmpty(p.CondicaoFiltroQuantidadeEmEstoque) && condicaoFiltro.Contains(p.CondicaoFiltroQuantidadeEmEstoque), "Filtro 'CondicaoFiltroQuantidadeEmEstoque' inválido.")
                .Adicionar(p => !string.IsNullOrEmpty(p.Classe) ? !string.IsNullOrEmpty(p.CondicaoFiltroClasse) && condicaoFiltro.Contains(p.CondicaoFiltroClasse) : true, "Filtro 'CondicaoFiltroClasse' inválido.")
                .Adicionar(p => string.IsNullOrEmpty(p.Classe) || mascaraClasse.ClasseAderente(p.Classe), $"Filtro 'Classe' não corresponde à estrutura de classes da empresa ({estruturaClasse}).")
                .Adicionar(p => p.TipoDeOrdenacao > 0, "Informe o filtro 'TipoDeOrdenacao'.")
                .Adicionar(p => (p.Agrupado ?? "") == "S" ? (p.CodigoFilial ?? "").Length == 0 : true, "Filtro 'Agrupado' não pode ser utilizado para uma filial.")
                .Adicionar(p => tipoRelatorio.Equals(TipoDeRelatorio.PorData) ? !p.DataFinal.Equals(default(DateTime)) : true, "Informe o filtro 'DataFinal'.")
                .Executar();

            if (!validacoes.DadosValidos)
            {
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // Wraps each raw input value in its filter type. The Classe filter gets the company
            // mask so that its SQL can match the class structure. The list filters receive the
            // context because FiltroIn and FiltroNotIn take it in their constructors.
            FiltrosPosicaoFisicaDeEstoque filtros = (FiltrosPosicaoFisicaDeEstoque)Filtros;

            Filial = new FiltroIgual<string>(filtros.CodigoFilial);
            QuantidadeEmEstoque = new Filtro<decimal>(filtros.CondicaoFiltroQuantidadeEmEstoque, filtros.QuantidadeEmEstoque);
            Classe = new FiltroClasse(filtros.CondicaoFiltroClasse, filtros.Classe, new MascaraClasseProduto(ObterEstruturaClasseProduto(dbContext, ParametrosImutaveis.OidEmpresa)));
            Fornecedores = new FiltroIn<int[]>(filtros.ListaOidFornecedor, dbContext);
            Status = new FiltroIgual<string>(filtros.CodigoStatus);
            Agrupado = new FiltroIgual<string>(filtros.Agrupado);
            Produtos = new FiltroIn<string[]>(filtros.ListaCodigoProduto, dbContext);
            Modelo = new FiltroIgual<int>(filtros.Modelo);
            TipoDeOrdenacao = filtros.TipoDeOrdenacao;
            ConsiderarEstoqueEmDeposito = new FiltroIgual<string>(filtros.ConsiderarEstoqueEmDeposito);
            ProdutosParaExcecao = new FiltroNotIn<string[]>(filtros.ListaCodigoProdutoParaExcecao, dbContext);
            Disponibilidades = new FiltroIn<int[]>(filtros.Disponibilidades, dbContext);
            ImprimirLotesBloqueados = new FiltroIgual<string>(filtros.ImprimirLotesBloqueados);
            DataFinal = new FiltroMenorOuIgual<DateTime>(filtros.DataFinal);
            ValidadeLoteInicial = new FiltroMaiorOuIgual<DateTime>(filtros.ValidadeLoteInicial);
            ValidadeLoteFinal = new FiltroMenorOuIgual<DateTime>(filtros.ValidadeLoteFinal);
            UtilizaSaldoDaRentabilidade = new FiltroIgual<string>(filtros.UtilizaSaldoDaRentabilidade);
        }

        /// <summary>
        /// Turns filter values into header labels. Empty filial or class shows "Todas", and yes/no
        /// flags compare against "S". Dates use dd/MM/yyyy, so a date left at default prints as
        /// 01/01/0001. Product, exception, supplier and availability lists are built only when
        /// their "Sim/Não" flag is "Sim"; otherwise the text is "Não". Those flags must therefore
        /// be set before the list lines that test them.
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParametroFilial = string.IsNullOrEmpty(Filial.Valor) ? "Todas" : Filial.Valor;
            ParametroQuantidadeEmEstoque = $"{QuantidadeEmEstoque.Operador} {QuantidadeEmEstoque.Valor}";
            ParametroClasse = string.IsNullOrEmpty(Classe.Valor) ? "Todas" : Classe.Operador + " " + Classe.Valor;
            ParametroSelecionaFornecedor = Fornecedores.Valor != null && Fornecedores.Valor.Any() ? "Sim" : "Não";
            ParametroStatus = string.IsNullOrEmpty(Status.Valor) ? "Nenhum" : Status.Valor;
            ParametroAgrupado = Agrupado.Valor == "S" ? "Sim" : "Não";
            ParametroSelecionaProduto = !(Produtos?.Valor ?? Array.Empty<string>()).Any() ? "Não" : "Sim";
            ParametroModelo = Modelo.FiltroPreenchido() ? Modelo.Valor.ToString() : " ";
            // Stores the enum Description text, such as "Classe" or "Fornecedor". _Carregar later
            // compares against these exact strings.
            ParametroTipoOrdenacao = TipoDeOrdenacao.GetEnumDescription();
            ParametroConsiderarEstoqueEmDeposito = ConsiderarEstoqueEmDeposito.Valor == "S" ? "Sim" : "Não";
            ParametroSelecionaProdutoParaExcecao = !(ProdutosParaExcecao?.Valor ?? Array.Empty<string>()).Any() ? "Não" : "Sim";
            ParametroSelecionaDisponibilidade = !(Disponibilidades?.Valor ?? Array.Empty<int>()).Any() ? "Não" : "Sim";
            ParametroImprimirLotesBloqueados = ImprimirLotesBloqueados.Valor == "S" ? "Sim" : "Não";
            ParametroValidadeLoteInicial = ValidadeLoteInicial.Valor.ToString("dd/MM/yyyy");
            ParametroValidadeLoteFinal = ValidadeLoteFinal.Valor.ToString("dd/MM/yyyy");
            ParametroPosicaoEstoqueFimDe = DataFinal.Valor.ToString("dd/MM/yyyy");
            // The company-level lot validity switch. In _Carregar it enables lot filtering for the
            // current-stock report.
            ParametroValidadeLoteParametro = ParametroValidadeLote(dbContext, ParametrosImutaveis.OidEmpresa);
            ParametroUtilizaSaldoDaRentabilidade = UtilizaSaldoDaRentabilidade.Valor == "S" ? "Sim" : "Não";
            ParametroListaProduto = ParametroSelecionaProduto == "Não" ? "Não" : ObterCodigoOuReferenciaProdutos(dbContext);
            ParametroListaExcecao = ParametroSelecionaProdutoParaExcecao == "Não" ? "Não" : ObterCodigoOuReferenciaProdutosParaExcecao(dbContext);
            ParametroListaFornecedor = ParametroSelecionaFornecedor == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, Fornecedores);
            ParametroListaDisponibilidade = ParametroSelecionaDisponibilidade == "Não" ? "Não" : MontarListaFiltro.NomesDisponibilidadesProduto(dbContext, Disponibilidades);
        }

        /// <summary>
        /// Runs the base query, maps each row, and then applies in order: the by-date balance
        /// rebuild, merging across filiais, lot validity removal, and group-break labels. The order
        /// matters. The by-date balance must exist before merging sums QuantidadeEstoque, and the
        /// filial map must be captured before merging overwrites CodigoFilial.
        /// </summary>
        public override ResultadoOperacao<PosicaoFisicaEstoqueDataSet> _Carregar()
        {
            var sql = $"{ConsultaBase()} {ClausulaWhere()} {ClausulaOrdenacao()}";

            List<ObjetoFinal> Lista3 = ExecutarSQL
                .DictAsObject(sql, dbContext)
                .Select(row => new ObjetoFinal
                {
                    CodigoFilial = (string)row["FILIAL"],
                    NomeFilial = (string)row["NOMEFILIAL"],
                    QuantidadeEstoque = Convert.ToDecimal(row["QUANT"]),
                    Estestrate = Convert.ToDecimal(row["ESTESTRATE"]),
                    CodigoProduto = (string)row["CODPRO"],
                    Localizacao = (string)row["LOCALIZ"],
                    QuantidadeReservada = Convert.ToDecimal(row["QTDERESERV"]),
                    ClasseProduto = (string)row["CLASPROD"],
                    CodigoFornecedor = (int?)(row["CODFOR"] ?? 0),
                    CodigoInterno = (string)row["CODINTERNO"],
                    Descricao = (string)row["DESCR"],
                    Unidade = (string)row["UNID1"],
                    FatorConversao = Convert.ToDecimal(row["FACONV"]),
                    Dv = (string)row["DV"],
                    DescricaoLonga = (string)row["DESCRICAOLONGA"],
                    NomeFornecedor = (string)row["NOMEFOR"],
                    EstoqueFisico = Convert.ToDecimal(row["ESTOQUEFISICO"]),
                    EstResPedCli = Convert.ToDecimal(row["ESTRESPEDCLI"]),
                    EstoqueDepositoTerceiro = Convert.ToDecimal(row["ESTOQUEDEPOSITOTERCEIRO"]),
                    EstoqueMaximo = Convert.ToDecimal(row["ESTMAXIMO"]),
                    EstoqueMinimo = Convert.ToDecimal(row["ESTMINIMO"]),
                    PesoUnitario = row["PESOUNIT"] != null ? Convert.ToDecimal(row["PESOUNIT"]?.ToString()) : decimal.Zero,
                    Qtd2Unidade = (decimal?)row["QTDE2UNID"] == 0 ? Convert.ToDecimal(row["QUANT"]?.ToString()) : Convert.ToDecimal(row["QTDE2UNID"]),
                    LocalFisico = Agrupado.FiltroPreenchido() && Agrupado.Valor == "S" ? (string)row["LOCALFISICO"] : " ",
                    ControleValidade = Convert.ToDecimal(row["CONTROLEVALIDADE"]),
                    Remover = (string)row["REMOVER"],
                    Quebra = (string)row["QUEBRA"]
                })
                .ToList();

            // By-date path. The SQL quantity filter was skipped in ClausulaWhere, so quantities
            // are recomputed here and the condition is applied in memory.
            if (TipoRelatorio == TipoDeRelatorio.PorData)
            {
                var filtros = ((FiltrosPosicaoFisicaDeEstoque)Filtros);
                var condicao = filtros.CondicaoFiltroQuantidadeEmEstoque;

                // DTULTREN of the session filial; DateTime.MinValue when it is missing or
                // unparseable.
                DateTime dataFilial = ParametroDtultren(dbContext, ParametrosImutaveis.OidFilial);

                // The RENTABIEST figures are used only when that date is known, falls on or after
                // DataFinal, and UtilizaSaldoDaRentabilidade is "S" (case-insensitive). For
                // example, DTULTREN 31/03 with DataFinal 15/03 and the flag "S" uses RENTABIEST.
                // The same dates with the flag "N", or DTULTREN 10/03, use the invoice sums.
                var iniciarSaldo = dataFilial != DateTime.MinValue && dataFilial.Date >= DataFinal.Valor.Date;

                var utilizaRentabilidade = string.Equals(UtilizaSaldoDaRentabilidade.Valor, "S", StringComparison.OrdinalIgnoreCase);

                var ignorarEntradasSaidas = iniciarSaldo && utilizaRentabilidade;

                // Only one source is queried: the invoice entry and exit sums, or the RENTABIEST
                // rows. The other lists stay empty.
                List<SaldoRentabilidade> ListaEntradas = ignorarEntradasSaidas ? new List<SaldoRentabilidade>() : ExecutarSQL
                    .DictAsObject(SqlEntrada(DataFinal.ToSqlWhere("NF.DTCHEG")), dbContext)
                    .Select(row => new SaldoRentabilidade
                    {
                        CodigoProduto = row["CODPRO"]?.ToString(),
                        Filial = row["FILIAL"]?.ToString(),
                        SaldoInicio = Convert.ToDecimal(row["SALDOINICIO"] ?? decimal.Zero)
                    }).ToList();

                List<SaldoRentabilidade> ListaSaidas = ignorarEntradasSaidas ? new List<SaldoRentabilidade>() : ExecutarSQL
                    .DictAsObject(SqlSaida(DataFinal.ToSqlWhere("NF.DTEMIS")), dbContext)
                    .Select(row => new SaldoRentabilidade
                    {
                        CodigoProduto = row["CODPRO"]?.ToString(),
                        Filial = row["FILIAL"]?.ToString(),
                        SaldoInicio = Convert.ToDecimal(row["SALDOINICIO"] ?? decimal.Zero),
                    }).ToList();

                List<SaldoRentabilidade> ListaRentabilidade = ignorarEntradasSaidas ? ExecutarSQL
                    .DictAsObject(SqlRentabilidade(DataFinal.Valor), dbContext)
                    .Select(row => new SaldoRentabilidade
                    {
                        CodigoProduto = row["CODPRO"]?.ToString(),
                        Filial = row["FILIAL"]?.ToString(),
                        SaldoInicio = Convert.ToDecimal(row["SALDOINICIO"] ?? decimal.Zero),
                    }).ToList() : new List<SaldoRentabilidade>();

                var newLista = new List<ObjetoFinal>();
                foreach (var item in Lista3)
                {

                    // Balance per product and filial. It is either the sum of entries up to
                    // DataFinal minus the sum of exits, or the matching RENTABIEST quantities. For
                    // example, entries of 10 and 5 with an exit of 4 give 11. A product with no
                    // movement gets 0.
                    var quantidade = !ignorarEntradasSaidas ? ListaEntradas.Where(p => p.CodigoProduto == item.CodigoProduto && p.Filial == item.CodigoFilial).Sum(p => p.SaldoInicio) - ListaSaidas.Where(p => p.CodigoProduto == item.CodigoProduto && p.Filial == item.CodigoFilial).Sum(p => p.SaldoInicio) : ListaRentabilidade.Where(p => p.CodigoProduto == item.CodigoProduto && p.Filial == item.CodigoFilial).Sum(p => p.SaldoInicio);

                    // Only the six operator strings shown are matched. Any other condition value,
                    // such as an IN form, rejects every row.
                    bool entrar = (condicao == "=" && quantidade == QuantidadeEmEstoque.Valor) ||
                         (condicao == "<>" && quantidade != QuantidadeEmEstoque.Valor) ||
                         (condicao == ">=" && quantidade >= QuantidadeEmEstoque.Valor) ||
                         (condicao == ">" && quantidade > QuantidadeEmEstoque.Valor) ||
                         (condicao == "<" && quantidade < QuantidadeEmEstoque.Valor) ||
                         (condicao == "<=" && quantidade <= QuantidadeEmEstoque.Valor);

                    if (entrar)
                    {
                        // A kept row carries the recomputed balance in place of the stored
                        // quantity.
                        item.QuantidadeEstoque = quantidade;
                        newLista.Add(item);
                    }
                }
                Lista3 = newLista;

            }
            // The distinct filiais of each product, captured before grouping renames filiais to
            // "Todas". The lot check uses it to query every original filial of a merged row.
            var filiaisPorProduto = Lista3.GroupBy(p => p.CodigoProduto ?? string.Empty).ToDictionary(g => g.Key, g => g.Select(p => p.CodigoFilial).Distinct().ToList());
            // Grouping keeps the first row of each product and adds the later rows' physical,
            // reserved, third-party and total quantities into it. For example, product X with
            // EstoqueFisico 3 in filial 01 and 5 in filial 02 becomes one row with 8. Every input
            // row, including the one kept, gets CodigoFilial "Todas".
            if (Agrupado.Valor == "S")
            {
                List<ObjetoFinal> newList = new();

                foreach (var item in Lista3)
                {
                    var quantidadeFiltrada = newList.Where(p => p.CodigoProduto == item.CodigoProduto).ToList();

                    if (!quantidadeFiltrada.Any())
                    {
                        newList.Add(item);
                    }
                    else
                    {
                        foreach (var item2 in newList)
                        {
                            if (item2.CodigoProduto == item.CodigoProduto)
                            {
                                item2.EstoqueFisico = item.EstoqueFisico + item2.EstoqueFisico;
                                item2.EstResPedCli = item.EstResPedCli + item2.EstResPedCli;
                                item2.EstoqueDepositoTerceiro = item.EstoqueDepositoTerceiro + item2.EstoqueDepositoTerceiro;
                                item2.QuantidadeEstoque = item.QuantidadeEstoque + item2.QuantidadeEstoque;
                            }
                        }
                    }

                    item.CodigoFilial = "Todas";
                }

                Lista3 = newList;
            }
            // Lot validity filtering runs only for the current-stock report, when the company
            // parameter is on. It checks only products whose ControleValidade is positive.
            if (TipoRelatorio == TipoDeRelatorio.Atual && ParametroValidadeLoteParametro)
            {
                foreach (var item in Lista3)
                {
                    if (item.ControleValidade > decimal.Zero)
                    {
                        // A grouped row checks the lots of all of its original filiais; otherwise
                        // only its own filial.
                        var filiaisLote = Agrupado.Valor == "S" && filiaisPorProduto.TryGetValue(item.CodigoProduto ?? string.Empty, out var filiaisProduto) ? filiaisProduto : new List<string> { item.CodigoFilial };
                        // One lot query runs per filial per product. _FormatarString trims the
                        // values, and a null becomes a single space.
                        var lotes = filiaisLote.SelectMany(filial => ExecutarSQL.DictAsObject(_ObterLotesSql(_FormatarString(filial), _FormatarString(item.CodigoProduto)), dbContext)).Select(row => new
                        {
                            CodePro = (string)row["CODPRO"],
                            Filial = (string)row["FILIAL"],
                            Quantidade = Convert.ToDecimal(row["QUANTIDADE"]),
                            Lote = (string)row["LOTE"],
                            Validade = (DateTime)row["VALIDADE"]
                        });

                        foreach (var lote in lotes)
                        {
                            // Any single lot outside the range marks the whole product row for
                            // removal. For example, with a range of 01/01 to 31/12, a lot valid
                            // until 15/06 passes, while one dated the next 02/01 marks the row.
                            if (lote.Validade < ValidadeLoteInicial.Valor || lote.Validade > ValidadeLoteFinal.Valor)
                            {
                                item.Remover = "S";
                            }
                        }
                    }
                }
                // Removal walks backwards so that RemoveAt does not shift the indices still to be
                // visited.
                for (int i = Lista3.Count() - 1; i >= 0; i--)
                {
                    if (_FormatarString(Lista3[i].Remover) == "S")
                        Lista3.RemoveAt(i);
                }
            }
            // Compares against the Description text of the ordering enum. The SQL already sorts by
            // class, so rows of one class are contiguous. The label is set only on the first row
            // of each run and blanked on the rest. One description query runs per row.
            if (ParametroTipoOrdenacao == "Classe")
            {
                var classeAnterior = "";

                foreach (var item in Lista3)
                {
                    item.ClasseOuFornecedor = "CLASSE:";
                    // Quotes in the class code are doubled before being embedded. A missing class
                    // description gives an empty label.
                    var classe = ExecutarSQL.Dict($"SELECT DESCR FROM CLASSIFCAD WHERE clasprod = '{item.ClasseProduto?.Replace("'", "''")}'", dbContext).FirstOrDefault();
                    var classeAtual = classe != null ? classe["DESCR"]?.Trim() + " - " + item.ClasseProduto : "";

                    if (classeAtual != classeAnterior)
                    {
                        item.Quebra = classeAtual;
                        classeAnterior = classeAtual;
                    }
                    else
                    {
                        item.Quebra = "";
                    }
                }
            }
            // Same break logic for supplier ordering, keyed on "name - code". It relies on the SQL
            // sorting by NOMEFOR.
            if (ParametroTipoOrdenacao == "Fornecedor")
            {
                var fornecedorAnterior = "";

                foreach (var item in Lista3)
                {
                    item.ClasseOuFornecedor = "FORNECEDOR:";
                    var fornecedor = item.NomeFornecedor + " - " + item.CodigoFornecedor;

                    if (fornecedor != fornecedorAnterior)
                    {
                        item.Quebra = fornecedor;
                        fornecedorAnterior = fornecedor;
                    }
                    else
                    {
                        item.Quebra = "";
                    }
                }
            }

            // The processed rows become the dataset content, and the result is always a success.
            Dados = Lista3;
            return ResultadoOperacao<PosicaoFisicaEstoqueDataSet>.Sucesso(this);
        }
        #endregion

        #region Publicos

        /// <summary>
        /// Sums the SAIDALOTE quantities of each lot of one product in one filial. It counts only
        /// movements with ATUALIZADO = 1 on lots with SITUACAO = 0. Single quotes in both values
        /// are doubled before they are embedded in the SQL literal.
        /// </summary>
        public static string _ObterLotesSql(string filial, string codpro)
        {
            return $@"SELECT L.CODPRO, L.FILIAL, SUM(SL.QUANT) QUANTIDADE,L.LOTE,L.VALIDADE
                FROM LOTE L 
                INNER JOIN SAIDALOTE SL ON L.FILIAL = SL.FILIAL AND L.CODPRO = SL.CODPRO 
                AND L.LOTEINTERNO = SL.LOTEINTERNO WHERE L.FILIAL IN ('{filial?.Replace("'", "''")}')
                AND L.CODPRO = '{codpro?.Replace("'", "''")}' AND SL.ATUALIZADO = 1 
                AND L.SITUACAO = 0 
                GROUP BY L.CODPRO, L.FILIAL, L.QUANTIDADE, L.LOTE,L.VALIDADE";
        }

        /// <summary>
        /// dataFinal is a ready SQL condition, such as the output of DataFinal.ToSqlWhere on
        /// NF.DTCHEG, and not a date. Blank text adds no period limit. Each item quantity is
        /// converted by the first factor that applies: the item's own non-zero FaConv, then the
        /// factor for a match on UNID4, UNID3 or UNID2, and otherwise 1. For example, 3 units with
        /// FaConv 0 and UNIDADE equal to UNID2 with FACONV 12 add 36.
        /// </summary>
        public static string SqlEntrada(string dataFinal)
        {
            string wherePeriodo = string.IsNullOrWhiteSpace(dataFinal) ? string.Empty :
                                  $" AND {dataFinal}";

            string sql = $@"SELECT FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD,
                SUM(
                    IT.QUANT *
                    CASE
                        WHEN IT.FaConv IS NOT NULL AND IT.FaConv <> 0 THEN IT.FaConv
                        WHEN IT.UNIDADE = CP.UNID4 THEN CP.FACONV4
                        WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3
                        WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV
                        ELSE 1
                    END
                ) AS SALDOINICIO
            FROM NFENTRACAD NF, ITNFENTCAD IT, PRODUTOCAD PRD, FILIALCAD FL, COMPLEMENTOPRODUTO CP
            WHERE IT.CODPRO = PRD.CODPRO
              AND CP.CODPRO = PRD.CODPRO
              AND IT.NUMORD = NF.NUMORD
              AND NF.FILIAL = FL.FILIAL
              AND NF.ATUALIZ = 1
              AND NF.DTCANCEL IS NULL
              AND NF.EST IN ('1','3') 
              {wherePeriodo}
              AND IT.ATUAITEM = 1
              AND ASCII(ISNULL(NF.FILTRANSF, '')) < 65
            GROUP BY PRD.DESCR, FL.FILIAL, PRD.CODPRO, PRD.CLASPROD";

            return sql;
        }

        /// <summary>
        /// Exit counterpart of SqlEntrada over the output invoice tables, with the same conversion
        /// and posting rules. Callers pass a condition on NF.DTEMIS. _Carregar subtracts its sums
        /// from the entry sums.
        /// </summary>
        public static string SqlSaida(string dataFinal)
        {
            string wherePeriodo = string.IsNullOrWhiteSpace(dataFinal) ? string.Empty :
                              $" AND {dataFinal}";

            string sql = $@"SELECT FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD, 
                SUM(
                    IT.QUANT *
                    CASE
                        WHEN IT.FaConv IS NOT NULL AND IT.FaConv <> 0 THEN IT.FaConv
                        WHEN IT.UNIDADE = CP.UNID4 THEN CP.FACONV4
                        WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3
                        WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV
                        ELSE 1
                    END
                ) AS SALDOINICIO
            FROM NFSAIDACAD NF, ITNFSAICAD IT, PRODUTOCAD PRD, FILIALCAD FL, COMPLEMENTOPRODUTO CP
            WHERE IT.CODPRO = PRD.CODPRO 
              AND CP.CODPRO = PRD.CODPRO
              AND IT.NUMORD = NF.NUMORD 
              AND NF.FILIAL = FL.FILIAL 
              AND NF.ATUALIZ = 1 
              AND NF.DTCANCEL IS NULL 
              AND NF.EST IN ('1','3') 
              {wherePeriodo}
              AND IT.ATUAITEM = 1
              AND ASCII(ISNULL(NF.FILTRANSF, '')) < 65
            GROUP BY FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD";

            return sql;
        }

        /// <summary>
        /// Builds the SELECT and joins over ITEMFILEST, one row per product per filial. As a side
        /// effect it sets ParametroExibirColunaCodigoProduto: when the company stock movement key
        /// is "C", the CODINTERNO column carries PD.CODPRO instead.
        /// </summary>
        public string ConsultaBase()
        {
            var parametroChaveMovimentacaoEstoque = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);
            ParametroExibirColunaCodigoProduto = parametroChaveMovimentacaoEstoque == "C";

            // REMOVER starts as 'N' and QUEBRA as '-/-'; _Carregar overwrites both later.
            // ESTOQUEFISICO is QUANT minus QTDERESERV. For example, 10 with 3 reserved gives 7.
            // The ITEMDEPEST join and QUANTDEP column are added only when the availability filter
            // is filled; otherwise QUANTDEP is the constant 0.
            var sqlBase = $@"SELECT  'N' REMOVER,
                         IT.FILIAL,
                         IT.QUANT,
                         IT.ESTESTRATE, 
                         IT.CODPRO,
                         IT.LOCALIZ,
                         IT.QTDERESERV,
                         IT.ESTMAXIMO,
                         IT.ESTMINIMO,
                         IT.CONTROLEVALIDADE,
                         PD.CLASPROD,
                         PD.CODFOR, {(ParametroExibirColunaCodigoProduto ? "PD.CODPRO AS CODINTERNO, " : "PD.CODINTERNO, ")}PD.DESCR,
                         PD.UNID1,
                         PD.FACONV,
                         PD.DV,
                         PD.PESOUNIT,
                         CP.DESCRICAOLONGA,
                         FC.NOME AS NOMEFILIAL,
                         FO.NOME AS NOMEFOR, {(Disponibilidades.FiltroPreenchido() ? "ID.QUANT AS QUANTDEP," : "0 AS QUANTDEP,")} (IT.QUANT - IT.QTDERESERV) AS ESTOQUEFISICO,
               IT.QTDERESERV AS ESTRESPEDCLI,
               CASE WHEN PD.FACONV > 0
                    THEN IT.QUANT / PD.FACONV
                    ELSE 0
               END AS QTDE2UNID,
               (SELECT SUM(QUANT)
                FROM ITEMDEPEST
                WHERE CODPRO = PD.CODPRO
                  AND FILIAL = IT.FILIAL) AS ESTOQUEDEPOSITOTERCEIRO, TL.DESCR as LOCALFISICO,'-/-' as QUEBRA 
          FROM ITEMFILEST IT
          JOIN PRODUTOCAD PD ON PD.CODPRO = IT.CODPRO
          JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = IT.CODPRO
          JOIN FILIALCAD FC ON IT.FILIAL = FC.FILIAL
          LEFT JOIN TABLOCACAD TL ON IT.LOCALIZ = TL.CLASLOC
          LEFT JOIN FORNECECAD FO ON FO.OID = PD.CODFOR {(Disponibilidades.FiltroPreenchido() ? "LEFT JOIN ITEMDEPEST ID ON PD.CODPRO = ID.CODPRO AND ID.FILIAL = IT.FILIAL " : "")}";

            return sqlBase;
        }

        /// <summary>
        /// Joins every condition with AND. An explicit filial filters on IT.FILIAL. Without one,
        /// the query is limited to the filiais the user is authorised for, and an empty
        /// authorisation list adds no filial condition. The quantity condition is applied in SQL
        /// only for the current-stock report.
        /// </summary>
        private string ClausulaWhere()
        {
            bool utilizarDescricaoLongaDosProdutos = ParametroUtilizarDescricaoLongaProdutos(dbContext, ParametrosImutaveis.OidEmpresa);

            List<string> wheres = new List<string>();
            if (utilizarDescricaoLongaDosProdutos)
            {
                // Added only when the company uses long product descriptions; it repeats the
                // condition of the COMPLEMENTOPRODUTO join.
                wheres.Add("PD.CODPRO = CP.CODPRO");
            }

            if (FiltroDefinido(Filial))
            {
                wheres.Add(Filial.ToSqlWhere("IT.FILIAL"));
            }
            else
            {

                var filiaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario().Executar(ParametrosImutaveis.OidUsuario, dbContext);

                if (filiaisAutorizadas.Resultado.Filiais.Any())
                {
                    wheres.Add(SqlHelper.ToSqlWhereIn("FC.OID", filiaisAutorizadas.Resultado.Filiais.Select(f => f.Oid).ToArray()) ?? "");
                }
            }

            if (TipoRelatorio == TipoDeRelatorio.Atual && QuantidadeEmEstoque.FiltroPreenchido())
            {
                wheres.Add(QuantidadeEmEstoque.ToSqlWhere("IT.QUANT"));
            }

            if (Classe.FiltroPreenchido())
            {
                wheres.Add(Classe.ToSqlWhere("PD.CLASPROD"));
            }

            if (Fornecedores.FiltroPreenchido())
            {
                wheres.Add(Fornecedores.ToSqlWhere("PD.CODFOR")); 
            }

            if (Status.FiltroPreenchido())
            {
                wheres.Add(Status.ToSqlWhere("PD.STATUS"));
            }

            if (Produtos.FiltroPreenchido())
            {
                wheres.Add(Produtos.ToSqlWhere("PD.CODPRO"));
            }

            if (Disponibilidades.FiltroPreenchido())
            {
                wheres.Add(Disponibilidades.ToSqlWhere("PD.DISPONIBILIDADE"));
            }

            if (ProdutosParaExcecao.FiltroPreenchido())
            {
                wheres.Add(ProdutosParaExcecao.ToSqlWhere("PD.CODPRO"));
            }

            return "WHERE " + string.Join(" AND ", wheres);
        }

        /// <summary>
        /// The secondary sort key comes from the filial's CHAVE2PROD parameter, compared with the
        /// OidChave2Prod enum members: description, code or internal reference. Any other value
        /// falls back to PD.CODPRO. For example, Classe ordering with the code key gives "ORDER BY
        /// PD.CLASPROD, PD.CODPRO, IT.FILIAL". Codigo and Referencia ignore the secondary key, and
        /// an unknown ordering yields no ORDER BY.
        /// </summary>
        private string ClausulaOrdenacao()
        {

            int parametroChave2Prod = ParametroChave2Prod(dbContext, ParametrosImutaveis.OidFilial).ToInt32();

            string campoParametroChavePosFisica = parametroChave2Prod switch
            {
                (int)TipoOrdenacaoPosicaoFisicaEstoque.OidChave2ProdAlfabetica => "UPPER(PD.DESCR)",
                (int)TipoOrdenacaoPosicaoFisicaEstoque.OidChave2ProdCodigo => "PD.CODPRO",
                (int)TipoOrdenacaoPosicaoFisicaEstoque.OidChave2ProdReferencia => "PD.CODINTERNO",
                _ => string.Empty,
            };

            var orderBy = campoParametroChavePosFisica;
            orderBy = string.IsNullOrEmpty(orderBy) ? "PD.CODPRO " : orderBy;

            var clausula = TipoDeOrdenacao switch
            {
                TipoOrdenacaoPosicaoFisicaEstoque.Alfabetica => $" ORDER BY PD.DESCR, {orderBy}, IT.FILIAL ",
                TipoOrdenacaoPosicaoFisicaEstoque.Classe => $" ORDER BY PD.CLASPROD, {orderBy}, IT.FILIAL ",
                TipoOrdenacaoPosicaoFisicaEstoque.Fornecedor => $" ORDER BY NOMEFOR, {orderBy}, IT.FILIAL ",
                TipoOrdenacaoPosicaoFisicaEstoque.Codigo => $" ORDER BY PD.CODPRO, IT.FILIAL ",
                TipoOrdenacaoPosicaoFisicaEstoque.Referencia => $" ORDER BY PD.CODINTERNO, IT.FILIAL ",
                _ => string.Empty,
            };

            return clausula;
        }


        /// <summary>
        /// Display text for the selected products. Key "R" resolves internal references through
        /// MontarListaFiltro. Any other key lists the codes sorted on a clone, so the filter's own
        /// array keeps its order. For example, ["B","A"] gives "A, B".
        /// </summary>
        private string ObterCodigoOuReferenciaProdutos(EnterpriseDBContext dbContext)
        {
            if (!Produtos.FiltroPreenchido()) return string.Empty;

            string valorCodigo = string.Empty;
            string tipoCodigoProduto = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);
            if (tipoCodigoProduto == "R") //Referencia
            {
                valorCodigo = MontarListaFiltro.CodigosInternosProdutos(dbContext, Produtos);
            }
            else //Codigo
            {
                var arrayProdutos = ((string[])Produtos.Valor.Clone());
                Array.Sort(arrayProdutos);
                valorCodigo = string.Join(", ", arrayProdutos);
            }
            return valorCodigo;
        }

        /// <summary>
        /// Same as ObterCodigoOuReferenciaProdutos, but for the product exception list.
        /// </summary>
        private string ObterCodigoOuReferenciaProdutosParaExcecao(EnterpriseDBContext dbContext)
        {
            if (!ProdutosParaExcecao.FiltroPreenchido()) return string.Empty;

            string valorCodigo = string.Empty;
            string tipoCodigoProduto = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);
            if (tipoCodigoProduto == "R") //Referencia
            {
                valorCodigo = MontarListaFiltro.CodigosInternosProdutos(dbContext, ProdutosParaExcecao);
            }
            else //Codigo
            {
                var arrayProdutos = ((string[])ProdutosParaExcecao.Valor.Clone());
                Array.Sort(arrayProdutos);
                valorCodigo = string.Join(", ", arrayProdutos);
            }
            return valorCodigo;
        }

        /// <summary>
        /// For each filial and product, picks the RENTABIEST row with the latest DATAPROC on or
        /// before DataFinal; DataFinal is formatted yyyy/MM/dd for the comparison. QUANTATU is
        /// returned as SALDOINICIO. A filled filial filter restricts the rows to that filial.
        /// </summary>
        private string SqlRentabilidade(DateTime dataFinal)
        {
            string dataThreshold = dataFinal.ToString("yyyy/MM/dd");

            string sql = @"SELECT FL.FILIAL, FL.CODPRO, PRD.DESCR, PRD.CLASPROD, FL.QUANTATU AS SALDOINICIO
                 FROM RENTABIEST FL, PRODUTOCAD PRD
                 WHERE FL.CODPRO = PRD.CODPRO ";

            sql += Filial.FiltroPreenchido() ? " and FL.FILIAL = '" + Filial.Valor?.Replace("'", "''") + "' " : " ";

            sql += @" AND FL.DATAPROC = (SELECT MAX(DATAPROC) FROM RENTABIEST WHERE FILIAL = FL.FILIAL AND CODPRO = FL.CODPRO AND DATAPROC <= '" + dataThreshold + @"')
                 ORDER BY FL.DATAPROC DESC";

            return sql;
        }
        #endregion

        #region Privados

        /// <summary>
        /// Trims strings. Any non-string value, null included, becomes a single space, which is why
        /// the removal check compares against "S" after trimming.
        /// </summary>
        private static string _FormatarString(object valor)
        {
            return valor as string is string str ? str.Trim() : " ";
        }

        /// <summary>
        /// Filial-level parameter read by ClausulaOrdenacao. A missing result or value returns an
        /// empty string, which ends up in the PD.CODPRO fallback.
        /// </summary>
        private string ParametroChave2Prod(EnterpriseDBContext dbContext, int oidItem)
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.ControleDeEstoque.Filial.CHAVE2PROD,
                OidItem = oidItem
            };

            ResultadoOperacao<ObterParametroOutput> valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true);

            if (valorParametro == null || valorParametro.Resultado == null || valorParametro.Resultado.Valor == null)
            {
                return string.Empty;
            }

            return valorParametro.Resultado.Valor;
        }

        /// <summary>
        /// Parses the parameter as dd/MM/yyyy with the invariant culture. An empty or unparseable
        /// value returns default(DateTime), which _Carregar treats as no known date.
        /// </summary>
        private DateTime ParametroDtultren(EnterpriseDBContext dbContext, int oidItem)
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComercial.Filial.DTULTREN,
                OidItem = oidItem
            };

            var valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true).Resultado.Valor;

            if (!string.IsNullOrEmpty(valorParametro))
            {
                if (DateTime.TryParseExact(valorParametro, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                {
                    return parsedDate;
                }
                else
                {
                    return default;
                }
            }

            return default;

        }

        /// <summary>
        /// True only for the exact value "S"; a missing parameter counts as false.
        /// </summary>
        private bool ParametroUtilizarDescricaoLongaProdutos(EnterpriseDBContext dbContext, int oidItem)
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
                OidItem = oidItem
            };

            ResultadoOperacao<ObterParametroOutput> valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true);

            if (valorParametro == null || valorParametro.Resultado == null || valorParametro.Resultado.Valor == null)
            {
                return false;
            }

            return valorParametro.Resultado.Valor == "S";
        }

        /// <summary>
        /// Company switch for lot validity control: true only for "S", and false when missing.
        /// </summary>
        private bool ParametroValidadeLote(EnterpriseDBContext dbContext, int oidItem)
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.SistemaVendas.Empresa.CONTROLE_VALIDADE_PRODUTOS,
                OidItem = oidItem
            };

            ResultadoOperacao<ObterParametroOutput> valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true);

            if (valorParametro == null || valorParametro.Resultado == null || valorParametro.Resultado.Valor == null)
            {
                return false;
            }

            return valorParametro.Resultado.Valor == "S";
        }

        /// <summary>
        /// Returns the raw key. "C" and "R" are the values this class tests; anything else, or a
        /// missing value (empty string), follows the code path.
        /// </summary>
        private string ParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = oidEmpresa
            };

            ResultadoOperacao<ObterParametroOutput> valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true);

            if (valorParametro == null || valorParametro.Resultado == null || valorParametro.Resultado.Valor == null)
            {
                return string.Empty;
            }

            return valorParametro.Resultado.Valor;
        }

        /// <summary>
        /// Reads the parameter at most once per instance. A missing value is cached as an empty
        /// string, so validation and filter setup share one lookup.
        /// </summary>
        private string ObterEstruturaClasseProduto(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            if (_estruturaClasseProduto == null)
            {
                var parametroInput = new ObterParametroInput
                {
                    NomeInterno = Parametros.NucleoComercial.Empresa.ESTR_CLASSEPRODUTO,
                    OidItem = oidEmpresa,
                };
                var valorParametro = new ObterParametros().Executar(parametroInput, dbContext, true);

                _estruturaClasseProduto = valorParametro?.Resultado?.Valor ?? string.Empty;
            }

            return _estruturaClasseProduto;
        }

        #endregion

        #region records
        /// <summary>
        /// Input shape expected in Filtros. Flag fields such as Agrupado,
        /// ConsiderarEstoqueEmDeposito and UtilizaSaldoDaRentabilidade are compared against "S".
        /// Dates left at default count as not given for DataFinal validation.
        /// </summary>
        public record FiltrosPosicaoFisicaDeEstoque
        {
            public string CodigoFilial { get; set; }
            public string CondicaoFiltroQuantidadeEmEstoque { get; set; }
            public decimal QuantidadeEmEstoque { get; set; }
            public string CondicaoFiltroClasse { get; set; }
            public string Classe { get; set; }
            public string CodigoStatus { get; set; }
            public string Agrupado { get; set; }
            public int Modelo { get; set; }
            public TipoOrdenacaoPosicaoFisicaEstoque TipoDeOrdenacao { get; set; }
            public string ConsiderarEstoqueEmDeposito { get; set; }
            public int[] Disponibilidades { get; set; }
            public string ImprimirLotesBloqueados { get; set; }
            public DateTime ValidadeLoteInicial { get; set; }
            public DateTime ValidadeLoteFinal { get; set; }
            public DateTime DataFinal { get; set; }
            public string UtilizaSaldoDaRentabilidade { get; set; }
            public string[] ListaCodigoProduto { get; set; }
            public string[] ListaCodigoProdutoParaExcecao { get; set; }
            public int[] ListaOidFornecedor { get; set; }
        }
        #endregion

        #region Enums
        /// <summary>
        /// Selects the processing path: Atual filters quantity in SQL and may apply lot checks,
        /// while PorData rebuilds balances up to DataFinal.
        /// </summary>
        public enum TipoDeRelatorio
        {
            [System.ComponentModel.Description("Atual")]
            Atual = 1,
            [System.ComponentModel.Description("Por Data")]
            PorData = 2,
        }

        /// <summary>
        /// Values 1 to 5 are the user's ordering choices. Their Description texts are compared by
        /// string in _Carregar, so renaming them changes behaviour there. The OidChave2Prod members
        /// are matched against the CHAVE2PROD parameter value in ClausulaOrdenacao, not chosen by
        /// the user.
        /// </summary>
        public enum TipoOrdenacaoPosicaoFisicaEstoque
        {
            [System.ComponentModel.Description("Alfabética")]
            Alfabetica = 1,
            [System.ComponentModel.Description("Classe")]
            Classe = 2,
            [System.ComponentModel.Description("Fornecedor")]
            Fornecedor = 3,
            [System.ComponentModel.Description("Código")]
            Codigo = 4,
            [System.ComponentModel.Description("Referência")]
            Referencia = 5,
            OidChave2ProdAlfabetica = 19926,
            OidChave2ProdCodigo = 19930,
            OidChave2ProdReferencia = 19934,
        }
        #endregion
    }
}
