/*
 * Builds per-branch report rows that put open receivable amounts next to sales totals. The raw
 * filter object is wrapped into typed filters, and those filters are turned into header text; the
 * query builders read the same typed filters, so they must be set before any query runs. _Carregar
 * calls ProcessarInadimplencia. That method reads receivables, prunes them with per-document-type
 * rules in ProcessarDados, merges in plain-sale, term-sale and open term-sale totals keyed by
 * branch, day and TPO, and then groups and sorts the rows according to the two grouping flags.
 * Every SQL result comes back as dictionaries, which the helpers at the end convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Validacoes;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros.NucleoComercial;

namespace Enterprise.Datasets
{
    /// <summary>
    /// Relatório: Inadimplência sintético de clientes
    /// CodigoRelatorio: R0033
    /// CodigoSistema: NetCore => Enterprise.Datasets.ClientesInadimplentesSinteticoDataSet
    /// </summary>
    [Enterprise.Datasets.Lib.Relatorio("R0033")]
    public class ClientesInadimplentesSinteticoDataSet : Dataset<ClientesInadimplentesSinteticoDataSet>
    {
        /// <summary>
        /// Only forwards the context, the R0033 filter object and the immutable parameters to the
        /// base class. _ExecutarValidacoes and _InicializaFiltros later cast Filtros back to
        /// FiltrosRelatorioR0033, so those casts rely on this constructor's parameter type.
        /// </summary>
        public ClientesInadimplentesSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0033 filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "22";
        }

        #region Filtros

        /// <summary>
        /// The filter wrappers are null until _InicializaFiltros builds them from the raw filter
        /// object. The header formatter and every query builder below read them.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }

        public FiltroMaiorOuIgual<DateTime?> EmissaoInicial { get; set; }

        public FiltroMenorOuIgual<DateTime?> EmissaoFinal { get; set; }

        /// <summary>
        /// The flag filters count as on only when their value is "S". The one exception is this
        /// card option in the term-sale query: there it tests for "N", and any other value,
        /// including an unset filter, takes the other branch.
        /// </summary>
        public FiltroIgual<string> ConsiderarCartaoPrazoComoValorFinanciado { get; set; }

        public FiltroIgual<string> AgruparValoresPorTpo { get; set; }

        public FiltroIgual<string> AgruparValoresPorMes { get; set; }

        public FiltroIgual<string> ListarConsolidadosNaoVencidos { get; set; }

        /// <summary>
        /// Holds TPO hierarchy numbers, not OIDs. ObterTpoOidsSelecionados and ObterListaTpo expand
        /// it to OIDs with their own query against the TPO table.
        /// </summary>
        public FiltroIn<string[]> ListaTpo { get; set; }

        #endregion

        #region Parâmetros

        /// <summary>
        /// These are header strings filled by _InicializaParametros; none of the queries read them.
        /// </summary>
        [Parametro]
        public string ParamCodigoFilial { get; set; }

        [Parametro]
        public string ParamPeriodo { get; set; }

        [Parametro]
        public string ParamConsiderarCartaoPrazoComoValorFinanciado { get; set; }

        [Parametro]
        public string ParamAgruparValoresPorTpo { get; set; }

        [Parametro]
        public string ParamAgruparValoresPorMes { get; set; }

        [Parametro]
        public string ParamListaSelecionadaTpo { get; set; }

        [Parametro]
        public string ParamListaTpo { get; set; }

        [Parametro]
        public string ParamListarConsolidadosNaoVencidos { get; set; }

        #endregion

        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            // Stays null when the pipeline accepts the filters, so a caller sees an error only
            // when false is returned.
            erroSistema = null;
            var filtrosLocal = (FiltrosRelatorioR0033)Filtros;
            var resultadoValidacao = new PipelineValidacoes<FiltrosRelatorioR0033>(filtrosLocal).Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is inserted through the %mensagem placeholder of error
                // E000A, so the user sees the specific validation text inside the generic error.
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    })
                };
            }

            return resultadoValidacao.DadosValidos;
        }

        protected override void _InicializaFiltros()
        {
            // Each wrapper takes the raw value as it is. ListaTpo is the only wrapper that also
            // gets the context, since it later renders SQL over hierarchy numbers.
            var filtrosLocal = (FiltrosRelatorioR0033)Filtros;
            
            CodigoFilial = new FiltroIgual<string>(filtrosLocal.CodigoFilial);
            EmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(filtrosLocal.EmissaoInicial);
            EmissaoFinal = new FiltroMenorOuIgual<DateTime?>(filtrosLocal.EmissaoFinal);
            ConsiderarCartaoPrazoComoValorFinanciado = new FiltroIgual<string>(filtrosLocal.ConsiderarCartaoPrazoComoValorFinanciado);
            AgruparValoresPorTpo = new FiltroIgual<string>(filtrosLocal.AgruparValoresPorTpo);
            AgruparValoresPorMes = new FiltroIgual<string>(filtrosLocal.AgruparValoresPorMes);
            ListaTpo = new FiltroIn<string[]>(filtrosLocal.ListaTpo, dbContext);
            ListarConsolidadosNaoVencidos = new FiltroIgual<string>(filtrosLocal.ListarConsolidadosNaoVencidos);
        }

        /// <summary>
        /// Turns the filters into display text. A flag shows "Sim" only when it is filled and
        /// equals "S", and the branch shows its code or "Não". A missing period bound shows as
        /// "__/__/____", so a start date alone gives "dd/MM/yyyy até __/__/____".
        /// ParamListaSelecionadaTpo is computed first because ParamListaTpo depends on it; with no
        /// selection, no TPO names are looked up.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // Parâmetro de lista selecionada TPO
            ParamListaSelecionadaTpo = (ListaTpo.FiltroPreenchido() && ListaTpo.Valor.Any()) ? "Sim" : "Não";

            // Parâmetro código filial
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";

            // Parâmetro período
            if (FiltroDefinido(EmissaoInicial) && FiltroDefinido(EmissaoFinal))
                ParamPeriodo = $"{EmissaoInicial.Valor:dd/MM/yyyy} até {EmissaoFinal.Valor:dd/MM/yyyy}";
            else if (FiltroDefinido(EmissaoInicial))
                ParamPeriodo = $"{EmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (FiltroDefinido(EmissaoFinal))
                ParamPeriodo = $"__/__/____ até {EmissaoFinal.Valor:dd/MM/yyyy}";
            else
                ParamPeriodo = "__/__/____ até __/__/____";

            // Parâmetro cartão prazo
            ParamConsiderarCartaoPrazoComoValorFinanciado = ConsiderarCartaoPrazoComoValorFinanciado.FiltroPreenchido() && ConsiderarCartaoPrazoComoValorFinanciado.Valor == "S" ? "Sim" : "Não";

            // Parâmetros de agrupamento
            ParamAgruparValoresPorTpo = AgruparValoresPorTpo.FiltroPreenchido() && AgruparValoresPorTpo.Valor == "S" ? "Sim" : "Não";
            ParamAgruparValoresPorMes = AgruparValoresPorMes.FiltroPreenchido() && AgruparValoresPorMes.Valor == "S" ? "Sim" : "Não";

            // Parâmetro lista TPO
            ParamListaTpo = ParamListaSelecionadaTpo == "Não" ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpo);

            // Parâmetro consolidados não vencidos
            ParamListarConsolidadosNaoVencidos = ListarConsolidadosNaoVencidos.FiltroPreenchido() && ListarConsolidadosNaoVencidos.Valor == "S" ? "Sim" : "Não";
        }

        /// <summary>
        /// Stores the processed rows in Dados and reports success. This method never builds a
        /// failure result, and exceptions from the queries are not caught here.
        /// </summary>
        public override ResultadoOperacao<ClientesInadimplentesSinteticoDataSet> _Carregar()
        {
            // Processar dados de inadimplência agrupados por TPO
            var dadosRelatorio = ProcessarInadimplencia();

            // Atribui os dados processados ao Dados
            Dados = dadosRelatorio;

            return ResultadoOperacao<ClientesInadimplentesSinteticoDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Processa os dados aplicando as regras de agrupamento, consolidados e rastros.
        /// Opera na lista em memória resultado da consulta SQL.
        /// </summary>
        private void ProcessarDados(List<DadosRecebimento> resultado)
        {
            // An empty list skips the prazo parameter lookup and every per-item query.
            if (!resultado.Any())
                return;

            // Read once for the whole list. A missing or non-numeric parameter gives 0, and under
            // rule 29711 a prazo of 0 keeps every item due today or earlier.
            int prazoInadimplencia = ObterPrazoInadimplenciaDocumento();
            // Taken once, so every due-date comparison in this pass uses the same day.
            DateTime hoje = DateTime.Today;

            // Consolidados YA_VENCER e seus rastros órfãos
            bool listarConsolidadosNaoVencidos = ListarConsolidadosNaoVencidos.FiltroPreenchido() && ListarConsolidadosNaoVencidos.Valor == "S";
            // Without this option, items with SituacaoPrevisao 2 that are due today or later are
            // dropped, together with the accounts that ObterOidsRastrosDeConsolidados links to
            // them. Items without a due date never enter this set.
            if (!listarConsolidadosNaoVencidos)
            {
                var oidsYAVencer = resultado
                    .Where(x => x.SituacaoPrevisao == 2 && x.Vencimento.HasValue && x.Vencimento.Value.Date >= hoje)
                    .Select(x => x.Oid)
                    .ToHashSet();

                // Skips the extra query when nothing qualifies; the called method would return an
                // empty set in that case anyway.
                var oidsXRastrosOrfaos = oidsYAVencer.Count == 0
                    ? new HashSet<int>()
                    : ObterOidsRastrosDeConsolidados(oidsYAVencer);

                // RemoveAll changes the caller's list in place, and ProcessarInadimplencia
                // aggregates this same list afterwards.
                resultado.RemoveAll(x => oidsYAVencer.Contains(x.Oid) || oidsXRastrosOrfaos.Contains(x.Oid));
            }

            // Consolidados VENCIDOS (EM_ABERTO) continuam aparecendo, mas com valor zerado para evitar dupla contagem
            foreach (var consolidado in resultado
                .Where(x => x.SituacaoPrevisao == 3 && x.RDocDeOrigem == 9))
            {
                // These rows stay in the list, so their branch, day and TPO still get a report
                // row. They add nothing to TotInadimplencia.
                consolidado.ValorNaMoeda1 = 0;
            }

            // Regras aplicadas por item:
            for (int i = resultado.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets RemoveAt drop the current item without shifting any
                // item not yet visited.
                var item = resultado[i];

                // One use-case call per item. Only the three values below keep an item; a null
                // result or any other number removes it.
                int? regra = ObterDadoAdicionalRegraInadimplencia(item.RTipo);
                if (regra != 29709 && regra != 29710 && regra != 29711)
                {
                    resultado.RemoveAt(i);
                    continue;
                }

                bool remover = false;

                switch (regra)
                {
                    // Rule 29709 keeps an item only when SituacaoProtesto is 1 or 2. Rule 29710
                    // has no case, so its items are always kept.
                    case 29709:
                        remover = item.SituacaoProtesto != 1 && item.SituacaoProtesto != 2;
                        break;
                    case 29711:
                        if (item.Vencimento.HasValue)
                        {
                            // Counts whole days past due. For an item due 10 days ago this gives
                            // 10, and with a prazo of 30 the test 30 > 10 removes it. An item due
                            // 45 days ago stays, and an item with no due date is always kept under
                            // this rule.
                            var diasDeVencimento = (hoje - item.Vencimento.Value.Date).Days;
                            if (prazoInadimplencia > diasDeVencimento) remover = true;
                        }
                        break;
                }

                if (remover)
                {
                    resultado.RemoveAt(i);
                    continue;
                }

                // Only items that survive every rule reach this lookup. A null return leaves the
                // zero that the query loaded.
                var outrosValores = ObterOutrosValores(item.Oid);
                if (outrosValores.HasValue)
                    item.OutrosValores = outrosValores.Value;
            }
        }

        /// <summary>
        /// Processa os dados de inadimplência agrupando por filial e TPO
        /// </summary>
        public List<RelatorioFiliais> ProcessarInadimplencia()
        {
            // The grouping flags read Valor directly, so any value other than "S", including an
            // unset filter, counts as off.
            bool agruparPorTpo = AgruparValoresPorTpo.Valor == "S";
            // With only the TPO flag, rows regroup by branch and Raiz of the hierarchy: "001.002"
            // and "001.005" merge into one row with Tpo "001", taking name and hierarchy from the
            // first merged row. With only the month flag, days collapse to the first day of their
            // month and TPO fields are blanked. With both flags, both keys apply. With neither,
            // each branch becomes one row with an empty TPO and a MinValue month.
            bool agruparPorMes = AgruparValoresPorMes.Valor == "S";

            // Collects one row per trimmed branch, exact calendar day and TPO OID text across the
            // four passes below. The grouping step at the end collapses these rows.
            var listaFilial = new List<RelatorioFiliais>();

            // 1) Recebíveis (ContaaReceber_r)
            var resultado = ObterConsultaSqlReceber();

            // 2) Aplicar regras de agrupamento, consolidados e rastros dos consolidados
            ProcessarDados(resultado);

            // Receivable rows add only to TotInadimplencia, and their key day is the receivable's
            // emission date.
            foreach (var item in resultado)
            {
                // Normalizar chaves
                string chaveFilial = item.Filial?.Trim() ?? "";
                // A missing date becomes DateTime.MinValue, so undated rows of the same branch and
                // TPO still merge with one another.
                DateTime chaveMes = item.Emissao ?? DateTime.MinValue;
                // PadLeft(10) followed by Trim gives the plain decimal text of the OID: 123
                // becomes "       123" and then "123". The other three passes build their keys in
                // the same form.
                string chaveTpo = item.RTpo.ToString().PadLeft(10).Trim();

                // Procurar duplicidade no resultado usando as chave normalizadas
                var relTmp = listaFilial.FirstOrDefault(f => f.Filial?.Trim() == chaveFilial && f.Mes.Date == chaveMes.Date && f.Tpo?.Trim() == chaveTpo);

                // Caso não exista registro repetido, adiciona novo Relatório
                if (relTmp == null)
                {
                    // The first row for a key sets NomeTpo and HierarquiaTpo; later receivables
                    // under the same key only add to the total.
                    listaFilial.Add(new RelatorioFiliais
                    {
                        Filial = chaveFilial,
                        Mes = chaveMes,
                        Tpo = chaveTpo,
                        NomeTpo = item.NomeTpo ?? "",
                        TotFat = 0,
                        TotFatAPrazo = 0,
                        TotFatAPrazoEmAberto = 0,
                        TotInadimplencia = item.ValorNaMoeda1,
                        HierarquiaTpo = item.HierarquiaTpo
                    });
                }
                else
                {
                    // Caso exista : Soma os valores de inadimplência
                    relTmp.TotInadimplencia += item.ValorNaMoeda1;
                }
            }

            // Agora faz a query TOTAL FATURADO (vendas normais)
            var resultadoFaturamento = ObterDadosFaturamento();

            // Sales rows add to TotFat and are keyed by DtVen. They merge with a receivable row
            // only when the branch, the TPO and the exact day all match.
            foreach (var item in resultadoFaturamento)
            {
                // Normalizar chaves
                string chaveFilial = item.Filial?.Trim() ?? "";
                DateTime chaveMes = item.Data ?? DateTime.MinValue;
                string chaveTpo = item.TpoVenda.ToString().PadLeft(10).Trim();

                // Searches the accumulated list linearly for every source row, comparing trimmed
                // branch, calendar day and TPO text.
                var relTmp = listaFilial.FirstOrDefault(f => f.Filial?.Trim() == chaveFilial && f.Mes.Date == chaveMes.Date && f.Tpo?.Trim() == chaveTpo);
                if (relTmp == null)
                {
                    listaFilial.Add(new RelatorioFiliais
                    {
                        Filial = chaveFilial,
                        Mes = chaveMes,
                        Tpo = chaveTpo,
                        NomeTpo = item.NomeTpo ?? "",
                        TotFat = item.Total,
                        TotFatAPrazo = 0,
                        TotFatAPrazoEmAberto = 0,
                        TotInadimplencia = 0,
                        HierarquiaTpo = item.HierarquiaTpo
                    });
                }
                else
                {
                    relTmp.TotFat += item.Total;
                    // A row first created from a source with no TPO name takes the name from the
                    // first later row that has one.
                    if (string.IsNullOrEmpty(relTmp.NomeTpo))
                        relTmp.NomeTpo = item.NomeTpo ?? "";
                }
            }

            // Agora faz a query TOTAL FATURADO A PRAZO
            var resultadoAPrazo = ObterDadosFaturamentoAPrazo(false);

            // Term-sale rows add to TotFatAPrazo. Their Data is the receivable's Emissao, so the
            // key day here is an emission date, not a sale date.
            foreach (var item in resultadoAPrazo)
            {
                // Normalizar chaves
                string chaveFilial = item.Filial?.Trim() ?? "";
                DateTime chaveMes = item.Data ?? DateTime.MinValue;
                string chaveTpo = item.TpoVenda.ToString().PadLeft(10).Trim();

                var relTmp = listaFilial.FirstOrDefault(f => f.Filial?.Trim() == chaveFilial && f.Mes.Date == chaveMes.Date && f.Tpo?.Trim() == chaveTpo);
                if (relTmp == null)
                {
                    listaFilial.Add(new RelatorioFiliais
                    {
                        Filial = chaveFilial,
                        Mes = chaveMes,
                        Tpo = chaveTpo,
                        NomeTpo = item.NomeTpo ?? "",
                        TotFat = 0,
                        TotFatAPrazo = item.Total,
                        TotFatAPrazoEmAberto = 0,
                        TotInadimplencia = 0,
                        HierarquiaTpo = item.HierarquiaTpo
                    });
                }
                else
                {
                    relTmp.TotFatAPrazo += item.Total;
                    if (string.IsNullOrEmpty(relTmp.NomeTpo))
                        relTmp.NomeTpo = item.NomeTpo ?? "";
                }
            }

            // Agora faz a query TOTAL FATURADO A PRAZO EM ABERTO
            var resultadoAPrazoEmAberto = ObterDadosFaturamentoAPrazo(true);

            // This pass runs the same merge over the open subset from
            // ObterDadosFaturamentoAPrazo(true) and fills only TotFatAPrazoEmAberto.
            foreach (var item in resultadoAPrazoEmAberto)
            {
                // Normalizar chaves
                string chaveFilial = item.Filial?.Trim() ?? "";
                DateTime chaveMes = item.Data ?? DateTime.MinValue;
                string chaveTpo = item.TpoVenda.ToString().PadLeft(10).Trim();

                var relTmp = listaFilial.FirstOrDefault(f => f.Filial?.Trim() == chaveFilial && f.Mes.Date == chaveMes.Date && f.Tpo?.Trim() == chaveTpo);
                if (relTmp == null)
                {
                    listaFilial.Add(new RelatorioFiliais
                    {
                        Filial = chaveFilial,
                        Mes = chaveMes,
                        Tpo = chaveTpo,
                        NomeTpo = item.NomeTpo ?? "",
                        TotFat = 0,
                        TotFatAPrazo = 0,
                        TotFatAPrazoEmAberto = item.Total,
                        TotInadimplencia = 0,
                        HierarquiaTpo = item.HierarquiaTpo
                    });
                }
                else
                {
                    relTmp.TotFatAPrazoEmAberto += item.Total;
                    if (string.IsNullOrEmpty(relTmp.NomeTpo))
                        relTmp.NomeTpo = item.NomeTpo ?? "";
                }
            }

            // Aplicar agrupamentos conforme filtros
            if (agruparPorTpo && !agruparPorMes)
            {
                // Agrupar apenas por TPO (somar todos os meses do mesmo TPO)
                listaFilial = listaFilial
                    .GroupBy(f => new { f.Filial, RaizTpo = Raiz(f.HierarquiaTpo) })
                    .Select(g => new RelatorioFiliais
                    {
                        Filial = g.Key.Filial,
                        Tpo = g.Key.RaizTpo,   // grava só a raiz
                        NomeTpo = g.Select(x => x.NomeTpo).FirstOrDefault() ?? "",
                        HierarquiaTpo = g.Select(x => x.HierarquiaTpo).FirstOrDefault() ?? "",
                        Mes = DateTime.MinValue,
                        TotFat = g.Sum(x => x.TotFat),
                        TotFatAPrazo = g.Sum(x => x.TotFatAPrazo),
                        TotFatAPrazoEmAberto = g.Sum(x => x.TotFatAPrazoEmAberto),
                        TotInadimplencia = g.Sum(x => x.TotInadimplencia)
                    })
                    .OrderBy(f => f.Filial)
                    .ThenBy(f => f.Tpo)
                    .ToList();
            }
            else if (!agruparPorTpo && agruparPorMes)
            {
                // Agrupar apenas por mês (somar todos os TPO do mesmo mês)
                listaFilial = listaFilial
                    .GroupBy(f => new { f.Filial, f.Mes.Year, f.Mes.Month })
                    .Select(g => new RelatorioFiliais
                    {
                        Filial = g.Key.Filial,
                        Tpo = "",
                        NomeTpo = "",
                        HierarquiaTpo = "",
                        Mes = new DateTime(g.Key.Year, g.Key.Month, 1),
                        TotFat = g.Sum(x => x.TotFat),
                        TotFatAPrazo = g.Sum(x => x.TotFatAPrazo),
                        TotFatAPrazoEmAberto = g.Sum(x => x.TotFatAPrazoEmAberto),
                        TotInadimplencia = g.Sum(x => x.TotInadimplencia)
                    })
                    .OrderBy(f => f.Filial)
                    .ThenBy(f => f.Mes)
                    .ToList();
            }
            else if (agruparPorTpo && agruparPorMes)
            {
                // Agrupar por TPO E mês (combinação dos dois)
                listaFilial = listaFilial
                    .GroupBy(f => new { f.Filial, f.Mes.Year, f.Mes.Month, RaizTpo = Raiz(f.HierarquiaTpo) })
                    .Select(g => new RelatorioFiliais
                    {
                        Filial = g.Key.Filial,
                        Tpo = g.Key.RaizTpo,   // grava só a raiz
                        NomeTpo = g.Select(x => x.NomeTpo).FirstOrDefault() ?? "",
                        HierarquiaTpo = g.Select(x => x.HierarquiaTpo).FirstOrDefault() ?? "",
                        Mes = new DateTime(g.Key.Year, g.Key.Month, 1),
                        TotFat = g.Sum(x => x.TotFat),
                        TotFatAPrazo = g.Sum(x => x.TotFatAPrazo),
                        TotFatAPrazoEmAberto = g.Sum(x => x.TotFatAPrazoEmAberto),
                        TotInadimplencia = g.Sum(x => x.TotInadimplencia)
                    })
                    .OrderBy(f => f.Filial)
                    .ThenBy(f => f.Mes)
                    .ThenBy(f => f.Tpo)
                    .ToList();
            }
            else
            {
                // Sem agrupamentos especiais: agrupar apenas por Filial
                listaFilial = listaFilial
                    .GroupBy(f => f.Filial)
                    .Select(g => new RelatorioFiliais
                    {
                        Filial = g.Key,
                        Tpo = "",
                        NomeTpo = "",
                        HierarquiaTpo = "",
                        Mes = DateTime.MinValue,
                        TotFat = g.Sum(x => x.TotFat),
                        TotFatAPrazo = g.Sum(x => x.TotFatAPrazo),
                        TotFatAPrazoEmAberto = g.Sum(x => x.TotFatAPrazoEmAberto),
                        TotInadimplencia = g.Sum(x => x.TotInadimplencia)
                    })
                    .OrderBy(f => f.Filial)
                    .ToList();
            }

            // Ordenação final
            listaFilial = listaFilial
                .OrderBy(f => f.Filial?.Trim())
                .ThenBy(f => f.Mes == DateTime.MinValue ? "999999" : f.Mes.ToString("yyyyMM"))
                .ThenBy(f => f.Tpo)
                .ToList();

            // Rows come out ordered by trimmed branch, then by month with undated rows last, then
            // by TPO. Undated rows sort last because DateTime.MinValue sorts as "999999", which
            // comes after the yyyyMM text of any real month.
            return listaFilial;
        }

        //==========================
        // MÉTODOS PARA FATURAMENTO
        //==========================
        public class DadosFaturamento
        {
            /// <summary>
            /// Holds TotVen or ValPrev from ObterDadosFaturamento, or ValornaMoeda1 from
            /// ObterDadosFaturamentoAPrazo.
            /// </summary>
            public decimal Total { get; set; }
            public string Filial { get; set; }
            /// <summary>
            /// Holds DtVen in the sales query and the receivable's Emissao in the term-sale query.
            /// It is null when the column is missing or null.
            /// </summary>
            public DateTime? Data { get; set; }
            /// <summary>
            /// The TPO OID, which ProcessarInadimplencia later turns into text for the merge key.
            /// </summary>
            public int TpoVenda { get; set; }
            public string NomeTpo { get; set; }
            public string HierarquiaTpo { get; set; }
        }

        /// <summary>
        /// Executa a query de vendas para obter dados de faturamento.
        /// </summary>
        private List<DadosFaturamento> ObterDadosFaturamento()
        {
            // Busca os OIDs de TPO com base no filtro do usuário, conforme lógica do Crystal Reports
            var tpoOidsSelecionados = ObterTpoOidsSelecionados();

            // Filtro de TPO que é mutável baseado na seleção do usuário
            string filtroTpoInMutavel = tpoOidsSelecionados.Count > 0 
                ? " AND T.Oid IN (" + string.Join(",", tpoOidsSelecionados) + ") " 
                : "";

            // Filtro de TPO que não é considerado como venda (oposto do filtro de inadimplência)
            string filtroTpoNotIncludeImutavel = ObterCondicaoTposSimplesRemessa();

            // The first UNION ALL branch reads sales with NumPed 0 through NFSaidaCad. The second
            // reads sales tied by NumPed to PrevCliCad rows, one row per PrevCliCad entry. UNION
            // ALL keeps repeated rows, so equal values are all summed. The simple-remessa
            // exclusion refers to alias N, so it appears only in the first branch, and an empty
            // TPO selection adds no TPO restriction.
            string filtroFilialParam = FiltroDefinido(CodigoFilial) ? " AND V.Filial = @CodFilial " : "";

            // Query de faturamento conforme Crystal Report
            string sql = $@"
        SELECT V.TotVen AS Total, V.Filial, V.DtVen, T.Oid AS TpoVenda, I.Nome AS NomeTpo, T.HierarquiaNumero AS HIERARQUIA_TPO
        FROM VendassCad V, NFSaidaCad N, TPO T, Item I
        WHERE V.NumPed = 0
          AND V.DtVen BETWEEN @DataInicial AND @DataFinal
          AND N.NumOrd = V.NumOrd
          AND T.HierarquiaNumero = N.Tpo
          AND T.Oid = I.Oid
          {filtroTpoInMutavel}
          {filtroTpoNotIncludeImutavel}{filtroFilialParam}
        UNION ALL
        SELECT P.ValPrev AS Total, V.Filial, V.DtVen, T.Oid AS TpoVenda, I.Nome AS NomeTpo, T.HierarquiaNumero AS HIERARQUIA_TPO
        FROM VendassCad V, PrevCliCad P, TPO T, PediClicad PC, Item I
        WHERE V.NumPed = P.NumPed
          AND V.DtVen BETWEEN @DataInicial AND @DataFinal
          AND PC.NumPed = V.NumPed
          AND T.HierarquiaNumero = PC.Tpo
          AND T.Oid = I.Oid
          {filtroTpoInMutavel}
          {filtroFilialParam}";

            // Cria a lista de parâmetros
            var parametros = new List<ParametroSQL>
    {
        new ParametroSQL { Nome = "@DataInicial", Valor = EmissaoInicial.Valor },
        new ParametroSQL { Nome = "@DataFinal", Valor = EmissaoFinal.Valor }
    };

            // @CodFilial is added under the same FiltroDefinido test that emits the placeholder in
            // both branches. The two tests must stay in step, or the query would reference an
            // undefined parameter.
            if (FiltroDefinido(CodigoFilial))
            {
                parametros.Add(new ParametroSQL { Nome = "@CodFilial", Valor = CodigoFilial.Valor });
            }

            // The keys read here must match the column names as DictAsObject returns them; a
            // missing key quietly becomes 0, "" or null through the helpers.
            var faturamento = ExecutarSQL.DictAsObject(sql, dbContext, parametros)
                .Select(row => new DadosFaturamento
                {
                    Total = GetDecimalValue(row, "TOTAL"),
                    Filial = GetStringValue(row, "FILIAL"),
                    Data = GetDateTimeValue(row, "DTVEN"),
                    TpoVenda = GetIntValue(row, "TPOVENDA"),
                    NomeTpo = GetStringValue(row, "NOMETPO"),
                    HierarquiaTpo = GetStringValue(row, "HIERARQUIA_TPO")
                })
                .ToList();

            return faturamento;
        }

        /// <summary>
        /// Obtém dados de faturamento a prazo.
        /// Se emAberto = false: títulos a prazo
        /// Se emAberto = true: apenas títulos ainda em aberto (EM_ABERTO)
        /// </summary>
        private List<DadosFaturamento> ObterDadosFaturamentoAPrazo(bool emAberto = false)
        {
            // Uses the same OID expansion as ObterDadosFaturamento but matches it against C.RTpo.
            // No selection means no TPO restriction.
            var tpoOidsSelecionados = ObterTpoOidsSelecionados();
            string filtroTpoSql = tpoOidsSelecionados.Count > 0
                ? " AND C.RTpo IN (" + string.Join(",", tpoOidsSelecionados) + ") "
                : "";

            // The @OID_TIPO_CAR parameter below is added under this same "N" test, so the two
            // checks must stay identical.
            string filtroCategoria = ConsiderarCartaoPrazoComoValorFinanciado.Valor == "N"
                ? "AND CL.RCATEGORIA <> @OID_TIPO_CAR"
                : "AND C.RFormaDePagar <> 153014"; // 153014 = oid de FormaDePagar

            // Filtro de filial só entra quando o usuário escolheu (paridade com ObterDadosFaturamento).
            // Em aberto: parte 1 usa V.Filial e parte 2 usa NF.Filial; caso contrário as duas partes usam F.Filial.
            string filtroFilial = "";
            string filtroFilialConsolidado = "";
            string filtroFilialApagar = "";
            if (FiltroDefinido(CodigoFilial))
            {
                if (emAberto)
                {
                    filtroFilial = " AND V.Filial = @CodigoFilial ";
                    filtroFilialConsolidado = " AND NF.Filial = @CodigoFilial ";
                }
                else
                {
                    filtroFilialApagar = " AND F.Filial = @CodigoFilial ";
                }
            }

            // Filtro opcional para consolidados (apenas se emAberto = true)
            string filtroConsolidado = emAberto ? "AND C.Rsituacao = 2347 AND C.SituacaoPrevisao = 3 " : "";

            // Path 2 exclui documentos do PDV (OIDDocdeOrigem <= 7) para faturamento — proximo dos valores virtuais do SQL original.
            // Em aberto (APrazoEmAberto) queremos saber o total faturado a prazo que ainda esta em aberto nos titulos a receber,
            // que inclui valores de consolidados e documentos de origem PDV. Por isso a exclusao de OIDDocdeOrigem NAO se aplica nesse caso.
            string filtroDocPdv = emAberto ? "" : "AND NF.oiddocdeorigem > 7 ";

            // The first branch reaches receivables through VendassCad by sale date, and the second
            // through NFSAIDACAD by invoice emission date. UNION removes identical rows, and
            // because C.Oid is selected, a receivable found by both branches is counted once. With
            // emAberto, both branches keep only Rsituacao 2347 with SituacaoPrevisao 3.
            string sql = $@"
            SELECT C.Oid, C.ValornaMoeda1 AS Total, F.Filial, C.Emissao, C.RTpo, I.Nome AS NomeTpo, T.HierarquiaNumero AS HIERARQUIA_TPO
            FROM ContaaReceber_r C, VendassCad V, FilialCad F, Classificacao CL, Item I, TPO T
            WHERE C.RDocdeOrigem = V.OIDDocdeOrigem 
            AND V.DtVen BETWEEN @DataInicial AND @DataFinal 
            AND I.Oid = C.Rtpo
            AND T.Oid = I.Oid
            {filtroTpoSql}
            {filtroConsolidado}
            AND C.REmitente = F.OID 
            AND CL.RITEM = C.RDESTINATARIO 
            {filtroCategoria}
            {filtroFilial}
            {filtroFilialApagar}
            UNION 
            SELECT C.Oid, C.ValornaMoeda1 AS Total, F.Filial, C.Emissao, C.RTpo, I.Nome AS NomeTpo, T.HierarquiaNumero AS HIERARQUIA_TPO
            FROM ContaaReceber_r C, NFSAIDACAD NF, FilialCad F, Classificacao CL, Item I, TPO T
            WHERE C.RDocdeOrigem = NF.OIDDocdeOrigem 
            {filtroDocPdv}
            AND NF.DtEmis BETWEEN @DataInicial AND @DataFinal 
            AND I.Oid = C.Rtpo
            AND T.Oid = I.Oid
            {filtroTpoSql}
            {filtroConsolidado}
            AND C.REmitente = F.OID 
            AND CL.RITEM = C.RDESTINATARIO 
            {filtroCategoria}
            {filtroFilialConsolidado}{filtroFilialApagar}
            ORDER BY F.Filial, C.Emissao, C.Rtpo";

            // Cria a lista de parâmetros
            var parametros = new List<ParametroSQL>
            {
                new ParametroSQL { Nome = "@DataInicial", Valor = EmissaoInicial.Valor },
                new ParametroSQL { Nome = "@DataFinal", Valor = EmissaoFinal.Valor }
            };

            // Adiciona parâmetros apenas se forem necessários
            if (ConsiderarCartaoPrazoComoValorFinanciado.Valor == "N")
            {
                parametros.Add(new ParametroSQL { Nome = "@OID_TIPO_CAR", Valor = 17763 });
            }

            if (FiltroDefinido(CodigoFilial))
            {
                parametros.Add(new ParametroSQL { Nome = "@CodigoFilial", Valor = CodigoFilial.Valor });
            }

            // Data is read from EMISSAO here, so the merge key in ProcessarInadimplencia uses the
            // receivable's emission day for these totals.
            var faturamento = ExecutarSQL.DictAsObject(sql, dbContext, parametros)
                .Select(row => new DadosFaturamento
                {
                    Total = GetDecimalValue(row, "TOTAL"),
                    Filial = GetStringValue(row, "FILIAL"),
                    Data = GetDateTimeValue(row, "EMISSAO"),
                    TpoVenda = GetIntValue(row, "RTPO"),
                    NomeTpo = GetStringValue(row, "NOMETPO"),
                    HierarquiaTpo = GetStringValue(row, "HIERARQUIA_TPO")
                })
                .ToList();

            return faturamento;
        }

        //==========================
        // MÉTODOS AUXILIARES
        //==========================

        /// <summary>
        /// Retorna a raiz da hierarquia de TPO.
        /// Exemplos:
        ///   "001"       -> "001"
        ///   "001.001"   -> "001"
        ///   "001.002.01" -> "001"
        ///   null/vazio   -> "ZZZ" (vai pro final na ordenação ASC)
        /// </summary>
        private static string Raiz(string hier)
        {
            if (string.IsNullOrWhiteSpace(hier))
                return "ZZZ";

            // Commas count as separators, so "1,2" is read like "1.2". The first segment is
            // left-padded to three digits: "12.3" gives "012", and "001.002.01" gives "001".
            string h = hier.Replace(',', '.').Trim();
            string[] partes = h.Split('.');
            string raiz = partes.Length > 0 ? partes[0] : "ZZZ";
            return raiz.PadLeft(3, '0');
        }

        #region OBTER CONDIÇÕES TPO

        /// <summary>
        /// Obtém a condição para TPOs que não são considerados como venda (TPOs de simples remessa configurados nas filiais).
        /// </summary>
        private string ObterCondicaoTposSimplesRemessa()
        {
            // Verifica se o parâmetro está ativo
            if (!ObterParamEmitirNotaSimplesFaturamento(ParametrosImutaveis.OidFilial, dbContext))
                return string.Empty;

            // The on/off parameter is read only for the current branch from ParametrosImutaveis.
            // When it is on, the simple-remessa TPO of every branch in FilialCad is collected.
            var hierarquiasFinais = new List<string>();
            var filiais = ExecutarSQL.DictAsObject("SELECT Oid FROM FilialCad ORDER BY Filial", dbContext);
            foreach (var f in filiais)
            {
                int oidFilial = GetIntValue(f, "OID");
                // One parameter lookup and one TPO query per branch; a branch without a configured
                // TPO contributes nothing.
                var tpoSimples = ObterHierarquiaNumeroTpoSimplesRemessa(oidFilial, dbContext);
                if (!string.IsNullOrWhiteSpace(tpoSimples))
                    hierarquiasFinais.Add(tpoSimples.Trim());
            }

            // When no branch has a configured TPO, no exclusion clause is produced at all.
            if (!hierarquiasFinais.Any())
                return string.Empty;

            // Vamos às aspas!
            var sqlCondicao = string.Join(",", hierarquiasFinais.Distinct().Select(h => $"'{h.Replace("'", "''")}'"));

            // Duplicates are dropped and single quotes doubled before each value is quoted. For
            // example, "1.2", "1.2" and "3" give "AND N.Tpo NOT IN ('1.2','3') ".
            return $"AND N.Tpo NOT IN ({sqlCondicao}) ";
        }

        /// <summary>
        /// Retorna a hierarquia do TPO simples que é considerado como Remessa para faturamento.
        /// </summary>
        public string ObterHierarquiaNumeroTpoSimplesRemessa(int oidFilial, EnterpriseDBContext dbContext)
        {
            // Busca o valor do parâmetro
            var usecaseParametro = new ObterParametroInput()
            {
                NomeInterno = "TPO_SIMPLES_REMESSA",
                OidItem = oidFilial,
            };

            // Reads the TPO_SIMPLES_REMESSA parameter stored for the given branch OID.
            var getParametro = new ObterParametros().Executar(usecaseParametro, dbContext, true);

            var valorParametro = getParametro?.Resultado?.Valor;
            // The parameter must hold a TPO OID as an integer. A blank or non-numeric value gives
            // an empty string, as does an OID with no matching TPO row.
            if (string.IsNullOrWhiteSpace(valorParametro) || !int.TryParse(valorParametro, out var oidTpoSimplesRemessa))
                return string.Empty;

            var hierarquiaBD = dbContext.TPOs.Where(x => x.Oid == oidTpoSimplesRemessa).Select(x => x.HierarquiaNumero).FirstOrDefault();

            return hierarquiaBD?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Obtém os oids de TPO selecionados pelo usuário na lista de filtro.
        /// </summary>
        private HashSet<int> ObterTpoOidsSelecionados()
        {
            if (!FiltroDefinido(ListaTpo))
                return new HashSet<int>();

            // Expands the selected hierarchy numbers into OIDs with a separate query. OIDs of 0 or
            // less, which include the 0 that GetIntValue gives for null, are discarded.
            string whereHierarquia = ListaTpo.ToSqlWhere("HIERARQUIANUMERO");
            
            var oidsTpo = ExecutarSQL.DictAsObject($"SELECT DISTINCT OID FROM TPO WHERE {whereHierarquia}", dbContext)
                .Select(r => GetIntValue(r, "OID"))
                .Where(x => x > 0)
                .ToHashSet();

            return oidsTpo;
        }

        #endregion

        #region OBTER OUTROS VALORES

        /// <summary>
        /// Consulta outros valores (encargos/juros) do título.
        /// </summary>
        private decimal? ObterOutrosValores(int? oid)
        {
            // Sums every ENCARGO row linked to the given item; ProcessarDados calls this once for
            // each receivable that survives its rules.
            var sql = @"SELECT SUM(VALOR) AS OutrosValores FROM ENCARGO WHERE RITEM = @oid";

            // oid.Value requires a non-null argument; ProcessarDados passes the int Oid of each
            // item, so it always has a value there.
            var parametros = new List<ParametroSQL>
            {
                new ParametroSQL { Nome = "@oid", Valor = oid.Value }
            };

            // Returns null only when no row comes back; the caller then keeps the OutrosValores it
            // already has.
            var row = ExecutarSQL.DictAsObject(sql, dbContext, parametros).FirstOrDefault();
            if (row != null)
            {
                return GetDecimalValue(row, "OUTROSVALORES");
            }
            return null;
        }

        #endregion

        #region Query SQL de ContaaReceber + regras auxiliares (filial, período, hierarquia, rastros)

        /// <summary>
        /// Executa a query de recebimentos.
        /// Aplica filtro por filial (ou pelas filiais autorizadas do usuário),
        /// período de emissão e filtro por TPO com hierarquia.
        /// </summary>
        private List<DadosRecebimento> ObterConsultaSqlReceber()
        {
            // Each entry is a complete condition. They are joined with AND and appended after the
            // fixed WHERE conditions, which is why the joined text starts with "AND ".
            var filtrosDinamicos = new List<string>();

            // Filtro por filial — compara o código da filial (F.Filial)
            if (FiltroDefinido(CodigoFilial))
            {
                // An explicit branch choice compares its code against F.Filial.
                filtrosDinamicos.Add(CodigoFilial.ToSqlWhere("F.Filial"));
            }
            else
            {
                // Default com autorização do usuário (paridade com o SQL original)
                var uc = new ListarFiliaisAutorizadasPorUsuario();
                // Without a chosen branch, rows are limited to the branch OIDs returned for the
                // current user. When that list is empty, no branch condition is added.
                var resultadoAutorizacao = uc.Executar(ParametrosImutaveis.OidUsuario, dbContext, 0);

                if (resultadoAutorizacao.Resultado.Filiais.Any())
                {
                    filtrosDinamicos.Add(Enterprise.DB.SqlHelper.ToSqlWhereIn(
                        "F.OID",
                        resultadoAutorizacao.Resultado.Filiais.Select(f => f.Oid).ToArray()) ?? "");
                }
            }

            // Filtro de período pela emissão (CR.EMISSAO)
            if (FiltroDefinido(EmissaoInicial))
            {
                // The two bounds are independent, so either one alone gives an open-ended range on
                // CR.EMISSAO.
                filtrosDinamicos.Add(EmissaoInicial.ToSqlWhere("CR.EMISSAO"));
            }
            if (FiltroDefinido(EmissaoFinal))
            {
                filtrosDinamicos.Add(EmissaoFinal.ToSqlWhere("CR.EMISSAO"));
            }

            // Filtro de TPO com hierarquia
            if (FiltroDefinido(ListaTpo))
            {
                // If the selected hierarchies match no TPO, ObterListaTpo returns an empty string
                // and no TPO condition is added.
                var filtroListaTpo = ObterListaTpo();
                if (!string.IsNullOrEmpty(filtroListaTpo))
                    filtrosDinamicos.Add(filtroListaTpo);
            }

            // Junta os filtros
            var whereDinamico = filtrosDinamicos.Any()
                ? "AND " + string.Join(Environment.NewLine + " AND ", filtrosDinamicos)
                : string.Empty;

            // The CAST zero columns fill the DTO's total fields with 0; ProcessarInadimplencia
            // later merges in the real totals, and ProcessarDados fills OutrosValores. Only
            // RSITUACAO 2347 with SITUACAOPREVISAO 2 or 3 is read, and those are the two values
            // ProcessarDados tests. The INNER JOINs drop receivables that lack a matching client,
            // document type, collection account or TPO item.
            var sql = $@"
                SELECT 
                    F.FILIAL, 
                    CAST(0 AS NUMERIC(14,4)) AS OUTROSVALORES, IT.NOME AS NOMETPO, TP.HIERARQUIANUMERO AS HIERARQUIA_TPO,
                    CAST(0 AS NUMERIC(14,4)) AS TOTFAT, 
                    CAST(0 AS NUMERIC(14,4)) AS TOTFATAPRAZO, 
                    CAST(0 AS NUMERIC(14,4)) AS TOTFATAPRAZOEMABERTO, 
                    CR.VENCIMENTO, CR.RTIPO, CR.SITUACAOPROTESTO, CR.RTPO, CR.VALORNAMOEDA1, CR.EMISSAO, CR.OID,
                    CR.SITUACAOPREVISAO, CR.RDOCDEORIGEM
                FROM CONTAARECEBER_R CR
                    INNER JOIN FILIALCAD F ON CR.REMITENTE = F.OID
                    INNER JOIN CLIENTECAD C ON C.OID = CR.RCLIENTE
                    INNER JOIN TIPODEDOCUMENTO_R T ON T.OID = CR.RTIPO
                    INNER JOIN ITEM I ON I.OID = CR.RCONTADECOBRANCA
                    INNER JOIN ITEM IT ON IT.OID = CR.RTPO
                    INNER JOIN TPO  TP ON TP.OID = IT.OID
                WHERE
                    CR.RSITUACAO = 2347 
                    AND CR.SITUACAOPREVISAO IN (2, 3)
                    {whereDinamico}
                ORDER BY
                    F.FILIAL, CR.EMISSAO, CR.RTIPO";

            // Each column is read by its select-list name. A missing or null value becomes 0, ""
            // or null through the helpers, so RTipo, Oid and RTpo are 0 rather than null.
            var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new DadosRecebimento
                {
                    Filial = GetStringValue(row, "FILIAL"),
                    OutrosValores = GetDecimalValue(row, "OUTROSVALORES"),
                    NomeTpo = GetStringValue(row, "NOMETPO"),
                    TotFat = GetDecimalValue(row, "TOTFAT"),
                    TotFatAPrazo = GetDecimalValue(row, "TOTFATAPRAZO"),
                    TotFatAPrazoEmAberto = GetDecimalValue(row, "TOTFATAPRAZOEMABERTO"),
                    Vencimento = GetDateTimeValue(row, "VENCIMENTO"),
                    RTipo = GetIntValue(row, "RTIPO"),
                    SituacaoProtesto = GetDecimalValue(row, "SITUACAOPROTESTO"),
                    ValorNaMoeda1 = GetDecimalValue(row, "VALORNAMOEDA1"),
                    Emissao = GetDateTimeValue(row, "EMISSAO"),
                    Oid = GetIntValue(row, "OID"),
                    HierarquiaTpo = GetStringValue(row, "HIERARQUIA_TPO"),
                    RTpo = GetIntValue(row, "RTPO"),
                    SituacaoPrevisao = GetIntValue(row, "SITUACAOPREVISAO"),
                    RDocDeOrigem = GetIntValue(row, "RDOCDEORIGEM")
                })
                .ToList();

            return resultado;
        }

        /// <summary>
        /// Monta o filtro de TPO replicando o comportamento do Crystal original:
        ///   - Busca os TPOs que fazem parte da hierarquia do filtro;
        ///   - Filtra por esses OIDs diretos na query (CR.RTPO IN (...)) — execução barata do lado do banco.
        /// </summary>
        public string ObterListaTpo()
        {
            // Builds a ready SQL condition on CR.RTPO for the receivables query, whereas
            // ObterTpoOidsSelecionados returns a set used to build IN lists.
            if (!FiltroDefinido(ListaTpo))
                return string.Empty;

            // Recupera o OID dos TPOs que estão dentro da hierarquia filtrada
            string whereHierarquia = ListaTpo.ToSqlWhere("HIERARQUIANUMERO");
            var oidsTpo = ExecutarSQL.DictAsObject(
                $"SELECT DISTINCT OID FROM TPO WHERE {whereHierarquia}", dbContext)
                .Select(r => GetIntValue(r, "OID"))
                .Where(oid => oid > 0)
                .Distinct()
                .ToArray();

            // An empty expansion returns an empty string, so the caller adds no TPO condition.
            if (oidsTpo.Length == 0)
                return string.Empty;

            // Filtro direto na query por RTPO (item) — não passa pela hierarquia na própria query
            return Enterprise.DB.SqlHelper.ToSqlWhereIn("CR.RTPO", oidsTpo);
        }
        #endregion

        #region Regras recebíveis: dado adicional, situação protesto, OIDDocdeOrigem EQ 9

        /// <summary>
        /// Busca o valor do dado adicional (29713) numérico para o tipo de documento (CODTIPODOC / RTIPO).
        /// Devolve o mesmo valor numérico que o '%Fields.FormulaFields[2079]' do Crystal devolvia (29709/29710/29711).
        /// </summary>
        private int? ObterDadoAdicionalRegraInadimplencia(int? rTipo)
        {
            // A null type gives null, which ProcessarDados treats as a reason to remove the item.
            if (rTipo == null)
                return null;

            var ucInput = new ObterValorDadoAdicionalInput
            {
                RItem = rTipo.Value,
                RDefinicao = 29713d,
                TipoDado = "N"
            };
            var uc = new ObterValorDadoAdicional();
            var resultado = uc.Executar(ucInput, dbContext);

            // A non-success status, a missing result or a missing numeric value returns null.
            // Otherwise the number is cast to int, and ProcessarDados compares it with 29709,
            // 29710 and 29711.
            if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado != null)
            {
                return resultado.Resultado.ValorNumerico.HasValue ? (int?)resultado.Resultado.ValorNumerico.Value : null;
            }

            return null;
        }

        /// <summary>
        /// Busca se o parâmetro de emissão de nota simples de faturamento para entrega futura está ativo
        /// </summary>
        public static bool ObterParamEmitirNotaSimplesFaturamento(int oidFilial, EnterpriseDBContext dbContext)
        {
            // Busca o valor do parâmetro
            var ucInput = new ObterParametroInput()
            {
                NomeInterno = "EMITIR_NOTA_SIMPLES_FATURAMENTO_ENTREGA_FUTURA",
                OidItem = oidFilial,
            };

            // Only the exact text "S" turns the option on; a null result or any other value gives
            // false.
            var resultado = new ObterParametros().Executar(ucInput, dbContext);

            return resultado?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// Coleta os OIDs de rastros de consolidados do mesmo consolidado, mas que nao são o consolidado em questao. (para serem descartados na query do relatorio de cobrança)
        /// </summary>
        private HashSet<int> ObterOidsRastrosDeConsolidados(HashSet<int> oidsConsolidados)
        {
            if (oidsConsolidados == null || oidsConsolidados.Count == 0)
                return new HashSet<int>();

            // The OIDs are integers joined with commas straight into the IN list, so the statement
            // grows with the number of consolidated items.
            var oidsCsv = string.Join(",", oidsConsolidados);

            // From each given account, the query finds the ATOFINANCEIRO acts of type 2720 with
            // RESTORNO up to 7 that touch it. It returns every account on those same acts whose
            // receivable has SITUACAOPREVISAO 3 and RDOCDEORIGEM 9.
            var sql = $@"
            SELECT DISTINCT ACAO_X.RCONTA AS OID_X
            FROM ACAOFINANCEIRA ACAO_Y
            INNER JOIN ATOFINANCEIRO ATO ON ACAO_Y.RATOFINANCEIRO = ATO.OID
            INNER JOIN ACAOFINANCEIRA ACAO_X ON ACAO_X.RATOFINANCEIRO = ATO.OID
            INNER JOIN CONTAARECEBER_R CR_X ON CR_X.OID = ACAO_X.RCONTA
            WHERE ACAO_Y.RCONTA IN ({oidsCsv})
            AND ATO.RTIPO = 2720
            AND ATO.RESTORNO <= 7
            AND CR_X.SITUACAOPREVISAO = 3
            AND CR_X.RDOCDEORIGEM = 9";

            // OIDs of 0 or less are discarded, and the set removes duplicates.
            var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => GetIntValue(row, "OID_X"))
                .Where(oid => oid > 0)
                .ToHashSet();

            return resultado;
        }

        /// <summary>
        /// Busca o parâmetro global de maximo de dias de inadimplencia e devolve seu valor em int (0 quando ausente/inválido).
        /// </summary>
        private int ObterPrazoInadimplenciaDocumento()
        {
            // Looked up against the company OID from ParametrosImutaveis, not against a branch.
            var ucInput = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.PRAZO_PARA_INADIMPLENCIA_DOCUMENTO,
                OidItem = ParametrosImutaveis.OidEmpresa
            };
            var resultado = new ObterParametros().Executar(ucInput, dbContext);

            if (resultado?.Status != StatusOperacao.SUCESSO || resultado?.Resultado == null)
                return 0;

            // A value such as "30" gives 30. Text like "30d" or "30.5" fails TryParse and gives 0.
            if (!int.TryParse(resultado.Resultado.Valor, out int valorInt))
                return 0;

            return valorInt;
        }

        #endregion

        #region Metodos auxiliares do dicionario

        /// <summary>
        /// Helper para obter valor string do dicionário
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            // Missing keys and nulls become an empty string. Other values go through ToString and
            // Trim, so values padded with spaces come back without them.
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString().Trim();
        }

        /// <summary>
        /// Helper para obter valor decimal do dicionário
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            // Missing or null gives 0; Convert.ToDecimal throws on a value it cannot convert.
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// Helper para obter valor int do dicionário
        /// </summary>
        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            // Missing or null gives 0. Convert.ToInt32 rounds fractional numbers to the nearest
            // even integer, so 2.5 becomes 2 and 3.5 becomes 4.
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Helper para obter valor DateTime do dicionário
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            // Missing or null gives null rather than DateTime.MinValue; ProcessarInadimplencia
            // later maps null to MinValue when building keys.
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }

        #endregion

        /// <summary>
        /// DTO para dados de recebimentos retornados pela query (inclui encargos/juros)
        /// </summary>
        public sealed class DadosRecebimento
        {
            public string Filial { get; set; }
            public string TipoDocumento { get; set; }
            /// <summary>
            /// The query loads this as 0, and ProcessarDados replaces it with the ENCARGO sum for
            /// items that pass its rules.
            /// </summary>
            public decimal OutrosValores { get; set; }
            public string NomeTpo { get; set; }
            /// <summary>
            /// TotFat, TotFatAPrazo and TotFatAPrazoEmAberto are always 0 when read from the
            /// receivables query.
            /// </summary>
            public decimal TotFat { get; set; }
            public decimal TotFatAPrazo { get; set; }
            public decimal TotFatAPrazoEmAberto { get; set; }
            public DateTime? Emissao { get; set; }
            public DateTime? Vencimento { get; set; }
            /// <summary>
            /// Summed into TotInadimplencia. ProcessarDados zeroes it for items with
            /// SituacaoPrevisao 3 and RDocDeOrigem 9.
            /// </summary>
            public decimal ValorNaMoeda1 { get; set; }
            public int RTipo { get; set; }
            /// <summary>
            /// Read as a decimal and compared with 1 and 2 under rule 29709.
            /// </summary>
            public decimal SituacaoProtesto { get; set; }
            public int Oid { get; set; }
            public string HierarquiaTpo { get; set; }
            public int RTpo { get; set; }
            /// <summary>
            /// Given the query's filter, this is only ever 2 or 3.
            /// </summary>
            public int SituacaoPrevisao { get; set; }
            public int RDocDeOrigem { get; set; }
        }

        /// <summary>
        /// Classe para armazenar dados processados por filial e TPO
        /// </summary>
        public class RelatorioFiliais
        {
            public string Filial { get; set; }
            /// <summary>
            /// Before grouping this is the exact day of the source row. After grouping it is the
            /// first day of the month, or DateTime.MinValue when months are not grouped.
            /// </summary>
            public DateTime Mes { get; set; }
            /// <summary>
            /// Holds the TPO OID text before grouping, the hierarchy root after TPO grouping, and
            /// an empty string otherwise.
            /// </summary>
            public string Tpo { get; set; }
            public string NomeTpo { get; set; }
            public decimal TotFat { get; set; }
            public decimal TotFatAPrazo { get; set; }
            public decimal TotFatAPrazoEmAberto { get; set; }
            public decimal TotInadimplencia { get; set; }
            public string HierarquiaTpo { get; set; }

            /// <summary>
            /// DateTime.MinValue renders as empty text, so rows not grouped by month show a blank
            /// month in both formats.
            /// </summary>
            public string MesAgrupado => Mes == DateTime.MinValue ? "" : Mes.ToString("yyyyMM");
            public string MesExibicao => Mes == DateTime.MinValue ? "" : Mes.ToString("MM/yyyy");
        }
    }
}
