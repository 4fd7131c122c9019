/*
 * Builds the rows of a report of overdue customer receivables, plus billing totals used as report
 * parameters. The filter objects are built from the report filters; the display parameters are
 * formatted from them; then _Carregar runs the database work. _Carregar fills two temporary
 * tables, one of plain receivables and one of receivables tied to financial acts, and reads both
 * into ObjetoFinalClientesInadimplentes rows tagged with an Origem of 1, 2 or 3. It removes
 * duplicate rows across origins, and ProcessarDados then applies the per-rule default checks and
 * computes charges from the encargos read from both tables. The temporary tables must live until
 * ProcessarDados has run, and are dropped only after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Financeiro;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Npgsql;

namespace Enterprise.Datasets
{
    /// <summary>
    /// Dataset for report R0030. The base class holds dbContext, Filtros, ParametrosImutaveis and
    /// Dados, which every method here reads or writes.
    /// </summary>
    [Relatorio("R0030")]
    public class ClientesInadimplentesAnaliticoDataSet : Dataset<ClientesInadimplentesAnaliticoDataSet>
    {
        /// <summary>
        /// Filter wrappers built in _InicializaFiltros. Each one supplies SQL conditions through
        /// ToSqlWhere, and its Valor is used for the display parameters and the in-memory checks.
        /// </summary>
        public FiltroIgual<string>? CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?>? EmissaoInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?>? EmissaoFinal { get; set; }
        /// <summary>
        /// Compared with "S" for display. ObterFaturamentoPrazo upper-cases it and treats null as
        /// "N", which selects the category exclusion over the payment-form exclusion.
        /// </summary>
        public FiltroIgual<string>? ConsiderarCartaoPrazoComoValorFinanciado { get; set; }
        public FiltroIn<string[]>? ListaTpo { get; set; }
        /// <summary>
        /// When set to "S", consolidated items whose due date has not yet been reached stay in the
        /// report, in both GerarConsolidacoes and ProcessarDados.
        /// </summary>
        public FiltroIgual<string>? ListarConsolidadosNaoVencidos { get; set; }
        /// <summary>
        /// Set only through DefinirDataParaTeste. When it has a value, it replaces the database
        /// date as the payment date in ObterOutrosValores only, and not in the due-date comparisons
        /// of ProcessarDados.
        /// </summary>
        protected DateTime DataParaTeste { get; set; }

        /// <summary>
        /// Given a document type oid, reads the numeric additional value of definition 29713, the
        /// same definition the SQL joins on ADITIVO. The lambda is wrapped by Memoize, and the
        /// field stores the delegate returned by _().
        /// </summary>
        private Func<int, EnterpriseDBContext, int?> _ObterDadoAdicionalRegraInadimplencia
            = new Memoize<int, EnterpriseDBContext, int?>((int oidTipoDoc, EnterpriseDBContext a) =>
            {
                var input = new ObterValorDadoAdicionalInput
                {
                    RItem = oidTipoDoc,
                    RDefinicao = 29713,
                    TipoDado = "N"
                };
                var result = new ObterValorDadoAdicional().Executar(input, a, true);

                // Returns null when the call does not succeed or yields no result, so callers see
                // a missing rule and ProcessarDados drops the row.
                if (result.Status == StatusOperacao.SUCESSO && result.Resultado is not null)
                {
                    double? valor = result.Resultado.ValorNumerico;

                    // The double is cast to int, which truncates toward zero, so 29711.0 becomes
                    // 29711. A null numeric value stays null.
                    return valor.HasValue ? (int?)valor.Value : null;
                }

                return null;
            })._();

        /// <summary>
        /// Report header parameters. The text ones are set in _InicializaParametros, and the two
        /// totals are set in _Carregar.
        /// </summary>
        [Parametro] public string ParamCodigoFilial { get; set; }
        [Parametro] public string ParamPeriodo { get; set; }
        [Parametro] public string ParamConsiderarCartaoPrazoComoValorFinanciado { get; set; }
        [Parametro] public string ParamListaSelecionadaTpo { get; set; }
        [Parametro] public string ParamListaTpo { get; set; }
        /// <summary>
        /// Assigned only when _Carregar finds rows; otherwise it keeps its default of 0.
        /// ParamTotFatAPrazoGeral below follows the same rule.
        /// </summary>
        [Parametro] public decimal ParamTotFatGeral { get; set; }
        [Parametro] public decimal ParamTotFatAPrazoGeral { get; set; }
        [Parametro] public string ParamListarConsolidadosNaoVencidos { get; set; }

        /// <summary>
        /// Passes the context, the R0030 filters and the immutable parameters to the base class,
        /// which exposes them to the methods below.
        /// </summary>
        public ClientesInadimplentesAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0030 filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "22";
        }

        /// <summary>
        /// Runs the validation pipeline over the R0030 filters. When they fail, it builds an E000A
        /// error whose message is produced with the pipeline's message passed under the %mensagem
        /// key. erroSistema stays null when the data is valid.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            erroSistema = null;
            FiltrosRelatorioR0030 dados = (FiltrosRelatorioR0030)Filtros;
            var resultadoValidacao = new PipelineValidacoes<FiltrosRelatorioR0030>(dados).Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                var erroObtido = new Enterprise.UseCases.Erros.ObterMensagemErro();
                var parametrosMensagem = new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem! } };

                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = erroObtido.Executar("E000A", parametrosMensagem)
                };
            }

            return resultadoValidacao.DadosValidos;
        }

        /// <summary>
        /// Wraps each raw filter value in its comparison-specific filter type. Only ListaTpo
        /// receives the database context.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            FiltrosRelatorioR0030 filtros = (FiltrosRelatorioR0030)Filtros;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            EmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.EmissaoInicial);
            EmissaoFinal = new FiltroMenorOuIgual<DateTime?>(filtros.EmissaoFinal);
            ConsiderarCartaoPrazoComoValorFinanciado = new FiltroIgual<string>(filtros.ConsiderarCartaoPrazoComoValorFinanciado);
            ListaTpo = new FiltroIn<string[]>(filtros.ListaTpo, dbContext);
            ListarConsolidadosNaoVencidos = new FiltroIgual<string>(filtros.ListarConsolidadosNaoVencidos);
        }

        /// <summary>
        /// Reads the filter objects directly, so _InicializaFiltros must have run first, or these
        /// calls dereference null.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // A filter that is filled but holds an empty array still counts as "Não".
            // ParamListaTpo below depends on this value, so this line must come first.
            ParamListaSelecionadaTpo = ListaTpo.FiltroPreenchido() && ListaTpo.Valor.Any() ? "Sim" : "Não";
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
            // Formats the period as dd/MM/yyyy on each side and puts the __/__/____ placeholder on
            // any side whose filter is not defined.
            if (FiltroDefinido(EmissaoInicial) && FiltroDefinido(EmissaoFinal))
                ParamPeriodo = $"{EmissaoInicial.Valor:dd/MM/yyyy} até {EmissaoFinal.Valor:dd/MM/yyyy}";
            else if (FiltroDefinido(EmissaoInicial))
                ParamPeriodo = $"{EmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (FiltroDefinido(EmissaoFinal))
                ParamPeriodo = $"__/__/____ até {EmissaoFinal.Valor:dd/MM/yyyy}";
            else
                ParamPeriodo = "__/__/____ até __/__/____";
            ParamConsiderarCartaoPrazoComoValorFinanciado = ConsiderarCartaoPrazoComoValorFinanciado.FiltroPreenchido() && ConsiderarCartaoPrazoComoValorFinanciado.Valor == "S" ? "Sim" : "Não";
            // Only when a list was selected does it query the TPO names for the chosen hierarchy
            // numbers; otherwise it shows "Não".
            ParamListaTpo = ParamListaSelecionadaTpo == "Não" ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpo!);
            ParamListarConsolidadosNaoVencidos = ListarConsolidadosNaoVencidos.FiltroPreenchido() && ListarConsolidadosNaoVencidos.Valor == "S" ? "Sim" : "Não";
        }

        /// <summary>
        /// Loads the report rows in a fixed order: temporary tables, both queries, removal of
        /// duplicates across origins, rule processing, table drop, sorting, then totals. Dados
        /// receives the final list.
        /// </summary>
        public override ResultadoOperacao<ClientesInadimplentesAnaliticoDataSet> _Carregar()
        {
            // Plain receivables go in this table. BuscarEncargosPrevistos joins it, so it is
            // dropped only after ProcessarDados.
            var tabelaTempDocumentos = GerarTemporariaContaReceberSemConsolidacao();
            var sqlReceber = ObterConsultaSqlReceber(tabelaTempDocumentos.Nome);
            // Origem 1 rows have no financial act, so AtoOid is null. OutrosValores and the totals
            // arrive as zero and are filled later.
            var resultado = ExecutarSQL.DictAsObject(sqlReceber, dbContext).Select(row => new ObjetoFinalClientesInadimplentes
            {
                AtoOid = null,
                Filial = GetStringValue(row, "FILIAL"),
                OidFilial = GetIntValue(row, "OIDFILIAL"),
                NomeFilial = GetStringValue(row, "NOMEFILIAL"),
                Nome = GetStringValue(row, "NOME"),
                TipoDocumento = GetStringValue(row, "TIPODOCUMENTO"),
                OutrosValores = GetDecimalValue(row, "OUTROSVALORES"),
                Nome2 = GetStringValue(row, "NOME2"),
                NomeConta = GetStringValue(row, "NOMECONTA"),
                NomeTpo = GetStringValue(row, "NOMETPO"),
                TotFat = GetDecimalValue(row, "TOTFAT"),
                TotFatAPrazo = GetDecimalValue(row, "TOTFATAPRAZO"),
                Emissao = GetDateTimeValue(row, "EMISSAO"),
                Codigo = GetStringValue(row, "CODIGO"),
                Vencimento = GetDateTimeValue(row, "VENCIMENTO"),
                ValorNaMoeda1 = GetDecimalValue(row, "VALORNAMOEDA1"),
                Origem = GetIntValue(row, "ORIGEM"),
                RCliente = GetIntValue(row, "RCLIENTE"),
                RTipo = GetIntValue(row, "RTIPO"),
                RDocDeOrigem = GetIntValue(row, "RDOCDEORIGEM"),
                SituacaoProtesto = GetIntValue(row, "SITUACAOPROTESTO"),
                Oid = GetIntValue(row, "OID"),
                Regra = GetIntValue(row, "REGRA"),
                SituacaoPrevisao = GetIntValue(row, "SITUACAOPREVISAO")
            }).ToList();

            // Receivables linked to financial acts go in this table. The query reads them as
            // Origem 2, the exchanged documents with RDocDeOrigem 9, and Origem 3, the documents
            // of the act.
            var tabelaTempConsolidacoes = GerarConsolidacoes();
            var sqlReceberJuncao = ObterConsultaSqlReceberJuncao(tabelaTempConsolidacoes.Nome);
            var resultadoJuncao = ExecutarSQL.DictAsObject(sqlReceberJuncao, dbContext).Select(row => new ObjetoFinalClientesInadimplentes
            {
                AtoOid = GetIntValue(row, "ATO_OID"),
                Filial = GetStringValue(row, "FILIAL"),
                OidFilial = GetIntValue(row, "OIDFILIAL"),
                NomeFilial = GetStringValue(row, "NOMEFILIAL"),
                Nome = GetStringValue(row, "NOME"),
                TipoDocumento = GetStringValue(row, "TIPODOCUMENTO"),
                OutrosValores = GetDecimalValue(row, "OUTROSVALORES"),
                Nome2 = GetStringValue(row, "NOME2"),
                NomeConta = GetStringValue(row, "NOMECONTA"),
                NomeTpo = GetStringValue(row, "NOMETPO"),
                TotFat = GetDecimalValue(row, "TOTFAT"),
                TotFatAPrazo = GetDecimalValue(row, "TOTFATAPRAZO"),
                Emissao = GetDateTimeValue(row, "EMISSAO"),
                Codigo = GetStringValue(row, "CODIGO"),
                Vencimento = GetDateTimeValue(row, "VENCIMENTO"),
                ValorNaMoeda1 = GetDecimalValue(row, "VALORNAMOEDA1"),
                Origem = GetIntValue(row, "ORIGEM"),
                RCliente = GetIntValue(row, "RCLIENTE"),
                RTipo = GetIntValue(row, "RTIPO"),
                RDocDeOrigem = GetIntValue(row, "RDOCDEORIGEM"),
                SituacaoProtesto = GetIntValue(row, "SITUACAOPROTESTO"),
                Oid = GetIntValue(row, "OID"),
                Regra = GetIntValue(row, "REGRA"),
                SituacaoPrevisao = GetIntValue(row, "SITUACAOPREVISAO")
            }).ToList();

            resultado.AddRange(resultadoJuncao);

            // A plain row is dropped when the same receivable also came through an act. For
            // example, Oid 500 present with Origem 1 and Origem 3 keeps only the Origem 3 row.
            var oidsOrig2 = new HashSet<int>(resultado.Where(x => x.Origem == 2).Select(x => x.Oid));
            var oidsOrig3 = new HashSet<int>(resultado.Where(x => x.Origem == 3).Select(x => x.Oid));
            resultado = resultado.Where(x => x.Origem != 1 || (!oidsOrig2.Contains(x.Oid) && !oidsOrig3.Contains(x.Oid))).ToList();

            // Receivables present as both Origem 2 and Origem 3 keep only the Origem 3 row.
            // Computing this after the step above does not change it, because that step removes
            // only Origem 1 rows.
            var oidsCom2e3 = new HashSet<int>(
                resultado.Where(x => x.Origem == 2).Select(x => x.Oid)
                    .Intersect(resultado.Where(x => x.Origem == 3).Select(x => x.Oid))
            );

            resultado = resultado
                .Where(x => x.Origem != 2 || !oidsCom2e3.Contains(x.Oid)).ToList();

            // Removes and mutates items of the list in place. It reads the temporary table names,
            // which is why the drops follow it.
            ProcessarDados(resultado, tabelaTempDocumentos, tabelaTempConsolidacoes);
            tabelaTempConsolidacoes.ExcluirTabela();
            tabelaTempDocumentos.ExcluirTabela();

            // Origem 1 rows carry an empty Nome2, because SPACE(20) is trimmed, and Origem 3 rows
            // also carry an empty Nome2. Within a client, therefore, they sort before the
            // "Documento trocado" rows of Origem 2.
            resultado = [.. resultado
                .OrderBy(x => x.Filial?.Trim())
                .ThenBy(x => x.RCliente)
                .ThenBy(x => x.Nome2)
                .ThenBy(x => x.Nome)
                .ThenBy(x => x.RTipo)];

            // The billing queries run only when the report has rows, which saves two queries on an
            // empty result.
            if (resultado.Any())
            {
                // The query returns sums per branch and client; this step adds them up across
                // rows.
                var faturamento = ObterFaturamento();
                var faturamentos = ExecutarSQL.DictAsObject(faturamento, dbContext).Select(row => new
                {
                    Filial = (GetStringValue(row, "FILIAL") ?? string.Empty).Trim(),
                    Total = GetDecimalValue(row, "TOTAL")
                }).ToList();

                // With a branch filter, only rows whose trimmed branch code matches the trimmed
                // filter ignoring case are added; without one, every row counts. For example, rows
                // " 01" of 100 and "02" of 50 under filter "01" give 100.
                ParamTotFatGeral = FiltroDefinido(CodigoFilial)
                    ? faturamentos.Where(x => x.Filial.Equals(CodigoFilial.Valor?.Trim() ?? "", StringComparison.OrdinalIgnoreCase)).Sum(x => x.Total)
                    : faturamentos.Sum(x => x.Total);

                var faturamentoPrazo = ObterFaturamentoPrazo();

                var faturamentosPrazo = ExecutarSQL.DictAsObject(faturamentoPrazo, dbContext).Select(row => new
                {
                    Filial = (GetStringValue(row, "FILIAL") ?? string.Empty).Trim(),
                    Total = GetDecimalValue(row, "TOTAL")
                }).ToList();

                ParamTotFatAPrazoGeral = FiltroDefinido(CodigoFilial)
                    ? faturamentosPrazo.Where(x => x.Filial.Equals(CodigoFilial.Valor?.Trim() ?? "", StringComparison.OrdinalIgnoreCase)).Sum(x => x.Total)
                    : faturamentosPrazo.Sum(x => x.Total);

                // Billing is reported only through the two totals parameters, so every row carries
                // zero billing values.
                for (int i = 0; i < resultado.Count; i++)
                {
                    resultado[i].TotFat = 0;
                    resultado[i].TotFatAPrazo = 0;
                }
            }

            Dados = resultado;

            return ResultadoOperacao<ClientesInadimplentesAnaliticoDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Joins the branch and emission-date conditions, each with a leading " AND ", so the
        /// result can be appended after an existing WHERE. With no filter defined it returns "".
        /// The column names are arguments so that the same filters can apply to different table
        /// aliases and date columns.
        /// </summary>
        private string WhereFaturamento(string campoData, string campoFilial)
        {
            var condicoes = new List<string>();
            if (FiltroDefinido(CodigoFilial))
                condicoes.Add(CodigoFilial.ToSqlWhere(campoFilial));
            if (FiltroDefinido(EmissaoInicial))
                condicoes.Add(EmissaoInicial.ToSqlWhere(campoData));
            if (FiltroDefinido(EmissaoFinal))
                condicoes.Add(EmissaoFinal.ToSqlWhere(campoData));
            return condicoes.Any() ? " AND " + string.Join(" AND ", condicoes) : "";
        }

        /// <summary>
        /// Applies the default rules to each row, drops rows that fail them, and computes
        /// OutrosValores for the rows that remain. It relies on both temporary tables still
        /// existing.
        /// </summary>
        private void ProcessarDados(List<ObjetoFinalClientesInadimplentes> resultado, TabelaTemporaria tabelaTempDocumentos, TabelaTemporaria tabelaTempConsolidacoes)
        {
            // An empty list returns before the parameter, date and charge queries run.
            if (!resultado.Any())
                return;

            // Returns 0 when the parameter is missing or is not an integer.
            int prazoInadimplenciaDocumento = ObterPrazoInadimplenciaDocumento();

            // "Today" comes from the database clock rather than the local clock and is used for
            // every due-date comparison below.
            var hoje = new ObterDataHoraBD().Executar(dbContext);

            // Charges for receivables in both temporary tables, keyed by receivable oid. A key
            // that is missing yields an empty sequence from the lookup.
            var encargosPrevistos = BuscarEncargosPrevistos(tabelaTempDocumentos.Nome, tabelaTempConsolidacoes.Nome);

            var calcularEncargoDescontoPrevisto = new CalcularEncargoDescontoPrevisto();
            var proximoDiaUtilCalendario = new ObterProximoDiaUtil();
            var incluirConsolidados = ListarConsolidadosNaoVencidos.FiltroPreenchido()
                && ListarConsolidadosNaoVencidos.Valor == "S";

            // When consolidated items that are not yet due are excluded, each act's Origem 3 due
            // date is moved to the next business day. Any act with such a date today or later
            // loses all its Origem 2 and Origem 3 rows.
            if (!incluirConsolidados)
            {
                var atosOidWhere = resultado.Where(x => x.Origem == 3 && x.AtoOid != null).ToList();

                // Assumes every Origem 3 row has a due date, because of the ! on Vencimento. The
                // computed business day is kept in VencimentoReal and reused later.
                foreach (var item in atosOidWhere)
                    item.VencimentoReal = proximoDiaUtilCalendario.Executar(new ObterProximoDiaUtil.Input
                    {
                        Data = item.Vencimento!.Value,
                        FilialOid = item.OidFilial,
                        ContaReceber = true
                    }, dbContext).RBang()!.DiaUtil;

                // For example, act 77 with one Origem 3 item whose business due day is tomorrow
                // puts 77 in the set, so every Origem 2 or Origem 3 row of act 77 is removed.
                var atosParaRemover = atosOidWhere
                    .Where(x => x.VencimentoReal != null && x.VencimentoReal.Value.Date >= hoje.Date)
                    .Select(x => x.AtoOid!.Value)
                    .ToHashSet();

                if (atosParaRemover.Count > 0)
                    resultado.RemoveAll(x => x.AtoOid != null
                        && atosParaRemover.Contains(x.AtoOid!.Value)
                        && (x.Origem == 2 || x.Origem == 3));
            }

            // Every Origem 2 row from the join query has RDocDeOrigem 9, so each exchanged
            // document carries a zero amount.
            foreach (var item in resultado.Where(x => x.Origem == 2 && x.RDocDeOrigem.GetValueOrDefault() == 9))
                item.ValorNaMoeda1 = 0;

            // Iterates backwards so that RemoveAt(i) shifts only items that have already been
            // visited.
            for (int i = resultado.Count - 1; i >= 0; i--)
            {
                var resultadoItem = resultado[i];
                var rTipo = new int?(resultadoItem.RTipo);
                // A rule above 7 comes from the SQL join. Origem 1 rows always have one, while act
                // rows get 0 from ISNULL when no value exists. Otherwise the rule is fetched by
                // document type.
                var regraInadimplencia = resultadoItem.Regra > 7
                    ? new int?(resultadoItem.Regra)
                    : ObterDadoAdicionalRegraInadimplencia(rTipo);

                // Exchanged documents skip the rule checks and keep their OutrosValores of zero
                // from the query.
                if (resultadoItem.RDocDeOrigem.GetValueOrDefault() == 9 && resultadoItem.Origem == 2)
                    continue;

                // Origem 3 rows are kept without checks; their filtering was done in SQL and in
                // the act removal above.
                if (resultadoItem.Origem == 3)
                    continue;

                // Only rules 29709, 29710 and 29711 are kept. A missing rule becomes 0 through
                // GetValueOrDefault and is removed.
                if (regraInadimplencia.GetValueOrDefault() != 29709
                    && regraInadimplencia.GetValueOrDefault() != 29710
                    && regraInadimplencia.GetValueOrDefault() != 29711)
                {
                    resultado.RemoveAt(i);
                    continue;
                }

                bool remover = false;

                if (regraInadimplencia.HasValue)
                {
                    switch (regraInadimplencia.Value)
                    {
                        // Under rule 29709, a row stays only when SituacaoProtesto is 1 or 2.
                        case 29709:
                            {
                                if (resultadoItem.SituacaoProtesto != 1 && resultadoItem.SituacaoProtesto != 2)
                                    remover = true;
                                break;
                            }
                        // Under rule 29711, a row is removed while fewer days than the configured
                        // period have passed since its business due date. A row with no due date
                        // is never removed here. Rule 29710 has no extra check.
                        case 29711:
                            {
                                if (resultadoItem.Vencimento.HasValue)
                                {
                                    if (resultadoItem.VencimentoReal == null)
                                    {
                                        resultadoItem.VencimentoReal = proximoDiaUtilCalendario.Executar(new ObterProximoDiaUtil.Input
                                        {
                                            Data = resultadoItem.Vencimento.Value,
                                            FilialOid = resultadoItem.OidFilial,
                                            ContaReceber = true
                                        }, dbContext).RBang()!.DiaUtil;
                                    }

                                    // hoje keeps its time of day, and .Days truncates. For
                                    // example, with a period of 5: 3 days and some hours since the
                                    // due date gives 3, so the row is removed, while 6 days keeps
                                    // it. With a period of 0, only due dates that have not passed
                                    // are removed, since those give a negative count.
                                    int diasVencimento = (hoje - resultadoItem.VencimentoReal!.Value.Date).Days;

                                    if (prazoInadimplenciaDocumento > diasVencimento)
                                        remover = true;
                                }

                                break;
                            }
                    }
                }

                if (remover)
                {
                    resultado.RemoveAt(i);
                    continue;
                }

                // Never null, because the lookup returns an empty sequence for receivables that
                // have no charges.
                var encargos = encargosPrevistos[resultadoItem.Oid];

                // The business-day shift is applied only when the row has charges; otherwise the
                // raw due date is used. A due date is assumed to be present.
                if (resultadoItem.VencimentoReal == null)
                {
                    resultadoItem.VencimentoReal = encargos != null && encargos.Count() > 0
                        ? proximoDiaUtilCalendario.Executar(new ObterProximoDiaUtil.Input
                        {
                            Data = resultadoItem.Vencimento!.Value,
                            FilialOid = resultadoItem.OidFilial,
                            ContaReceber = true
                        }, dbContext).RBang()!.DiaUtil
                        : resultadoItem.Vencimento!.Value;
                }

                // The business due date and the database date feed the charge calculation, and
                // DataParaTeste can override that date.
                resultadoItem.OutrosValores = ObterOutrosValores(resultadoItem.Oid, resultadoItem.VencimentoReal!.Value, resultadoItem.OidFilial, hoje, encargos!, calcularEncargoDescontoPrevisto);
            }
        }

        /// <summary>
        /// Returns null without querying when the type oid is missing or not above 7.
        /// </summary>
        private int? ObterDadoAdicionalRegraInadimplencia(int? rTipo)
        {
            if (!rTipo.HasValue || rTipo.Value <= 7)
                return null;

            return _ObterDadoAdicionalRegraInadimplencia(rTipo.Value, dbContext);
        }

        /// <summary>
        /// Builds the total-billing SQL. It sums sales without an order (NumPed = 0) from their
        /// invoices, grouped by branch and by the largest client found among the receivables of the
        /// same origin document. It adds order forecasts whose order has at least one sale in the
        /// filtered period.
        /// </summary>
        private string ObterFaturamento()
        {
            bool filtrarTpo = FiltroDefinido(ListaTpo) && ListaTpo!.Valor.Any();
            var tpoOids = filtrarTpo ? ObterTpoOidsSelecionados() : new HashSet<int>();
            // If a TPO list is selected but none of its values resolve to an oid, no TPO
            // restriction is added.
            var condTpoNota = tpoOids.Count > 0 ? " AND T2.Oid IN (" + string.Join(",", tpoOids) + ") " : "";
            var condTpoPedido = tpoOids.Count > 0 ? " AND T1.Oid IN (" + string.Join(",", tpoOids) + ") " : "";
            // Filters invoices by emission date and invoice branch. The forecast part applies the
            // same filters to the sale date and the forecast branch inside EXISTS.
            var whereNota = WhereFaturamento("N.DTEMIS", "N.FILIAL");

            return $@"    
                SELECT 
                    SUM(V.TotVen) AS TOTAL,
                    N.Filial      AS FILIAL,
                    NC.RCLIENTE   AS RCLIENTE
                FROM VendassCad V
                JOIN NFSaidaCad N  ON N.NumOrd = V.NumOrd
                JOIN TPO        T2 ON T2.HierarquiaNumero = N.Tpo
                LEFT JOIN (
                    SELECT C.RDocDeOrigem, MAX(C.RCLIENTE) AS RCLIENTE   -- <<< AQUI trocado
                    FROM CONTAARECEBER_R C
                    GROUP BY C.RDocDeOrigem
                ) NC ON NC.RDocDeOrigem = N.OIDDocDeOrigem
                WHERE V.NumPed = 0
                  {whereNota}
                  {condTpoNota}
                GROUP BY N.Filial, NC.RCLIENTE
                UNION ALL                
                SELECT 
                    SUM(P.ValPrev) AS TOTAL,
                    P.Filial       AS FILIAL,
                    P.oidcliente   AS RCLIENTE
                FROM PrevCliCad  P
                JOIN PediCliCad  PC  ON PC.NumPed = P.NumPed
                JOIN TPO         T1  ON T1.HierarquiaNumero = PC.Tpo
                WHERE 1 = 1
                  {condTpoPedido}
                  AND EXISTS (
                      SELECT 1
                      FROM VendassCad V
                      WHERE V.NumPed = P.NumPed
                        {WhereFaturamento("V.DTVEN", "P.FILIAL")}
                  )
                GROUP BY P.Filial, P.oidcliente";
        }

        /// <summary>
        /// Builds the SQL for receivable values that come from sales or from invoices, summed per
        /// branch and client. Invoice receivables are limited to positive client oids.
        /// </summary>
        private string ObterFaturamentoPrazo()
        {
            // Null counts as "N". For example, "n" becomes "N" and excludes category 17763 (or a
            // missing category), while "S" instead excludes payment form 153014.
            string considerarCartao = (ConsiderarCartaoPrazoComoValorFinanciado.Valor ?? "N").ToUpper();
            string condSemCartao = "(CL.RCATEGORIA <> 17763 OR CL.RCATEGORIA IS NULL)";
            string condSemFormaDePagar = "C.RFORMADEPAGAR <> 153014";
            string condPrazo = considerarCartao == "N" ? condSemCartao : condSemFormaDePagar;
            bool filtrarTpo = FiltroDefinido(ListaTpo) && ListaTpo!.Valor.Any();
            var tpoOids = filtrarTpo ? ObterTpoOidsSelecionados() : new HashSet<int>();
            string whereVenda = WhereFaturamento("V.DTVEN", "F.FILIAL");
            string whereNota = WhereFaturamento("NF.DTEMIS", "F.FILIAL");

            // Without a resolved TPO list, the query skips the order and TPO joins.
            if (tpoOids.Count == 0)
            {
                return $@"
                    SELECT SUM(C.VALORNAMOEDA1) AS TOTAL, F.FILIAL, C.RCLIENTE AS RCLIENTE
                    FROM CONTAARECEBER_R C
                    JOIN VENDASSCAD    V  ON C.RDOCDEORIGEM = V.OIDDOCDEORIGEM
                    JOIN FILIALCAD     F  ON C.REMITENTE    = F.OID
                    LEFT JOIN CLASSIFICACAO CL ON CL.RITEM  = C.RDESTINATARIO
                    WHERE {condPrazo}
                    {whereVenda}                    
                    GROUP BY F.FILIAL, C.RCLIENTE
                    UNION ALL
                    SELECT SUM(C.VALORNAMOEDA1) AS TOTAL, F.FILIAL, C.RCLIENTE AS RCLIENTE
                    FROM CONTAARECEBER_R C
                    JOIN NFSAIDACAD     NF ON C.RDOCDEORIGEM = NF.OIDDOCDEORIGEM
                    JOIN FILIALCAD      F  ON C.REMITENTE    = F.OID                    
                    LEFT JOIN CLASSIFICACAO  CL ON CL.RITEM  = C.RDESTINATARIO
                    WHERE {condPrazo}
                    AND C.RCLIENTE > 0
                    {whereNota}
                    GROUP BY F.FILIAL, C.RCLIENTE";
            }

            // With TPOs, sales are restricted through the TPO of their order, and invoices through
            // their own TPO.
            string condTpoPedido = " AND T1.Oid IN (" + string.Join(",", tpoOids) + ") ";
            string condTpoNota = " AND T2.Oid IN (" + string.Join(",", tpoOids) + ") ";

            return $@"
                SELECT SUM(C.VALORNAMOEDA1) AS TOTAL, F.FILIAL, C.RCLIENTE AS RCLIENTE
                FROM CONTAARECEBER_R C
                JOIN VENDASSCAD   V   ON C.RDOCDEORIGEM = V.OIDDOCDEORIGEM
                JOIN PEDICLICAD   PC  ON PC.NUMPED      = V.NUMPED
                JOIN TPO          T1  ON T1.HIERARQUIANUMERO = PC.TPO
                JOIN FILIALCAD    F   ON C.REMITENTE    = F.OID
                LEFT JOIN CLASSIFICACAO CL ON CL.RITEM  = C.RDESTINATARIO
                WHERE {condPrazo} {whereVenda} {condTpoPedido}                  
                GROUP BY F.FILIAL, C.RCLIENTE
                UNION ALL
                SELECT SUM(C.VALORNAMOEDA1) AS TOTAL, F.FILIAL, C.RCLIENTE AS RCLIENTE
                FROM CONTAARECEBER_R C
                JOIN NFSAIDACAD    NF  ON C.RDOCDEORIGEM = NF.OIDDOCDEORIGEM
                JOIN TPO           T2  ON T2.HIERARQUIANUMERO = NF.TPO
                JOIN FILIALCAD     F   ON C.REMITENTE    = F.OID
                LEFT JOIN CLASSIFICACAO CL  ON CL.RITEM  = C.RDESTINATARIO
                WHERE {condPrazo} {whereNota} {condTpoNota}
                AND C.RCLIENTE > 0
                GROUP BY F.FILIAL, C.RCLIENTE";
        }

        /// <summary>
        /// Adds each charge's computed value and subtracts those flagged as discounts. For example,
        /// an encargo of 10 and a discount of 3 give 7. No charges give 0.
        /// </summary>
        private decimal ObterOutrosValores(int oid, DateTime vencimento, int oidFilial, DateTime dataParaCalculos, IEnumerable<EncargoContaAReceber> encargos,
            CalcularEncargoDescontoPrevisto calcularEncargoDescontoPrevisto)
        {
            // DataParaTeste replaces the payment date used for every charge in this call.
            if (DataParaTeste.PossuiValor())
                dataParaCalculos = DataParaTeste;

            decimal totalEncargos = 0;

            foreach (var encargo in encargos)
            {
                var input = new CalcularEncargoDescontoPrevistoInput
                {
                    OidSuperCategoria = encargo.OidSuperCategoria,
                    ValorBase = encargo.ValorBase,
                    ValorEncargo = encargo.ValorEncargo,
                    OidTratamento = encargo.OidTratamento,
                    IncidenciaDesconto = encargo.IncidenciaDesconto,
                    Vencimento = vencimento,
                    Pagamento = dataParaCalculos,
                    OidFilial = encargo.OidFilial,
                    UltimaBaixaParcial = encargo.UltimaBaixaParcial
                };

                var resultadoCalculo = calcularEncargoDescontoPrevisto.Executar(input, dbContext).RBang();

                if (resultadoCalculo!.Desconto)
                    totalEncargos -= resultadoCalculo.ValorCalculado;
                else
                    totalEncargos += resultadoCalculo.ValorCalculado;
            }

            return totalEncargos;
        }

        /// <summary>
        /// Resolves the selected hierarchy numbers to distinct TPO oids and skips zeros, which
        /// GetIntValue returns for missing values. It returns an empty set when the filter is not
        /// defined.
        /// </summary>
        private HashSet<int> ObterTpoOidsSelecionados()
        {
            var tpoOidsSelecionados = new HashSet<int>();
            if (!FiltroDefinido(ListaTpo))
                return tpoOidsSelecionados;
            var whereTpo = ListaTpo!.ToSqlWhere("HIERARQUIANUMERO");
            var sqlTpo = $"SELECT DISTINCT OID FROM TPO WHERE {whereTpo}";
            var tpoResult = ExecutarSQL.DictAsObject(sqlTpo, dbContext);

            foreach (var row in tpoResult)
            {
                var oid = GetIntValue(row, "OID");
                if (oid > 0)
                    tpoOidsSelecionados.Add(oid);
            }

            return tpoOidsSelecionados;
        }

        /// <summary>
        /// Creates the temporary table of plain receivables with their rule, for situation 2347 and
        /// SITUACAOPREVISAO 3, excluding RDocDeOrigem 9. A receivable qualifies when it is
        /// protested or its due date is before the database's current date.
        /// </summary>
        private TabelaTemporaria GerarTemporariaContaReceberSemConsolidacao()
        {
            // A missing start falls back to a fixed early date. A missing end falls back to the
            // local machine's today, which is not the database clock used later.
            DateTime emissaoInicial = (EmissaoInicial?.Valor ?? new DateTime(1900, 1, 1)).Date;
            DateTime emissaoFinal = (EmissaoFinal?.Valor ?? DateTime.Today).Date;
            // The upper bound is exclusive on the next day, so every time within the final day is
            // included. For example, an end day D becomes EMISSAO < D+1.
            DateTime emissaoFinalMaisUm = emissaoFinal.AddDays(1);


            string emissaoInicialStr = emissaoInicial.ToString("yyyy-MM-dd");
            string emissaoFinalStr = emissaoFinalMaisUm.ToString("yyyy-MM-dd");

            // A TPO clause on CR.RTPO, or "" when no selected value resolves to an oid.
            var listaTpoClause = ObterListaTpo();
            var whereTpoClause = string.IsNullOrWhiteSpace(listaTpoClause) ? "" : " AND " + listaTpoClause;

            // Restricts to the filtered branch, or to the user's authorized branches.
            var condFilial = MontarCondFilial("F");

            // The ADITIVO inner join keeps only document types with a rule value above 7 and
            // stores it as REGRA, which ProcessarDados then uses directly.
            var consultaDocumentos = $@"
                SELECT 
                    CR.OID, A.NVALOR AS REGRA
                FROM CONTAARECEBER_R CR
                    JOIN ADITIVO A ON A.RITEM = CR.RTIPO AND A.RDEFINICAO = 29713 AND A.NVALOR > 7
                    JOIN FILIALCAD F ON F.OID = CR.REMITENTE
                WHERE 
                    CR.RSITUACAO = 2347
                    AND CR.SITUACAOPREVISAO = 3
                    AND CR.EMISSAO >= CONVERT(DATETIME,'{emissaoInicialStr}',121)
                    AND CR.EMISSAO <  CONVERT(DATETIME,'{emissaoFinalStr}',121)
                    AND CR.RDOCDEORIGEM != 9
                    AND (CR.SITUACAOPROTESTO > 0 OR CR.VENCIMENTO < CAST(GETDATE() AS DATE))
                    {condFilial}
                    {whereTpoClause}";

            // The table's generated name, read through Nome, is what the later queries join on.
            var tempTable = new TabelaTemporaria();
            tempTable.CriarTabelaViaSelect("DocumentosRelInadimp", consultaDocumentos, dbContext);

            return tempTable;
        }

        /// <summary>
        /// Joins the plain temporary table back to receivables, branch, client, document type and
        /// the two ITEM lookups. The inner joins drop receivables that lack any of them. The
        /// constant zero columns are filled or overwritten in C#.
        /// </summary>
        private string ObterConsultaSqlReceber(string nomeTempContaReceberSemConsolidacao)
        {
            var sqlPedido = $@"
                SELECT 
                    F.FILIAL,
                    F.OID AS OIDFILIAL,
                    F.NOME AS NOMEFILIAL,
                    C.NOME,
                    T.NOME AS TIPODOCUMENTO,
                    CAST(0 AS NUMERIC(14,4)) AS OUTROSVALORES,
                    SPACE(20) AS NOME2,
                    I.NOME AS NOMECONTA,
                    IT.NOME AS NOMETPO,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFAT,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFATAPRAZO,
                    CR.EMISSAO,
                    CR.CODIGO,
                    CR.VENCIMENTO,
                    CR.VALORNAMOEDA1,
                    CR.RCLIENTE,
                    CR.RTIPO,
                    CR.RDOCDEORIGEM,
                    CAST(CR.SITUACAOPROTESTO AS INT) AS SITUACAOPROTESTO,
                    CR.OID,
                    1 AS ORIGEM,
                    TMP.REGRA,
                    CR.SITUACAOPREVISAO
                FROM {nomeTempContaReceberSemConsolidacao} TMP
                    JOIN CONTAARECEBER_R CR ON CR.OID = TMP.OID
                    JOIN FILIALCAD F ON F.OID = CR.REMITENTE
                    JOIN CLIENTECAD C ON C.OID = CR.RCLIENTE
                    JOIN TIPODEDOCUMENTO_R T ON T.OID = CR.RTIPO
                    JOIN ITEM I ON I.OID = CR.RCONTADECOBRANCA
                    JOIN ITEM IT ON IT.OID = CR.RTPO
                ORDER BY F.FILIAL, CR.RCLIENTE, C.NOME, CR.RTIPO";

            return sqlPedido;
        }

        /// <summary>
        /// Creates the temporary table of receivables reached through financial acts of type 2720
        /// with RESTORNO up to 7, using the same date, branch and TPO filters. The LEFT JOIN gives
        /// REGRA 0 when a type has no rule.
        /// </summary>
        private TabelaTemporaria GerarConsolidacoes()
        {
            DateTime emissaoInicial = (EmissaoInicial?.Valor ?? new DateTime(1900, 1, 1)).Date;
            DateTime emissaoFinal = (EmissaoFinal?.Valor ?? DateTime.Today).Date;
            DateTime emissaoFinalMaisUm = emissaoFinal.AddDays(1);

            string emissaoInicialStr = emissaoInicial.ToString("yyyy-MM-dd");
            string emissaoFinalStr = emissaoFinalMaisUm.ToString("yyyy-MM-dd");

            string listaTpoClause = ObterListaTpo();
            string whereTpoClause = string.IsNullOrWhiteSpace(listaTpoClause) ? "" : " AND " + listaTpoClause;

            var condFilial = MontarCondFilial("F");

            var consultaConsolidadas = $@"SELECT 
                    ATO.OID AS ATO_OID,
                    CR.OID AS CR_OID,
                    CR.SITUACAOPREVISAO,
                    CR.RDOCDEORIGEM,
                    ISNULL(CAST(A.NVALOR AS INT),0) AS REGRA
                FROM CONTAARECEBER_R CR
                INNER JOIN ACAOFINANCEIRA ACAO ON CR.OID = ACAO.RCONTA
                INNER JOIN ATOFINANCEIRO_R ATO ON ACAO.RATOFINANCEIRO = ATO.OID
                INNER JOIN FILIALCAD F ON F.OID = CR.REMITENTE
                LEFT JOIN ADITIVO A ON A.RITEM = CR.RTIPO AND A.RDEFINICAO = 29713 AND A.NVALOR > 7
                WHERE
                    ATO.RTIPO = 2720
                    AND ATO.RESTORNO <= 7
                    AND CR.EMISSAO >= CONVERT(DATETIME,'{emissaoInicialStr}',121)
                    AND CR.EMISSAO <  CONVERT(DATETIME,'{emissaoFinalStr}',121)
                    {condFilial}
                    {whereTpoClause}";

            var tempTable = new TabelaTemporaria();
            tempTable.CriarTabelaViaSelect("ConsolidRelInadimp", consultaConsolidadas, dbContext);

            // The same flag ProcessarDados reads; here it decides whether the not-yet-due
            // condition is added to the SQL delete.
            bool incluirConsolidados = ListarConsolidadosNaoVencidos.FiltroPreenchido()
                && ListarConsolidadosNaoVencidos.Valor == "S";

            // For SITUACAOPREVISAO 3 rows, removes those whose receivable is not in situation
            // 2347, those without a rule above 7, those under rule 29709 without a protest and,
            // unless consolidated items are included, those under rule 29711 not yet due.
            ExecutarSQL.Executar(dbContext, $@"DELETE T1 FROM {tempTable.Nome} T1 JOIN CONTAARECEBER_R CR ON CR.OID = T1.CR_OID 
                        WHERE T1.SITUACAOPREVISAO = 3
                        AND (CR.RSITUACAO != 2347 OR T1.REGRA <= 7{(incluirConsolidados ? "" : " OR (T1.REGRA = 29711 AND CR.VENCIMENTO >= CAST(GETDATE() AS DATE))")} OR (T1.REGRA = 29709 AND ISNULL(CR.SITUACAOPROTESTO,0) = 0))");

            // Removes SITUACAOPREVISAO 2 rows (other than RDocDeOrigem 9) whose act has no
            // SITUACAOPREVISAO 3 row left. It must run after the delete above, which decides which
            // acts keep such rows.
            ExecutarSQL.Executar(dbContext, $@"DELETE T1 FROM {tempTable.Nome} T1 
                        WHERE T1.SITUACAOPREVISAO = 2
                            AND T1.RDOCDEORIGEM <> 9
                            AND NOT EXISTS(SELECT 1 FROM {tempTable.Nome} T2 
                                    WHERE T2.ATO_OID = T1.ATO_OID
                                    AND T2.SITUACAOPREVISAO = 3)");

            return tempTable;
        }

        /// <summary>
        /// Reads the act table twice. SITUACAOPREVISAO 3 rows with RDocDeOrigem 9 become Origem 2,
        /// labelled "Documento trocado". SITUACAOPREVISAO 2 rows with another origin become Origem
        /// 3 with an empty label. Each row keeps its act oid.
        /// </summary>
        private string ObterConsultaSqlReceberJuncao(string nomeTabelaTempConsolidacoes)
        {
            var sql = $@"    
                SELECT 
                    TMP.ATO_OID,
                    F.FILIAL,
                    F.OID AS OIDFILIAL,
                    F.NOME AS NOMEFILIAL,
                    C.NOME,
                    T.NOME AS TIPODOCUMENTO,
                    CAST(0 AS NUMERIC(14,4)) AS OUTROSVALORES,
                    'Documento trocado' AS NOME2,
                    I.NOME  AS NOMECONTA,
                    IT.NOME AS NOMETPO,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFAT,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFATAPRAZO,
                    CR.EMISSAO,
                    CR.CODIGO,
                    CR.VENCIMENTO,
                    CR.VALORNAMOEDA1,
                    CR.RCLIENTE,
                    CR.RTIPO,
                    CR.RDOCDEORIGEM,        
                    CAST(CR.SITUACAOPROTESTO AS INT) AS SITUACAOPROTESTO,
                    CR.OID,
                    2 AS ORIGEM,
                    TMP.REGRA,
                    CR.SITUACAOPREVISAO
                FROM {nomeTabelaTempConsolidacoes} TMP
                INNER JOIN CONTAARECEBER_R    CR  ON CR.OID               = TMP.CR_OID
                INNER JOIN FILIALCAD          F   ON CR.REMITENTE         = F.OID
                INNER JOIN CLIENTECAD         C   ON CR.RCLIENTE          = C.OID
                INNER JOIN TIPODEDOCUMENTO_R  T   ON CR.RTIPO             = T.OID
                INNER JOIN ITEM               I   ON CR.RCONTADECOBRANCA  = I.OID
                INNER JOIN ITEM               IT  ON CR.RTPO              = IT.OID
                WHERE
                    TMP.SITUACAOPREVISAO = 3
                    AND TMP.RDOCDEORIGEM = 9
                UNION ALL
                SELECT 
                    TMP.ATO_OID,
                    F.FILIAL,
                    F.OID AS OIDFILIAL,
                    F.NOME AS NOMEFILIAL,
                    C.NOME,
                    T.NOME AS TIPODOCUMENTO,
                    CAST(0 AS NUMERIC(14,4)) AS OUTROSVALORES,
                    '' AS NOME2,
                    I.NOME  AS NOMECONTA,
                    IT.NOME AS NOMETPO,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFAT,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFATAPRAZO,
                    CR.EMISSAO,
                    CR.CODIGO,
                    CR.VENCIMENTO,
                    CR.VALORNAMOEDA1,
                    CR.RCLIENTE,
                    CR.RTIPO,
                    CR.RDOCDEORIGEM,        
                    CAST(CR.SITUACAOPROTESTO AS INT) AS SITUACAOPROTESTO,
                    CR.OID,
                    3 AS ORIGEM,
                    TMP.REGRA,
                    CR.SITUACAOPREVISAO
                FROM {nomeTabelaTempConsolidacoes} TMP
                INNER JOIN CONTAARECEBER_R    CR  ON CR.OID               = TMP.CR_OID
                INNER JOIN FILIALCAD          F   ON CR.REMITENTE         = F.OID
                INNER JOIN CLIENTECAD         C   ON CR.RCLIENTE          = C.OID
                INNER JOIN TIPODEDOCUMENTO_R  T   ON CR.RTIPO             = T.OID
                INNER JOIN ITEM               I   ON CR.RCONTADECOBRANCA  = I.OID
                INNER JOIN ITEM               IT  ON CR.RTPO              = IT.OID
                WHERE
                    CR.SITUACAOPREVISAO = 2
                    AND CR.RDOCDEORIGEM <> 9
                ORDER BY F.FILIAL, CR.RCLIENTE, C.NOME, CR.RTIPO;";

            return sql;
        }

        /// <summary>
        /// Returns a branch condition with a leading AND. A defined branch filter matches the
        /// FILIAL code. Otherwise the condition limits rows to the OIDs of the user's authorized
        /// branches, and " AND 1=0" makes the query return nothing when there are none.
        /// </summary>
        private string MontarCondFilial(string aliasTabela)
        {
            if (FiltroDefinido(CodigoFilial))
                return " AND " + CodigoFilial.ToSqlWhere(aliasTabela + ".FILIAL");

            var filiaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario().Executar(ParametrosImutaveis.OidUsuario, dbContext, 0);
            int[] oidsFiliais = filiaisAutorizadas?.Resultado?.Filiais?.Select(f => f.Oid)?.ToArray() ?? Array.Empty<int>();

            if (oidsFiliais.Length == 0)
                return " AND 1=0";

            return " AND " + SqlHelper.ToSqlWhereIn(aliasTabela + ".OID", oidsFiliais, null);
        }

        /// <summary>
        /// One report row. Origem 1 is a plain receivable with a null AtoOid, Origem 2 an exchanged
        /// document of an act, and Origem 3 a document of an act. Regra, SituacaoPrevisao and
        /// OidFilial are internal.
        /// </summary>
        public sealed class ObjetoFinalClientesInadimplentes
        {
            public int? AtoOid { get; set; }
            public string? Filial { get; set; }
            public string? NomeFilial { get; set; }
            public string? Nome { get; set; }
            public string? TipoDocumento { get; set; }
            public decimal OutrosValores { get; set; }
            public string? Nome2 { get; set; }
            public string? NomeConta { get; set; }
            public string? NomeTpo { get; set; }
            public decimal TotFat { get; set; }
            public decimal TotFatAPrazo { get; set; }
            public DateTime? Emissao { get; set; }
            public string? Codigo { get; set; }
            public DateTime? Vencimento { get; set; }
            public decimal ValorNaMoeda1 { get; set; }
            public int Origem { get; set; }
            public int RCliente { get; set; }
            public int RTipo { get; set; }
            public int? RDocDeOrigem { get; set; }
            public int SituacaoProtesto { get; set; }
            public int Oid { get; set; }
            internal int Regra { get; set; }
            internal int SituacaoPrevisao { get; set; }
            internal int OidFilial { get; set; }
            /// <summary>
            /// The due date moved to the next business day when that is needed; otherwise the raw
            /// due date. It stays null until ProcessarDados or the act removal sets it.
            /// </summary>
            public DateTime? VencimentoReal { get; set; }
        }
        public sealed class FaturamentoItem
        {
            public string Filial { get; set; }
            public int RCliente { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// One charge on a receivable. The SQL in BuscarEncargosPrevistos aliases its columns to
        /// these property names.
        /// </summary>
        protected record EncargoContaAReceber
        {
            public int OidContaReceber { get; set; }
            public int OidTipo { get; set; }
            public int OidSuperCategoria { get; set; }
            public int OidTratamento { get; set; }
            public decimal ValorEncargo { get; set; }
            public DateTime? IncidenciaDesconto { get; set; }
            public DateTime? Programacao { get; set; }
            public DateTime? Vencimento { get; set; }
            public DateTime? UltimaBaixaParcial { get; set; }
            public int OidFilial { get; set; }
            /// <summary>
            /// The receivable value minus its accumulated credit, used as the base of the charge
            /// calculation.
            /// </summary>
            public decimal ValorBase { get; set; }
        }

        /// <summary>
        /// Trims the selected values, drops blank ones and removes duplicates ignoring case, so ["
        /// x", "X", " "] becomes ["x"]. It then resolves them to TPO oids and returns " CR.RTPO IN
        /// (...) ". It returns "" when nothing resolves, which leaves the TPO unrestricted, and
        /// callers prefix the AND themselves.
        /// </summary>
        public string ObterListaTpo()
        {
            if (!FiltroDefinido(ListaTpo))
                return "";

            var valoresFiltrados = (ListaTpo?.Valor ?? [])
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Select(v => v.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            if (valoresFiltrados.Length == 0)
                return "";

            var filtro = new FiltroIn<string[]>(valoresFiltrados, dbContext);
            var whereTpo = filtro.ToSqlWhere("HIERARQUIANUMERO");

            var sqlTpos = $"SELECT DISTINCT OID FROM TPO WHERE {whereTpo}";
            var oidsTpo = ExecutarSQL.DictAsObject(sqlTpos, dbContext)
                .Select(row => GetIntValue(row, "OID"))
                .Where(oid => oid > 0)
                .ToList();

            if (!oidsTpo.Any())
                return "";

            return $" CR.RTPO IN ({String.Join(",", oidsTpo)}) ";
        }

        /// <summary>
        /// Reads the company's default-period parameter. A failed call, a missing result or a
        /// non-integer value gives 0.
        /// </summary>
        private int ObterPrazoInadimplenciaDocumento()
        {
            var ret = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComercial.Empresa.PRAZO_PARA_INADIMPLENCIA_DOCUMENTO,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext, true);

            if (ret is null || ret.Status != StatusOperacao.SUCESSO || ret.Resultado == null)
                return 0;

            string valorStr = ret.Resultado.Valor;

            if (!int.TryParse(valorStr, out int prazo))
                return 0;

            return prazo;
        }

        /// <summary>
        /// Gathers the charges of every receivable in both temporary tables whose situation is 2347
        /// and groups them by receivable oid into a lookup.
        /// </summary>
        private ILookup<int, EncargoContaAReceber> BuscarEncargosPrevistos(string tabelaDocs, string tabelaConsolidados)
        {
            var builder = new SqlTextBuilder();

            builder
                .Adicionar("SELECT CR.OID OidContaReceber, E.VALOR ValorEncargo, E.INCIDENCIA IncidenciaDesconto, T.RTRATAMENTO OidTratamento,")
                .Adicionar("C.RSUPER OidSuperCategoria, E.RTIPO OidTipo, (CR.VALORNAMOEDA1 - CR.CREDITOACUMULADO) ValorBase, CR.VENCIMENTO Vencimento,")
                .Adicionar("CR.PROGRAMACAO Programacao, CR.ULTIMABAIXAPARCIAL UltimaBaixaParcial, CR.REMITENTE OidFilial")
                .Adicionar($"FROM (SELECT OID AS OID FROM {tabelaDocs} UNION ALL SELECT CR_OID AS OID FROM {tabelaConsolidados}) TMP")
                .Adicionar(" JOIN ENCARGO E ON E.RITEM = TMP.OID")
                .Adicionar(" JOIN CATEGORIA C ON C.OID = E.RTIPO")
                .Adicionar(" JOIN TIPODEDOCUMENTO T ON T.OID = E.RTIPO")
                .Adicionar(" JOIN CONTAARECEBER_R CR ON CR.OID = TMP.OID")
                .Adicionar("WHERE CR.RSITUACAO = 2347")
                .Adicionar("ORDER BY CR.OID");
            // Rows map onto EncargoContaAReceber by the aliased column names, and the lookup
            // groups them by OidContaReceber.
            var queryResult = builder.BuscarDados<EncargoContaAReceber>(dbContext);
            var encargos = queryResult.ToLookup(r => r.OidContaReceber);

            return encargos;
        }

        /// <summary>
        /// Fixes the payment date used by ObterOutrosValores, so charge values can be computed for
        /// a chosen day.
        /// </summary>
        public void DefinirDataParaTeste(DateTime data)
        {
            this.DataParaTeste = data;
        }

        /// <summary>
        /// A missing key or null value gives "", not null. Otherwise the value is trimmed, which
        /// turns SPACE(20) into "".
        /// </summary>
        private static string? GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString()!.Trim();
        }

        /// <summary>
        /// A missing key or null value gives 0.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// A missing key or null value gives 0, which is why the TPO lookups drop oids that are not
        /// positive.
        /// </summary>
        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// A missing key or null value gives null, so callers that use ! on a date assume the
        /// column was filled.
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }
    }
}
