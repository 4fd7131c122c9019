/*
 * Builds the rows of report R001A: one row per item of an outgoing invoice, joined with customer,
 * product, branch, operation type and invoice complement data. _ExecutarValidacoes checks the raw
 * FiltrosRelatorioR001A input, and _InicializaFiltros wraps each input value in a typed filter
 * object. _InicializaParametros turns those filters into display strings for the report header.
 * _Carregar joins ConsultaBase, the WHERE text from ClausulaWhere and ClausulaOrdenacao, maps
 * every returned row into ObjetoRelNotaSaidaEmitidaCompleto and stores the list in Dados. The
 * filter properties are shared state: _InicializaParametros and _Carregar dereference them without
 * null checks, so _InicializaFiltros must run before either of them.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Faturamento
{
    [Relatorio("R001A")]
    public class NotasFiscaisEmitidasCompletoDataSet : Dataset<NotasFiscaisEmitidasCompletoDataSet>
    {
        #region Variáveis

        /// <summary>
        /// Inner joins drop any invoice without items, without a FILIALCAD branch or a TPO_R match
        /// on HIERARQUIANUMERO, and drop any item whose product has no COMPLEMENTOPRODUTO row. The
        /// left joins keep rows that lack a customer ITEM, PRODUTOCAD or COMPLNFFAT row, with NULL
        /// in those columns. PRECOTOTAL is per item, e.g. QUANT 3 and PRECO 12.50 give 37.50.
        /// VALICMS adds the five invoice ICMS columns.
        /// </summary>
        private const string ConsultaBase = @"SELECT NF.NUMORD, NF.FILIAL, NF.DTEMIS, NF.NUMNOTA, NF.SERIE, NF.VALCONTAB, 
                      NF.CFO, NF.NUMPED, NF.CODVEND, NF.CODTRAN, NF.TPO, NF.CODCLIE, 
                      ITE.NOME NOMECLI, IT.CODPRO, IT.QUANT, PC.UNID1, PC.DESCR, CP.DESCRICAOLONGA,
                      IT.CT, IT.ALIQICMS, IT.PRECO, (IT.QUANT * IT.PRECO) AS PRECOTOTAL, 
                      IT.VALDESC, IT.ALIQIPI, IT.CFO AS CFO_ITEM, NF.LOCALPORTA,
                      (NF.VALICM + NF.VALICM2 + NF.VALICM3 + NF.VALICM4 + NF.VALICM5) AS VALICMS, 
                      NF.DESCONTO, NF.VALISS, NF.VALCONTAB AS VALORTOTAL, NF.VALFRETE, CF.RAZSOC, 
                      NF.VALSEGURO, NF.VALENTRAD, NF.VALIPI, NF.COMISSAO, TPO.NOME AS NOMETPO
               FROM NFSAIDACAD NF
               JOIN ITNFSAICAD IT ON IT.NUMORD = NF.NUMORD
               JOIN FILIALCAD FI ON NF.FILIAL = FI.FILIAL
               JOIN TPO_R TPO ON TPO.HIERARQUIANUMERO = NF.TPO
               JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = IT.CODPRO
               LEFT JOIN ITEM ITE ON NF.CODCLIE = ITE.OID
               LEFT JOIN PRODUTOCAD PC ON IT.CODPRO = PC.CODPRO 
               LEFT JOIN COMPLNFFAT CF ON NF.NUMORD = CF.NUMORD ";

        /// <summary>
        /// IT.NUMORD equals NF.NUMORD through the join, so all items of one invoice come out next
        /// to each other.
        /// </summary>
        private const string ClausulaOrdenacao = " ORDER BY IT.NUMORD, NF.NUMNOTA, NF.SERIE, NF.FILIAL ";

        #endregion Variáveis

        #region Construtores

        /// <summary>
        /// tipoRelatorio only changes the invoice-status conditions that open the WHERE clause, and
        /// it defaults to Emitidas.
        /// </summary>
        public NotasFiscaisEmitidasCompletoDataSet(EnterpriseDBContext dbContext,
                                       FiltrosRelatorioR001A filtros,
                                       ParametrosImutaveis parametrosImutaveis,
                                       TipoDeRelatorio tipoRelatorio = TipoDeRelatorio.Emitidas)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            TipoRelatorio = tipoRelatorio;
            CodigoMenuAcesso = "9";
        }

        #endregion Construtores

        #region Filtros

        /// <summary>
        /// These filters stay null until _InicializaFiltros runs. ClausulaWhere tests them with ?.
        /// and skips null ones, but _InicializaParametros and _Carregar do not.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataEmissaoInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataEmissaoFinal { get; set; }
        public FiltroIn<int[]> ListaDeDestinatarios { get; set; }
        public Filtro<string> Vendedor { get; set; }
        public Filtro<string> Transportadora { get; set; }
        public FiltroIn<int[]> Tpo { get; set; }
        public Filtro<int> LocalPortador { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataConfirmacaoDeCargaInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataConfirmacaoDeCargaFinal { get; set; }
        /// <summary>
        /// Paginar only feeds ParamPaginar. ImprimirDescricaoLonga only picks the product
        /// description column in _Carregar. Neither one adds an SQL condition.
        /// </summary>
        public FiltroIgual<string> Paginar { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        #endregion Filtros

        #region Auxiliares

        /// <summary>
        /// Selects the status conditions in ClausulaWhere. A value outside the three handled cases
        /// leaves that first condition as an empty string.
        /// </summary>
        public TipoDeRelatorio TipoRelatorio { get; set; }

        #endregion Auxiliares

        #region Parâmetros

        /// <summary>
        /// Header texts built by _InicializaParametros. They use "Sim"/"Não", "Todas", a code, or a
        /// period with blanks for a missing end.
        /// </summary>
        [Parametro] public string ParamSelecionouFilial { get; set; }
        [Parametro] public string ParamSelecionouDestinatario { get; set; }
        [Parametro] public string ParamSelecionouVendedor { get; set; }
        [Parametro] public string ParamSelecionouTransportadora { get; set; }
        [Parametro] public string ParamSelecionouTpo { get; set; }
        [Parametro] public string ParamSelecionouPortador { get; set; }
        [Parametro] public string ParamPaginar { get; set; }
        [Parametro] public string ParametroPeriodoDataEmissao { get; set; }
        [Parametro] public string ParametroPeriodoDataConfirmacao { get; set; }
        [Parametro] public string ParametroImprimirDescricaoLonga { get; set; }
        [Parametro] public string ParametroListaDeDestinatarios { get; set; }
        [Parametro] public string ParametroListaDeTpos { get; set; }

        #endregion Parâmetros

        #region Métodos Auxiliares
        /// <summary>
        /// Returns false and sets erroSistema when the input is unusable. At least one of the four
        /// dates must be set, or the first customer id in ListaDeDestinatarios must be greater than
        /// 7. Only element [0] is checked, so with no dates [20, 5] passes while [5, 20] fails.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;

            // The explicit cast throws InvalidCastException if Filtros holds any other type.
            var resultadoValidacao = new PipelineValidacoes<FiltrosRelatorioR001A>((FiltrosRelatorioR001A)Filtros)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.DataEmissaoInicial.HasValue 
                        || p.DataEmissaoFinal.HasValue 
                        || p.DataConfirmacaoDeCargaInicial.HasValue 
                        || p.DataConfirmacaoDeCargaFinal.HasValue
                        || (p.ListaDeDestinatarios != null
                        && p.ListaDeDestinatarios.Count() > 0
                        && p.ListaDeDestinatarios[0] > 7),
                        "Informe pelo menos uma data de filtro ou um cliente.").Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The error always carries code E000A. The pipeline message replaces the %mensagem
                // placeholder in the text returned by ObterMensagemErro.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                };
            }

            return resultadoValidacao.DadosValidos;
        }

        /// <summary>
        /// Copies each raw input into a filter object. Vendedor, Transportadora and LocalPortador
        /// also take the condition chosen in the input. Both FiltroIn filters receive dbContext.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosRelatorioR001A)Filtros;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            DataEmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataEmissaoInicial);
            DataEmissaoFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataEmissaoFinal);
            ListaDeDestinatarios = new FiltroIn<int[]>(filtros.ListaDeDestinatarios, dbContext);
            Vendedor = new Filtro<string>(filtros.CondicaoVendedor, filtros.Vendedor);
            Transportadora = new Filtro<string>(filtros.CondicaoTransportadora, filtros.Transportadora);
            Tpo = new FiltroIn<int[]>(filtros.Tpo, dbContext);
            LocalPortador = new Filtro<int>(filtros.CondicaoLocalPortador, filtros.LocalPortador);
            DataConfirmacaoDeCargaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataConfirmacaoDeCargaInicial);
            DataConfirmacaoDeCargaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataConfirmacaoDeCargaFinal);
            Paginar = new FiltroIgual<string>(filtros.Paginar);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        }

        protected override void _InicializaParametros()
        {
            // With no branch filled, the header shows "Todas" instead of a code.
            ParamSelecionouFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Todas";


            // Four cases cover the two emission dates. If only the start is set, the text is
            // "dd/MM/yyyy até __/__/____", and an underscore mask stands in for each missing date.
            if (FiltroDefinido(DataEmissaoInicial) && FiltroDefinido(DataEmissaoFinal))
            {
                ParametroPeriodoDataEmissao = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataEmissaoInicial))
            {
                ParametroPeriodoDataEmissao = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataEmissaoFinal))
            {
                ParametroPeriodoDataEmissao = $"__/__/____ até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodoDataEmissao = "__/__/____ até __/__/____";
            }

            // A customer or TPO list counts as selected only when it is filled and has at least
            // one element.
            ParamSelecionouDestinatario = ListaDeDestinatarios.FiltroPreenchido() && ListaDeDestinatarios.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouVendedor = Vendedor.FiltroPreenchido() ? Vendedor.Valor : "Não";
            ParamSelecionouTransportadora = Transportadora.FiltroPreenchido() ? Transportadora.Valor : "Não";
            ParamSelecionouTpo = Tpo.FiltroPreenchido() && Tpo.Valor.Any() ? "Sim" : "Não";
            // A portador of 0 shows "Não". Any other filled value is shown as a number, including
            // 1 to 7, although ClausulaWhere adds a condition only for values above 7.
            ParamSelecionouPortador = LocalPortador.FiltroPreenchido() && LocalPortador.Valor != 0 ? LocalPortador.Valor.ToString() : "Não";

            if (FiltroDefinido(DataConfirmacaoDeCargaInicial) && FiltroDefinido(DataConfirmacaoDeCargaFinal))
            {
                ParametroPeriodoDataConfirmacao = $"{DataConfirmacaoDeCargaInicial.Valor:dd/MM/yyyy} até {DataConfirmacaoDeCargaFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataConfirmacaoDeCargaInicial))
            {
                ParametroPeriodoDataConfirmacao = $"{DataConfirmacaoDeCargaInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataConfirmacaoDeCargaFinal))
            {
                ParametroPeriodoDataConfirmacao = $"__/__/____ até {DataConfirmacaoDeCargaFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodoDataConfirmacao = "__/__/____ até __/__/____";
            }

            // Only the exact value "S" turns these options on. Any other value, or an empty
            // filter, shows "Não".
            ParamPaginar = Paginar.FiltroPreenchido() && Paginar.Valor == "S" ? "Sim" : "Não";
            ParametroImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // The customer and TPO names are read from the database only when a list was selected.
            // Otherwise the header gets "Não" and no query runs.
            ParametroListaDeDestinatarios = ParamSelecionouDestinatario == "Não" ? "Não" : MontarListaFiltro.NomesClientes(dbContext, ListaDeDestinatarios);
            ParametroListaDeTpos = ParamSelecionouTpo == "Não" ? "Não" : MontarListaFiltro.NomesTpOs(dbContext, Tpo);
        }

        /// <summary>
        /// Builds the full SQL, runs it through ExecutarSQL.DictAsObject, and projects each row
        /// dictionary into ObjetoRelNotaSaidaEmitidaCompleto. It always returns success; errors
        /// from the query or from conversions propagate as exceptions.
        /// </summary>
        public override ResultadoOperacao<NotasFiscaisEmitidasCompletoDataSet> _Carregar()
        {
            var sql = $"{ConsultaBase} {ClausulaWhere()} {ClausulaOrdenacao}";

            // Mapping rules: the (int?) casts need a boxed int or null and give 0 for null.
            // DataEmissao is null when DTEMIS converts to an empty string. Text columns are
            // trimmed. NomeCliente uses RAZSOC from COMPLNFFAT when CODCLIE is not an integer or
            // is 7 or less, e.g. "3", and uses NOMECLI from ITEM for "120". DescricaoProduto takes
            // DESCRICAOLONGA only when ImprimirDescricaoLonga is "S".
            var result = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select((row) => new ObjetoRelNotaSaidaEmitidaCompleto
                {
                    NumeroOrdem = (int?)row["NUMORD"] ?? 0,
                    NumeroNota = row["NUMNOTA"]?.ToString()?.Trim(),
                    Serie = row["SERIE"]?.ToString()?.Trim() ?? "",
                    DataEmissao = !string.IsNullOrEmpty(row["DTEMIS"]?.ToString()) ? Convert.ToDateTime(row["DTEMIS"]) : default(DateTime?),
                    Filial = string.IsNullOrEmpty(row["FILIAL"]?.ToString()) ? "" : row["FILIAL"]?.ToString(),
                    NumeroTpo = row["TPO"]?.ToString()?.Trim(),
                    ValorContabil = Convert.ToDecimal(row["VALCONTAB"]),
                    ValorIcms = Convert.ToDecimal(row["VALICMS"]),
                    ValorIpi = Convert.ToDecimal(row["VALIPI"]),
                    ValorIss = Convert.ToDecimal(row["VALISS"]),
                    ValorFrete = Convert.ToDecimal(row["VALFRETE"]),
                    ValorSeguro = Convert.ToDecimal(row["VALSEGURO"]),
                    CodigoVendedor = row["CODVEND"] != null ? row["CODVEND"]?.ToString()?.Trim() : "",
                    NumeroPedido = (int?)row["NUMPED"] ?? 0,
                    ValorEntrada = Convert.ToDecimal(row["VALENTRAD"]),
                    CodigoTransportadora = row["CODTRAN"]?.ToString()?.Trim(),
                    Desconto = Convert.ToDecimal(row["DESCONTO"]),
                    Comissao = Convert.ToDecimal(row["COMISSAO"]),
                    CodigoProduto = row["CODPRO"]?.ToString()?.Trim(),
                    Quantidade = Convert.ToDecimal(row["QUANT"]),
                    Unidade = row["UNID1"] == null ? "" : row["UNID1"]?.ToString()?.Trim(),
                    Preco = Convert.ToDecimal(row["PRECO"]),
                    AliquotaIcms = Convert.ToDecimal(row["ALIQICMS"]),
                    Ct = row["CT"]?.ToString()?.Trim(),
                    ValorDesconto = Convert.ToDecimal(row["VALDESC"]),
                    AliquotaIpi = Convert.ToDecimal(row["ALIQIPI"]),
                    NomeCliente = !int.TryParse(row["CODCLIE"]?.ToString(), out int codigoCliente) || codigoCliente <= 7 ? row["RAZSOC"]?.ToString()?.Trim() ?? "" : row["NOMECLI"]?.ToString()?.Trim() ?? "",
                    DescricaoProduto = ImprimirDescricaoLonga.Valor == "S" ? row["DESCRICAOLONGA"]?.ToString()?.Trim() : row["DESCR"]?.ToString()?.Trim(),
                    PrecoTotal = Convert.ToDecimal(row["PRECOTOTAL"]),
                    ValorTotalNF = Convert.ToDecimal(row["VALORTOTAL"]),
                    DescricaoTpo = row["NOMETPO"]?.ToString()?.Trim(),
                    Cfop = row["CFO_ITEM"]?.ToString()?.Trim()
                }).ToList();

            // Replaces any earlier Dados with the freshly mapped list.
            Dados = result;

            return ResultadoOperacao<NotasFiscaisEmitidasCompletoDataSet>.Sucesso(this);
        }

        #endregion Métodos Auxiliares

        #region ClausulaWhere

        /// <summary>
        /// Starts the condition list with the status block for TipoRelatorio. It then adds one term
        /// for each filled filter and joins them all with AND after "WHERE". For example, Emitidas
        /// plus a branch gives the four status checks AND the NF.FILIAL condition.
        /// </summary>
        private string ClausulaWhere()
        {
            string clausulaEspecifica = string.Empty;

            switch (TipoRelatorio)
            {
                // Emitidas and AEmitir differ only in FLAGEMIT: 1 here and 0 below. Both require
                // FAT = 1, ATUALIZ = 1 and no cancellation date.
                case TipoDeRelatorio.Emitidas:
                    clausulaEspecifica = @" NF.FAT = 1
                             AND NF.FLAGEMIT = 1
                             AND NF.DTCANCEL IS NULL
                             AND NF.ATUALIZ = 1 ";
                    break;

                case TipoDeRelatorio.AEmitir:
                    clausulaEspecifica = @" NF.FAT = 1
                              AND NF.FLAGEMIT = 0
                              AND NF.DTCANCEL IS NULL
                              AND NF.ATUALIZ = 1 ";
                    break;

                // This case does not test FAT, and it requires FLAGEMIT = 0 and ATUALIZ = 0. The
                // NOT excludes a row only when both its series and its model are listed, so series
                // NFC with model 55 stays. Invoices with a positive NUMEROPROTOCOLOINUTILIZACAO in
                // COMPLEMENTONFSAIDA are dropped.
                case TipoDeRelatorio.NaoConfirmadas:
                    clausulaEspecifica = @" NOT (NF.SERIE IN ('NFC','SAT') AND NF.MODELONF IN ('65','59'))
                               AND NF.FLAGEMIT = 0
                               AND NF.DTCANCEL IS NULL
                               AND NF.ATUALIZ = 0
                               AND NOT EXISTS(SELECT 1
                                              FROM COMPLEMENTONFSAIDA CN
                                              WHERE CN.NUMORD = NF.NUMORD
                                              AND CN.NUMEROPROTOCOLOINUTILIZACAO > 0) ";
                    break;
            }

            List<string> condicoesWhere = new()
            {
                clausulaEspecifica
            };

            if (CodigoFilial?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(CodigoFilial.ToSqlWhere("NF.FILIAL"));
            }

            if (DataEmissaoInicial?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(DataEmissaoInicial.ToSqlWhere("NF.DTEMIS"));
            }

            if (DataEmissaoFinal?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(DataEmissaoFinal.ToSqlWhere("NF.DTEMIS"));
            }

            if (ListaDeDestinatarios?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(ListaDeDestinatarios.ToSqlWhere("NF.CODCLIE"));
            }

            if (Vendedor?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(Vendedor.ToSqlWhere("NF.CODVEND"));
            }

            if (Transportadora?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(Transportadora.ToSqlWhere("NF.CODTRAN"));
            }

            // The TPO list is matched against TPO_R.OID, while the join links invoices through
            // HIERARQUIANUMERO. The selected values must therefore be OIDs.
            if (Tpo?.FiltroPreenchido() ?? false)
            {
                condicoesWhere.Add(Tpo.ToSqlWhere("TPO.OID"));
            }

            // Portador values of 7 or less add no condition, even when the filter is filled.
            if ((LocalPortador?.FiltroPreenchido() ?? false) && LocalPortador.Valor > 7)
            {
                condicoesWhere.Add(LocalPortador.ToSqlWhere("NF.LOCALPORTA"));
            }


            // The confirmation date is read from the first HISTENTCAD row with TIPOHIST = 3 for
            // the invoice. Converting it to text in style 103 and back removes the time, so
            // comparisons are by day. ISNULL puts a fixed constant date in its place when no such
            // row exists.
            if ((DataConfirmacaoDeCargaInicial?.FiltroPreenchido() ?? false) || (DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false))
            {
                string filtroData = "(SELECT TOP 1 CONVERT(DATETIME,CONVERT(CHAR(10),DTHIST,103),103) DTHIST FROM HISTENTCAD WHERE NUMORD = NF.NUMORD AND TIPOHIST = 3)";
                filtroData = "ISNULL(" + filtroData + ",CONVERT(DATETIME,'01/01/2000',103))";
                var datasSqlColunaData = (DataConfirmacaoDeCargaInicial, DataConfirmacaoDeCargaFinal);
                switch (datasSqlColunaData)
                {
                    // With both ends filled, BETWEEN keeps both limits inclusive and uses the raw
                    // SQL values. With only one end filled, that filter's own ToSqlWhere builds a
                    // one-sided comparison on the subquery expression.
                    case var dates when (DataConfirmacaoDeCargaInicial?.FiltroPreenchido() ?? false) && (DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false):
                        {
                            condicoesWhere.Add(filtroData + " BETWEEN " + DataConfirmacaoDeCargaInicial.ToStringSqlValor() + " AND " + DataConfirmacaoDeCargaFinal.ToStringSqlValor());
                            break;
                        }
                    case var dates when DataConfirmacaoDeCargaInicial?.FiltroPreenchido() ?? false:
                        {
                            condicoesWhere.Add(DataConfirmacaoDeCargaInicial.ToSqlWhere(filtroData));
                            break;
                        }
                    case var dates when DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false:
                        {
                            condicoesWhere.Add(DataConfirmacaoDeCargaFinal.ToSqlWhere(filtroData));
                            break;
                        }
                }
            }

            return "WHERE " + String.Join(" AND ", condicoesWhere);
        }

        #endregion ClausulaWhere

        #region ClasseDados

        /// <summary>
        /// One instance per invoice item. Invoice-level fields such as ValorTotalNF, ValorIcms and
        /// NomeCliente repeat on every item of the same invoice, while Quantidade, Preco,
        /// PrecoTotal and Cfop come from the item.
        /// </summary>
        public sealed class ObjetoRelNotaSaidaEmitidaCompleto
        {
            public string NumeroNota { get; set; }
            public int NumeroOrdem { get; set; }
            public string Serie { get; set; }
            public DateTime? DataEmissao { get; set; }
            public string Filial { get; set; }
            public string NumeroTpo { get; set; }
            public string DescricaoTpo { get; set; }
            public string CodigoVendedor { get; set; }
            public int NumeroPedido { get; set; }
            public string NomeCliente { get; set; }
            public string CodigoTransportadora { get; set; }
            public decimal ValorContabil { get; set; }
            public decimal ValorTotalNF { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal ValorIss { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorEntrada { get; set; }
            public decimal Desconto { get; set; }
            public decimal Comissao { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
            public decimal Preco { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal PrecoTotal { get; set; }
            public decimal AliquotaIcms { get; set; }
            public decimal AliquotaIpi { get; set; }
            public string Ct { get; set; }
            public string Cfop { get; set; }
        }
        #endregion ClasseDados
    }
}
