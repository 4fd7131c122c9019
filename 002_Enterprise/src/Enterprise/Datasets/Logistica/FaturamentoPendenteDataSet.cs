/*
 * Builds the pending-billing report: sales order items that are approved but not yet billed, with
 * their billing branch, availability, adjusted prices and optional delivery summaries.
 * _InicializaFiltros wraps the raw FiltrosFaturamentoPendente values into filter objects.
 * _InicializaParametros and _Carregar read those filter properties, so they depend on
 * _InicializaFiltros having run first. _Carregar calls ObterDadosFaturamentosPendentes, which
 * builds one SQL text from the filters and runs it for the billing branch, the transfer branch or
 * both, turning each returned string dictionary into a record. It then changes the records in
 * memory in a fixed sequence (prices, date and shift filters, availability, documents to collect,
 * ordering, summaries) before _Carregar formats the product text and totals. Several steps depend
 * on company or branch parameters read through ObterParametros.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.Data;

namespace Enterprise.Datasets.Logistica
{
    /// <summary>
    /// Registered as report R0011; the properties marked Parametro are header values filled by
    /// _InicializaParametros and ObterListaResumoDasEntregas, while the Filtro properties drive the
    /// query and the in-memory steps.
    /// </summary>
    [Relatorio("R0011")]
    public class FaturamentoPendenteDataSet : Dataset<FaturamentoPendenteDataSet>
    {
        #region Propriedades

        // Parametros

        [Parametro]
        public string ParamTipoDeReserva { get; set; }

        [Parametro]
        public string ParamPeriodoDeVenda { get; set; }

        [Parametro]
        public string ParamPrevisaoDeEntrega { get; set; }

        [Parametro]
        public string ParamDataMarcada { get; set; }

        /// <summary>
        /// Set from the company parameter
        /// TRATAMENTO_DIFERENCIADO_DATAS_MARCADAS_PREVISTAS_ORCAMENTO; true only when that
        /// parameter exists and equals "S".
        /// </summary>
        [Parametro]
        public bool ParamTrataDatasMarcadasPrevistas { get; set; }

        [Parametro]
        public string ParamGrupo { get; set; }

        [Parametro]
        public string ParamFilialDeVenda { get; set; }

        [Parametro]
        public string ParamFilialDeFaturamento { get; set; }

        /// <summary>
        /// Display text for the billing/transfer option: "Faturamento", "Transferência", "Ambos",
        /// or "Não" for any other value.
        /// </summary>
        [Parametro]
        public string ParamFaturamentoTransferenciaAmbos { get; set; }

        [Parametro]
        public string ParamOpcaoPedidos { get; set; }

        [Parametro]
        public string ParamDataMarcadaInicial { get; set; }

        [Parametro]
        public string ParamTurno { get; set; }

        [Parametro]
        public string ParamRoteiro { get; set; }

        [Parametro]
        public string ParamTipoDeDisponibilidade { get; set; }

        [Parametro]
        public string ParamSomenteProdutosSobEncomenda { get; set; }

        [Parametro]
        public string ParamModelo { get; set; }

        [Parametro]
        public string ParamAvaliarQuantidadeDisponivel { get; set; }

        [Parametro]
        public string ParamTipoDeEntrega { get; set; }

        [Parametro]
        public string ParamOrdem { get; set; }

        [Parametro]
        public string ParamApresentarPrecoFinalDoItemComRateios { get; set; }

        /// <summary>
        /// True only when summaries were requested and at least one summary row by pickup branch
        /// was produced.
        /// </summary>
        [Parametro]
        public bool ParamImprimirResumoPorLocalDeRetirada { get; set; }

        /// <summary>
        /// True only when summaries were requested and at least one summary row by route was
        /// produced.
        /// </summary>
        [Parametro]
        public bool ParamImprimirResumoPorRoteiro { get; set; }

        [Parametro]
        public string ParamImprimirResumoDasEntregas { get; set; }

        // Filtros

        public FiltroIgual<string> FilialDeVenda { get; set; }

        /// <summary>
        /// When defined, this branch replaces the user's authorized branches in the billing-branch
        /// expression passed to both item queries.
        /// </summary>
        public FiltroIgual<string> FilialDeFaturamento { get; set; }

        /// <summary>
        /// Sale date bounds are applied in SQL against vd.DtVen; each bound is added only when that
        /// filter holds a value.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataDeVendaInicial { get; set; }

        public FiltroMenorOuIgual<DateTime?> DataDeVendaFinal { get; set; }

        /// <summary>
        /// Forecast delivery bounds are applied in SQL against the item's own it.dtprevent column.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> PrevisaoDeEntregaInicial { get; set; }

        public FiltroMenorOuIgual<DateTime?> PrevisaoDeEntregaFinal { get; set; }

        /// <summary>
        /// "F" runs only the billing query, "T" only the transfer query, "A" both; with no value or
        /// any other value neither runs and the report is empty.
        /// </summary>
        public FiltroIgual<string> FaturamentoTransferenciaAmbos { get; set; }

        /// <summary>
        /// "A" means both reserved and unreserved items; any other defined value is compared
        /// directly with IT.RESERVA.
        /// </summary>
        public FiltroIgual<string> Pedidos { get; set; }

        /// <summary>
        /// Scheduled delivery bounds are not applied in SQL; RemoverPelaDataMarcada and the
        /// forecast date removal apply them to the loaded records.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataMarcadaInicial { get; set; }

        public FiltroMenorOuIgual<DateTime?> DataMarcadaFinal { get; set; }

        /// <summary>
        /// "M" and "T" keep only items with that shift; "A" keeps every shift.
        /// </summary>
        public FiltroIgual<string> FiltroTurno { get; set; }

        /// <summary>
        /// "00" is matched to the blank route code of two spaces; any other value is compared as is
        /// with PD.CodRote.
        /// </summary>
        public FiltroIgual<string> Roteiro { get; set; }

        /// <summary>
        /// "INDIFERENTE" turns the availability filter off; the other values are matched in
        /// ObterColunaDisponibilidadeFiltrada after upper-casing.
        /// </summary>
        public FiltroIgual<string> TipoDeDisponibilidade { get; set; }

        /// <summary>
        /// "S" makes the complement join an inner join and keeps only Encomenda values 1 and 2.
        /// </summary>
        public FiltroIgual<string> SomenteProdutosSobEncomenda { get; set; }

        /// <summary>
        /// "2" triggers CalculaPreco, unless the final price option is on; "3" together with
        /// FuraFila "S" switches availability to the reservation-based evaluation.
        /// </summary>
        public FiltroIgual<string> ModeloRelatorio { get; set; }

        /// <summary>
        /// Filled from the AvaliarQuantidadeDisponivel filter and only takes effect together with
        /// report model "3".
        /// </summary>
        public FiltroIgual<string> FuraFila { get; set; }

        /// <summary>
        /// 1, 2 and 3 restrict IT.TipoEntr to 'C', 'E' and 'F'; any other value adds no
        /// restriction.
        /// </summary>
        public FiltroIgual<int> TipoDeEntrega { get; set; }

        /// <summary>
        /// "S" builds the two delivery summaries at the end of ObterDadosFaturamentosPendentes.
        /// </summary>
        public FiltroIgual<string> ImprimirResumoDasEntregas { get; set; }

        /// <summary>
        /// Values "1" to "5" choose the final sort; "4" also joins ForneceCad to fetch the supplier
        /// name.
        /// </summary>
        public FiltroIgual<string> Ordem { get; set; }

        /// <summary>
        /// "S" adds tax, discount, expense and financial surcharge columns to the query and
        /// recomputes unit prices in ApresentarPrecosFinais.
        /// </summary>
        public FiltroIgual<string> ApresentarPrecoFinalDoItemComRateios { get; set; }

        /// <summary>
        /// Cities are not compared with the order directly; they select the route codes in
        /// TabRoteLocal whose RCidade matches, and the order's route must be one of them.
        /// </summary>
        public FiltroIn<int[]> ListaCidades { get; set; }

        public FiltroIn<int[]> ListaClientes { get; set; }

        public FiltroIn<string[]> ListaCompradores { get; set; }

        public FiltroIn<string[]> ListaFiliaisDeOrigem { get; set; }

        public FiltroIn<string[]> ListaProdutos { get; set; }

        /// <summary>
        /// Matched against pd.TpO.
        /// </summary>
        public FiltroIn<int[]> ListaTpos { get; set; }

        public FiltroIn<string[]> ListaVendedores { get; set; }

        // Parametros Lista

        [Parametro]
        public string ParamListaCidades { get; set; }

        /// <summary>
        /// Each list parameter comes as a pair: a "Sim"/"Não" flag saying whether the list filter
        /// has values, and, when "Sim", the names or codes resolved through MontarListaFiltro;
        /// otherwise the second value is also "Não".
        /// </summary>
        [Parametro]
        public string ParamListaCidadesSelecionadas{ get; set; }

        [Parametro]
        public string ParamListaClientes { get; set; }

        [Parametro]
        public string ParamListaClientesSelecionados { get; set; } 
        
        [Parametro]
        public string ParamListaCompradores { get; set; }

        [Parametro]
        public string ParamListaCompradoresSelecionados { get; set; }

        [Parametro]
        public string ParamListaFiliaisDeOrigem { get; set; }

        [Parametro]
        public string ParamListaFiliaisDeOrigemSelecionadas { get; set; }

        [Parametro]
        public string ParamListaProdutos { get; set; }

        [Parametro]
        public string ParamListaProdutosSelecionados { get; set; }

        [Parametro]
        public string ParamListaTpos { get; set; }

        [Parametro]
        public string ParamListaTposSelecionados { get; set; }

        [Parametro]
        public string ParamListaVendedores { get; set; }

        [Parametro]
        public string ParamListaVendedoresSelecionados { get; set; }

        /// <summary>
        /// Filled only when ImprimirResumoDasEntregas is "S"; otherwise these sub-dataset lists
        /// keep their default value.
        /// </summary>
        [SubDataset(Nome = "ResumoPorLocalDeRetirada")]
        public List<RegistroBaseResumo> ResumoPorLocalDeRetirada { get; set; }

        [SubDataset(Nome = "ResumoPorRoteiro")]
        public List<RegistroBaseResumo> ResumoPorRoteiro { get; set; }

        #endregion

        #region Privvados

        Log log = new("FaturamentoPendenteDataSet");

        #endregion

        #region Construtores

        /// <summary>
        /// Hands the context, the raw filters and the fixed parameters to the base Dataset, then
        /// sets the menu access code and asks for JSON serialization.
        /// </summary>
        public FaturamentoPendenteDataSet(
            EnterpriseDBContext dbContext,
            FiltrosFaturamentoPendente filtros,
            ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "5";
            SerializarFormato = FormatoSerializacao.Json;
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Reads the company parameter CHAVE_MOVIMENTACAO_ESTOQUE; a value of "R" makes the product
        /// text and the product sorts use the internal code instead of the product code.
        /// </summary>
        private string _ObterChaveMovimentacaoEstoque()
        {
            ObterParametroInput input = new()
            {
                NomeInterno = Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = ParamOidEmpresa
            };

            return new UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).Resultado.Valor;
        }

        /// <summary>
        /// Branch parameter read for each call; true only when its value is exactly "S", and then
        /// freight is shared only among delivery types E and F in ApresentarPrecosFinais.
        /// </summary>
        private bool _ObterPermiteFreteNaVendaParaExpedicao()
        {
            var input = new ObterParametroInput()
            {
                NomeInterno = "PERMITE_FRETE_NA_VENDA_PARA_EXPEDICAO",
                OidItem = ParamOidFilial
            };

            var output = new UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).Resultado;

            return output.Valor == "S";
        }

        /// <summary>
        /// Branch parameter; a null result counts as false, so service prices are added only when
        /// it exists and equals "S".
        /// </summary>
        private bool _ObterUtilizaServicoAgregadoOrcamento()
        {
            var input = new ObterParametroInput()
            {
                NomeInterno = "UTILIZA_SERVICO_AGREGADO_ORCAMENTO",
                OidItem = ParamOidFilial
            };

            var output = new UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).Resultado;

            return output != null && output.Valor == "S";
        }

        /// <summary>
        /// Company parameter read once per run from _InicializaParametros; a null result gives
        /// false.
        /// </summary>
        private bool _ObterTratamentoDifenciadoDatasMarcadasPrevistasOrcamento()
        {
            ObterParametroInput input = new()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Empresa.TRATAMENTO_DIFERENCIADO_DATAS_MARCADAS_PREVISTAS_ORCAMENTO,
                OidItem = ParamOidEmpresa
            };

            var output = new UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).Resultado;

            return !(output is null) && output.Valor == "S";
        }

        /// <summary>
        /// Looks up the branch value first and falls back to the company value when the branch
        /// value is null or empty. No value at all gives 100, and anything above 100 is capped:
        /// "250" gives 100 and "60" gives 60. A negative value such as "-5" passes through, and
        /// _Carregar then leaves the long description uncut. A non-numeric value makes int.Parse
        /// throw a FormatException.
        /// </summary>
        private int _ObterTamanhoDescricaoLongaProdutos()
        {
            var inputPorFilial = new UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Filial.TAMANHO_DESCRICAO_LONGA_PRODUTOS_POR_FILIAL,
                OidItem = ParamOidFilial
            };

            var inputPorEmpresa = new UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Empresa.TAMANHO_DESCRICAO_LONGA_PRODUTOS,
                OidItem = ParamOidEmpresa
            };

            string valor = new UseCases.Parametro.ObterParametros().Executar(inputPorFilial, dbContext, true)
                .Pipe(r => r.Resultado.Valor.IsNullOrEmpty() ? new UseCases.Parametro.ObterParametros().Executar(inputPorEmpresa, dbContext, true).Resultado.Valor : r.Resultado.Valor);

            int outputValor = (valor.IsNullOrEmpty()) ? 100 : int.Parse(valor);

            return outputValor <= 100 ? outputValor : 100;
        }

        /// <summary>
        /// Same branch-then-company fallback as the length parameter; the result is true only when
        /// the chosen value is exactly "S".
        /// </summary>
        private bool _ObterUtilizarDescricaoLongaProdutos()
        {
            var inputPorFilial = new UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Filial.UTILIZAR_DESCRICAO_LONGA_PRODUTOS_POR_FILIAL,
                OidItem = ParamOidFilial
            };

            var inputPorEmpresa = new UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
                OidItem = ParamOidEmpresa
            };

            return new UseCases.Parametro.ObterParametros()
                .Executar(inputPorFilial, dbContext, true)
                .Pipe(r => r.Resultado.Valor.IsNullOrEmpty() ? new UseCases.Parametro.ObterParametros().Executar(inputPorEmpresa, dbContext, true).Resultado.Valor : r.Resultado.Valor)
                == "S";
        }

        /// <summary>
        /// Builds the SELECT list, joins and WHERE from the filters, loads the items through
        /// ObterItensPedidos and CarregarRegistros, then changes the list in this order: prices,
        /// scheduled date and shift filter, availability, sale branch filter, forecast date window,
        /// service prices, documents to collect, sort and summaries. Later steps see only the rows
        /// that earlier steps kept, so the order matters.
        /// </summary>
        private List<RegistroBaseFaturamentoPendente> ObterDadosFaturamentosPendentes()
        {
            // At most one of these three flags can be true; with none true, ObterItensPedidos runs
            // no query.
            bool faturamento = FiltroDefinido(FaturamentoTransferenciaAmbos) && FaturamentoTransferenciaAmbos.Valor == "F";
            bool transferencia = FiltroDefinido(FaturamentoTransferenciaAmbos) && FaturamentoTransferenciaAmbos.Valor == "T";
            bool ambos = FiltroDefinido(FaturamentoTransferenciaAmbos) && FaturamentoTransferenciaAmbos.Valor == "A";
            bool filialDeVendaDefinida = FiltroDefinido(FilialDeVenda);
            bool filialDeFaturamentoDefinida = FiltroDefinido(FilialDeFaturamento);
            bool ordemDefinida = FiltroDefinido(Ordem);
            // Sorting by supplier needs the supplier name, so this flag also adds FORN.Nome and an
            // inner join on ForneceCad.
            bool ordemPorFornecedor = ordemDefinida && Ordem.Valor == "4";
            bool apresentarPrecoFinal = FiltroDefinido(ApresentarPrecoFinalDoItemComRateios) && ApresentarPrecoFinalDoItemComRateios.Valor == "S";
            bool somenteSobEncomenda = FiltroDefinido(SomenteProdutosSobEncomenda) && SomenteProdutosSobEncomenda.Valor == "S";
            bool pedidosAmbos = FiltroDefinido(Pedidos) && Pedidos.Valor == "A";
            bool modelo2 = FiltroDefinido(ModeloRelatorio) && ModeloRelatorio.Valor == "2";
            bool dataMarcadaInicial = FiltroDefinido(DataMarcadaInicial);
            bool dataMarcadaFinal = FiltroDefinido(DataMarcadaFinal);
            bool turno = FiltroDefinido(FiltroTurno);
            // The comparison with "INDIFERENTE" is case-sensitive here, while
            // ObterColunaDisponibilidadeFiltrada upper-cases the value before matching.
            bool filtrarDisponibilidade = FiltroDefinido(TipoDeDisponibilidade) && TipoDeDisponibilidade.Valor != "INDIFERENTE";
            // Reservation-based availability needs both model "3" and FuraFila "S"; otherwise
            // _recalcularDisponibilidadePorEstoque is used.
            bool avaliarQuantidadeDisponivel = FiltroDefinido(ModeloRelatorio) && ModeloRelatorio.Valor == "3" && FiltroDefinido(FuraFila) && FuraFila.Valor == "S";

            using FiltroIn<string[]> filiaisAutorizadasDoUsuario = new(
                new UseCases.Filial.ListarFiliaisAutorizadasPorUsuario().Executar(ParametrosImutaveis.OidUsuario, dbContext).Resultado.Filiais.Select(p => p.Codigo).ToArray(),
                dbContext);

            // Select
            string Campos = @"it.filial,it.reserva, pd.numped,
                (SELECT sum(valorIpi) from itemclicad where numped = it.numped) as TotalIpi,
                pd.valped, pd.FreteOrc	, pd.OutrasDespesasInclusas, pd.valseguro, pd.desconto, it.descunit,
                (case when it.dtprevent is not null then it.dtprevent else pd.dtprevent end) DtPrevent,
                it.codpro, pc.codinterno, pc.descr, it.quant, it.preco Precounit, it.item, it.itemrelacionado itemrelac,
                pd.codclie, pc.pesounit PesoUnit, pc.modelo, it.QuantDisp, (it.QuantDisp - it.Quant) DispVenda,                 
                (CASE WHEN COALESCE(it.QuantDisp,0) >= COALESCE(it.Quant,0)
                    THEN 1 ELSE 2 END) AS FlagDisp,
                (CASE WHEN PD.CodClie<=7 THEN PD.RazaoCli ELSE ITE.Nome END) Nome,
                pd.codvend, IC.DataMarcada DataMarc, IC.Turno, IT.TipoEntr, IC.EntregaPosterior EntPos, IC.Encomenda,
                (CASE IT.Filialretirada WHEN '  ' THEN IT.Filial ELSE IT.Filialretirada END) FilialRet,
                VD.DtVen DataVenda, CP.DescricaoLonga, ITA.NumeroLista, ITF.Quant QtdFilRet,
                (SELECT ITC.QtdePed From ItemFilEst ITC WHERE ITC.Codpro = IT.Codpro AND ITC.Filial = (CASE IT.Filialretirada WHEN '  ' THEN IT.Filial ELSE IT.Filialretirada END)) QtdPedFor,
                it.NumOrdRet, it.numordtransf NrOrdTran,
                it.FaturamentoDireto FatDireto, it.filialtransferencia FilTransf
                " + (ordemPorFornecedor ? ", FORN.Nome" : ", ''") + @" Fornecedor, PD.CodRote, CP.volume,
                (CASE WHEN COALESCE(it.QuantDisp,0) >= COALESCE(it.Quant,0) THEN 'C' ELSE 'S' END) AS ColDisp,
                SPACE(256) as documentoRecEntrega, 0 as flagDoc ";
            // These extra columns are read in CarregarRegistros only under the same condition; the
            // dictionaries would lack these keys otherwise, so both checks must stay in step.
            if (apresentarPrecoFinal)
            {
                Campos += ", ic.ValorSubsTributaria, it.ValorIPI, ic.DescontoGeral, ic.RateioOutrasDespesas, pcc.AcrescimoFinanceiro ";
            }

            // Joins
            Campos += @"
                FROM pediclicad pd
                join itemclicad it on pd.numped = it.numped
                join produtocad pc on it.codpro  = pc.codpro
                join ComplementoProduto CP on PC.CodPro = CP.CodPro
                join vendasscad vd on pd.numped = vd.numped
                join ItemFilEst ITF on ITF.Codpro = IT.Codpro
                join item ite on ite.oid = pd.codclie ";
            // With the sold-on-order option the inner join drops items without an
            // ItemCliComplemento row; otherwise the left join keeps them with null complement
            // fields, such as DataMarc and Turno.
            Campos += somenteSobEncomenda ? "join ItemCliComplemento IC " : "left join ItemCliComplemento IC ";
            Campos += "on IT.Item = IC.RItem ";
            // An inner join, so when sorting by supplier, products with no matching ForneceCad row
            // drop out of the report.
            Campos += ordemPorFornecedor ? "join ForneceCad FORN on PC.CodFor = FORN.Oid " : "";
            // Brings in the list number only for billed-item rows with a positive list number that
            // are neither cancelled nor billed; other items get a null NumeroLista, which
            // CarregarRegistros turns into 0.
            Campos += @"	LEFT JOIN ITEMFATURADO ITA ON ITA.Pedido = IT.NUMPED AND ITA.Item = IT.item AND ITA.NUMEROLISTA > 0
                AND ITA.Cancelado IS NULL AND ITA.Faturado IS NULL ";
            // Needed for pcc.AcrescimoFinanceiro in the price-final columns; it is added under the
            // same flag.
            Campos += apresentarPrecoFinal ? "LEFT JOIN PEDICLICOMPLEMENTO pcc ON pcc.NumPed = pd.NumPed " : "";

            // Condições WHERE
            var Where = @"WHERE pd.numped > 0 and
                    pd.sitven = '2' and
                    it.sitfat = '0' and
                    it.numpedfilial = 0 and
                    ITF.Filial = (CASE IT.Filialretirada WHEN '  ' THEN IT.Filial ELSE IT.Filialretirada END) ";

            // Lista de filtro (Produtos, Clientes e Vendedores)
            Where += FiltroDefinido(ListaProdutos) ? " AND " + ListaProdutos.ToSqlWhere("pc.codpro") : "";
            // ToSqlWhere builds the condition for the given column from the list values.
            Where += FiltroDefinido(ListaClientes) ? " AND " + ListaClientes.ToSqlWhere("pd.codclie") : "";
            Where += FiltroDefinido(ListaVendedores) ? " AND " + ListaVendedores.ToSqlWhere("pd.codvend") : "";

            // Datas
            Where += DataDeVendaInicial?.FiltroPreenchido() == true ? " AND " + DataDeVendaInicial.ToSqlWhere("vd.DtVen") + " " : "";
            // The null-conditional check returns false for a missing filter object as well as for
            // an empty one, so no bound is added in either case.
            Where += DataDeVendaFinal?.FiltroPreenchido() == true ? " AND " + DataDeVendaFinal.ToSqlWhere("vd.DtVen") + " " : "";
            Where += PrevisaoDeEntregaInicial?.FiltroPreenchido() == true ? " AND " + PrevisaoDeEntregaInicial.ToSqlWhere("it.dtprevent") + " " : "";
            Where += PrevisaoDeEntregaFinal?.FiltroPreenchido() == true ? " AND " + PrevisaoDeEntregaFinal.ToSqlWhere("it.dtprevent") + " " : "";

            // Opção Pedidos
            Where += !pedidosAmbos && FiltroDefinido(Pedidos) ? " AND IT.RESERVA = '" + Pedidos.Valor?.Replace("'", "''") + "'" : "";
            // The Pedidos value is embedded as a literal with single quotes doubled, so a quote in
            // the value cannot end the literal.
            Where += FiltroDefinido(ListaTpos) ? " AND " + ListaTpos.ToSqlWhere("pd.TpO") : "";

            // "00" stands for orders with no route, stored as two spaces; any other value is
            // quoted with single quotes doubled.
            Where += FiltroDefinido(Roteiro) ? (Roteiro.Valor == "00" ? " AND PD.CodRote = '  ' " : " AND PD.CodRote = '" + Roteiro.Valor?.Replace("'", "''") + "' ") : "";

            // Lista (Filial de Origem e Roteiros)
            Where += FiltroDefinido(ListaFiliaisDeOrigem) ? " AND " + ListaFiliaisDeOrigem.ToSqlWhere("PD.FilialVend") : "";
            // Keeps orders whose route code appears in TabRoteLocal for one of the chosen cities.
            Where += FiltroDefinido(ListaCidades) ? " AND PD.CodRote IN (SELECT TB.CodRote FROM TabRoteLocal TB WHERE " + ListaCidades.ToSqlWhere("TB.RCidade") + ")" : "";

            // Works with the inner join chosen above, so only items whose complement marks them as
            // on order (1 or 2) remain.
            Where += somenteSobEncomenda ? " AND IC.Encomenda IN (1,2) " : "";

            // The buyer is taken from the product (PC.Comprador), not from the order.
            Where += FiltroDefinido(ListaCompradores) ? " AND " + ListaCompradores.ToSqlWhere("PC.Comprador") + " " : "";

            // Condições Where para TipoDeEntrega
            if (FiltroDefinido(TipoDeEntrega))
            {
                // Maps the numeric option to a delivery type letter; option 4 and any other value
                // fall to the empty string and leave every delivery type in.
                string TipoDeEntregaFiltro = TipoDeEntrega.Valor switch 
                { 
                    1 => " AND IT.TipoEntr = 'C'", 
                    2 => " AND IT.TipoEntr = 'E'", 
                    3 => " AND IT.TipoEntr = 'F'", 
                    _ => ""
                };
                // Appended only when the filter is defined.
                Where += TipoDeEntregaFiltro;
            }

            // Condições Where para FilialDeVenda
            if (filialDeVendaDefinida)
            {
                // An explicit sale branch overrides the user's authorized branches; the value is
                // quoted with single quotes doubled.
                Where += " AND IT.Filial = '" + FilialDeVenda.Valor?.Replace("'", "''") + "' ";
            }
            else if (filiaisAutorizadasDoUsuario.Valor.Any())
            {
                // Without an explicit branch, the items are limited to branches the user may see;
                // if that list is empty, no branch condition is added.
                Where += " AND " + filiaisAutorizadasDoUsuario.ToSqlWhere("IT.Filial") + " ";
            }

            // Keeps "[COLUNA]" as a placeholder; each item query replaces it with different branch
            // columns (IT.Filial, IT.FilialRetirada, IT.FilialTransferencia) to test the billing
            // branch.
            string ExpressaoFilialFaturamento = filialDeFaturamentoDefinida ? FilialDeFaturamento.ToSqlWhere("[COLUNA]") : filiaisAutorizadasDoUsuario.ToSqlWhere("[COLUNA]");

            // Billing rows come first, then transfer rows, in one list of string dictionaries.
            List<Dictionary<string, string>> itens = ObterItensPedidos(Campos, Where, ExpressaoFilialFaturamento, faturamento, transferencia, ambos);

            // Every value arrives as a string; CarregarRegistros converts them to typed fields.
            List<RegistroBaseFaturamentoPendente> faturamentosPendentes = CarregarRegistros(itens);

            // The final-price option takes precedence: with it on, CalculaPreco does not run even
            // for model "2".
            if (apresentarPrecoFinal)
            {
                // Also sorts the list in place by order number.
                ApresentarPrecosFinais(faturamentosPendentes);
            }
            else if (modelo2)
            {
                // Spreads the order discount over the unit prices.
                CalculaPreco(faturamentosPendentes);
            }

            // Removendo registros que não satisfazem os filtros de Datas Marcadas informados para a geração do DataSet
            if (dataMarcadaInicial || dataMarcadaFinal || turno)
            {
                // RemoverPelaDataMarcada returns true for records to keep, so this list holds the
                // survivors.
                List<RegistroBaseFaturamentoPendente> preservar = faturamentosPendentes
                    .Where(r => RemoverPelaDataMarcada(r, dataMarcadaInicial, DataMarcadaInicial.Valor, dataMarcadaFinal, DataMarcadaFinal.Valor, turno))
                    .ToList();
                // Removing through Contains keeps the same list object; the records are reference
                // objects, so membership is by identity.
                faturamentosPendentes.RemoveAll(r => !preservar.Contains(r));

                // The list is re-sorted by pickup branch, product and sale date only when a
                // scheduled date or shift filter was given.
                faturamentosPendentes = faturamentosPendentes
                    .OrderBy(r => r.FilialRetirada)
                    .ThenBy(r => r.CodigoProduto)
                    .ThenBy(r => r.DataVenda)
                    .ToList();
            }

            // Drops rows that do not match the chosen availability type before the flags are
            // recomputed below.
            if (filtrarDisponibilidade)
                ObterColunaDisponibilidadeFiltrada(faturamentosPendentes);

            // Reservation mode removes rows flagged 2 and then rebuilds the C/S column from the
            // flag. The other mode overwrites the SQL ColDisp value by walking the stock of the
            // pickup branch over the rows left after the filters above.
            if (avaliarQuantidadeDisponivel)
            {
                _AvaliarQuantidadeDisponivelPorReservas(faturamentosPendentes);
            
                foreach (RegistroBaseFaturamentoPendente fat in faturamentosPendentes)
                {
                    fat.ColunaDisponibilidade = fat.FlagDisponibilidade == 1 ? "C" : "S";
                }  
            }
            else
            {
                _recalcularDisponibilidadePorEstoque(faturamentosPendentes);
            }

            // Filtro registros da Filial de Venda
            if (filialDeVendaDefinida)
                faturamentosPendentes.RemoveAll(r => r.Filial != FilialDeVenda.Valor);

            // Removendo registros cuja data prevista de entrega está fora do intervalo de datas marcadas
            if (dataMarcadaInicial && dataMarcadaFinal)
            {
                // Only runs when both bounds are set; the defaults just satisfy the nullable
                // types. The upper default is MaxValue minus one day so that adding a day below
                // cannot overflow.
                DateTime dataInicial = DataMarcadaInicial.Valor ?? DateTime.MinValue;
                // Rows are removed when the forecast is before the start or at or after midnight
                // of the day after the end. For an end of 10/03, a forecast of 10/03 at 18:00
                // stays and 11/03 at 00:00 goes. Rows without a forecast date are kept.
                DateTime dataFinal = DataMarcadaFinal.Valor ?? DateTime.MaxValue.AddDays(-1);

                faturamentosPendentes.RemoveAll(r =>
                    (dataMarcadaInicial && r.DataPrevistaEntrega.HasValue && r.DataPrevistaEntrega.Value < dataInicial) ||
                    (dataMarcadaFinal && r.DataPrevistaEntrega.HasValue && r.DataPrevistaEntrega.Value >= dataFinal.AddDays(1)));
            }

            // The branch parameter is read once; when it is "S" the summed service unit price of
            // each item is added to its unit price.
            if (_ObterUtilizaServicoAgregadoOrcamento())
            {
                AgregarValorServicoOrcamento(faturamentosPendentes);
            }

            // Adiciona resumo de documento a recolher
            AdicionarDocumentosARecolher(faturamentosPendentes);

            // "1" sorts by billing branch, forecast date and internal code; "2" by name; "3" by
            // product key; "4" by supplier then product key; "5" by order number then billing
            // branch. Any other value keeps the current order. For "3" and "4" the stock movement
            // parameter decides between internal code and product code.
            if (ordemDefinida)
            {
                faturamentosPendentes = Ordem.Valor.Trim() switch
                {
                    "1" => faturamentosPendentes.OrderBy(r => r.FilialFaturamento).ThenBy(r => r.DataPrevistaEntrega).ThenBy(r => r.CodigoInterno).ToList(),
                    "2" => faturamentosPendentes.OrderBy(r => r.Nome).ToList(),
                    "3" => faturamentosPendentes.OrderBy(r => _ObterChaveMovimentacaoEstoque() == "R" ? r.CodigoInterno : r.CodigoProduto).ToList(),
                    "4" => faturamentosPendentes.OrderBy(r => r.Fornecedor).ThenBy(r => _ObterChaveMovimentacaoEstoque() == "R" ? r.CodigoInterno : r.CodigoProduto).ToList(),
                    "5" => faturamentosPendentes.OrderBy(r => r.NumeroPedido).ThenBy(f => f.FilialFaturamento).ToList(),
                    _ => faturamentosPendentes,
                };
            }

            // Must run after the final price and service adjustments, because the summaries
            // multiply quantity by the current unit price.
            ObterListaResumoDasEntregas(faturamentosPendentes);

            return faturamentosPendentes;
        }

        /// <summary>
        /// Performs no checks; the dataset always accepts its filters.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;

            return true;
        }

        /// <summary>
        /// Turns the filter codes into the Portuguese labels shown in the report header; unknown or
        /// missing codes show "Não", except the model, which defaults to "1".
        /// </summary>
        protected override void _InicializaParametros()
        {
            // Reads .Valor on the filter objects, so _InicializaFiltros must have created them
            // first.
            ParamTurno = FiltroTurno.Valor switch
            {
                "M" => "Manhã",
                "T" => "Tarde",
                "A" => "Ambos",
                _ => "Não",
            };

            ParamTipoDeReserva = Pedidos.Valor switch
            {
                "S" => "Com Reserva",
                "N" => "Sem Reserva",
                "A" => "Ambos",
                _ => "Não",
            };

            ParamGrupo = Ordem.Valor switch
            {
                "1" => "Filial Faturamento",
                "2" => "Cliente",
                "3" => "Produto",
                "4" => "Fornecedor",
                "5" => "Pedido",
                _ => "Não",
            };

            // Queries the company parameter each time the parameters are initialized.
            ParamTrataDatasMarcadasPrevistas = _ObterTratamentoDifenciadoDatasMarcadasPrevistasOrcamento();

            // Parametro para Intervalo de Datas
            if (FiltroDefinido(DataDeVendaInicial) && FiltroDefinido(DataDeVendaFinal))
                ParamPeriodoDeVenda = $"{DataDeVendaInicial.Valor:dd/MM/yyyy} até {DataDeVendaFinal.Valor:dd/MM/yyyy}";
            else if (FiltroDefinido(DataDeVendaInicial))
                ParamPeriodoDeVenda = $"{DataDeVendaInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (FiltroDefinido(DataDeVendaFinal))
                ParamPeriodoDeVenda = $"__/__/____ até {DataDeVendaFinal.Valor:dd/MM/yyyy}";
            else
                ParamPeriodoDeVenda = $"__/__/____ até __/__/____";

            // Same pattern as the sale period: a missing bound is shown as "__/__/____", so one
            // given start date yields text such as "01/02/2024 até __/__/____".
            if (FiltroDefinido(PrevisaoDeEntregaInicial) && FiltroDefinido(PrevisaoDeEntregaFinal))
                ParamPrevisaoDeEntrega = $"{PrevisaoDeEntregaInicial.Valor:dd/MM/yyyy} até {PrevisaoDeEntregaFinal.Valor:dd/MM/yyyy}";
            else if (FiltroDefinido(PrevisaoDeEntregaInicial))
                ParamPrevisaoDeEntrega = $"{PrevisaoDeEntregaInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (FiltroDefinido(PrevisaoDeEntregaFinal))
                ParamPrevisaoDeEntrega = $"__/__/____ até {PrevisaoDeEntregaFinal.Valor:dd/MM/yyyy}";
            else
                ParamPrevisaoDeEntrega = $"__/__/____ até __/__/____";

            if (FiltroDefinido(DataMarcadaInicial) && FiltroDefinido(DataMarcadaFinal))
                ParamDataMarcada = $"{DataMarcadaInicial.Valor:dd/MM/yyyy} até {DataMarcadaFinal.Valor:dd/MM/yyyy}";
            else if (FiltroDefinido(DataMarcadaInicial))
                ParamDataMarcada = $"{DataMarcadaInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (FiltroDefinido(DataMarcadaFinal))
                ParamDataMarcada = $"__/__/____ até {DataMarcadaFinal.Valor:dd/MM/yyyy}";
            else
                ParamDataMarcada = $"__/__/____ até __/__/____";

            // These fall back to "Não" when the filter value is null; the model defaults to "1"
            // instead.
            ParamTipoDeDisponibilidade = TipoDeDisponibilidade.Valor != null ? TipoDeDisponibilidade.Valor : "Não";
            ParamRoteiro = Roteiro.Valor != null ? Roteiro.Valor : "Não";
            ParamModelo = ModeloRelatorio.Valor != null ? ModeloRelatorio.Valor : "1";
            // The branch is shown only when the filter is present, filled and not empty; otherwise
            // "Não".
            ParamFilialDeVenda = (FilialDeVenda != null && FilialDeVenda.FiltroPreenchido() && FilialDeVenda.Valor.Any()) ? FilialDeVenda.Valor : "Não";
            ParamFilialDeFaturamento = (FilialDeFaturamento != null && FilialDeFaturamento.FiltroPreenchido() && FilialDeFaturamento.Valor.Any()) ? FilialDeFaturamento.Valor : "Não";
            ParamImprimirResumoDasEntregas = ImprimirResumoDasEntregas.Valor == "S" ? "Sim" : "Não";
            ParamFaturamentoTransferenciaAmbos = FaturamentoTransferenciaAmbos.Valor switch {
                "T" => "Transferência",
                "A" => "Ambos",
                "F" => "Faturamento",
                _ => "Não"
            };
            ParamRoteiro = Roteiro.Valor == "S" ? "Sim" : "Não";
            ParamSomenteProdutosSobEncomenda = SomenteProdutosSobEncomenda.Valor == "S" ? "Sim" : "Não";

            ParamTipoDeEntrega = TipoDeEntrega.Valor.ToString() switch
            {
                "1" => "Caixa",
                "2" => "Expedição",
                "3" => "Futura",
                "4" => "Todos",
                _ => "Não",
            };

            // Stores the raw sort code, not a label; the label goes into ParamGrupo.
            ParamOrdem = Ordem.Valor;
            ParamApresentarPrecoFinalDoItemComRateios = ApresentarPrecoFinalDoItemComRateios.Valor == "S" ? "Sim" : "Não";
            ParamAvaliarQuantidadeDisponivel = FuraFila.Valor == "S" ? "Sim" : "Não";
            // A city list counts only when it is filled and has at least one element; only then is
            // MontarListaFiltro queried for the names.
            ParamListaCidades = ListaCidades.FiltroPreenchido() && ListaCidades.Valor.Any() ? "Sim" : "Não";
            ParamListaCidadesSelecionadas = ParamListaCidades == "Sim" ? MontarListaFiltro.NomesCidades(dbContext, ListaCidades) : "Não";
            ParamListaClientes = ListaClientes.FiltroPreenchido() && ListaClientes.Valor.Any() ? "Sim" : "Não";
            ParamListaClientesSelecionados = ParamListaClientes == "Sim" ? MontarListaFiltro.NomesClientes(dbContext, ListaClientes) : "Não";
            ParamListaCompradores = ListaCompradores.FiltroPreenchido() && ListaCompradores.Valor.Any() ? "Sim" : "Não";
            ParamListaCompradoresSelecionados = ParamListaCompradores == "Sim" ? MontarListaFiltro.NomesCompradores(dbContext, ListaCompradores) : "Não";
            ParamListaFiliaisDeOrigem = ListaFiliaisDeOrigem.FiltroPreenchido() && ListaFiliaisDeOrigem.Valor.Any() ? "Sim" : "Não";
            ParamListaFiliaisDeOrigemSelecionadas = ParamListaFiliaisDeOrigem == "Sim" ? MontarListaFiltro.NomesFiliais(dbContext, ListaFiliaisDeOrigem) : "Não";
            ParamListaProdutos = ListaProdutos.FiltroPreenchido() && ListaProdutos.Valor.Any() ? "Sim" : "Não";
            ParamListaProdutosSelecionados = ParamListaProdutos == "Sim" ? MontarListaFiltro.CodigosInternosProdutos(dbContext, ListaProdutos) : "Não";
            ParamListaVendedores = ListaVendedores.FiltroPreenchido() && ListaVendedores.Valor.Any() ? "Sim" : "Não";
            ParamListaVendedoresSelecionados = ParamListaVendedores == "Sim" ? MontarListaFiltro.NomesVendedores(dbContext, ListaVendedores) : "Não";
            ParamListaTpos = ListaTpos.FiltroPreenchido() && ListaTpos.Valor.Any() ? "Sim" : "Não";
            ParamListaTposSelecionados = ParamListaTpos == "Sim" ? MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpos) : "Não";
        }

        /// <summary>
        /// The cast throws InvalidCastException if the base class was given any other filter type.
        /// The filter objects created here are what every later step reads.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            FiltrosFaturamentoPendente filtros = (FiltrosFaturamentoPendente)Filtros;
            FilialDeVenda = new FiltroIgual<string>(filtros.FilialDeVenda);
            FilialDeFaturamento = new FiltroIgual<string>(filtros.FilialDeFaturamento);

            DataDeVendaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataDeVendaInicial);
            DataDeVendaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataDeVendaFinal);

            PrevisaoDeEntregaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.PrevisaoDeEntregaInicial);
            PrevisaoDeEntregaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.PrevisaoDeEntregaFinal);

            FaturamentoTransferenciaAmbos = new FiltroIgual<string>(filtros.FaturamentoTransferenciaAmbos);
            Pedidos = new FiltroIgual<string>(filtros.OpcaoPedidos);

            DataMarcadaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataMarcadaInicial);
            DataMarcadaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataMarcadaFinal);

            FiltroTurno = new FiltroIgual<string>(filtros.Turno);
            Roteiro = new FiltroIgual<string>(filtros.Roteiro);
            TipoDeDisponibilidade = new FiltroIgual<string>(filtros.TipoDeDisponibilidade);
            SomenteProdutosSobEncomenda = new FiltroIgual<string>(filtros.SomenteProdutosSobEncomenda);
            ModeloRelatorio = new FiltroIgual<string>(filtros.Modelo);
            // FuraFila holds the "evaluate available quantity" option under another name.
            FuraFila = new FiltroIgual<string>(filtros.AvaliarQuantidadeDisponivel);
            TipoDeEntrega = new FiltroIgual<int>(filtros.TipoDeEntrega);
            ImprimirResumoDasEntregas = new FiltroIgual<string>(filtros.ImprimirResumoDasEntregas);
            Ordem = new FiltroIgual<string>(filtros.Ordem);
            ApresentarPrecoFinalDoItemComRateios = new FiltroIgual<string>(filtros.ApresentarPrecoFinalDoItemComRateios);
            // List filters get the context, which they receive for building their SQL conditions.
            ListaVendedores = new FiltroIn<string[]>(filtros.ListaCodigoVendedor, dbContext);
            ListaClientes = new FiltroIn<int[]>(filtros.ListaOidCliente, dbContext);
            ListaFiliaisDeOrigem = new FiltroIn<string[]>(filtros.ListaCodigoFilialDeOrigem, dbContext);
            ListaTpos = new FiltroIn<int[]>(filtros.ListaOidTPO, dbContext);
            ListaCidades = new FiltroIn<int[]>(filtros.ListaOidCidade, dbContext);
            ListaCompradores = new FiltroIn<string[]>(filtros.ListaCodigoComprador, dbContext);
            ListaProdutos = new FiltroIn<string[]>(filtros.ListaCodigoProduto, dbContext);
        }

        /// <summary>
        /// Loads and processes the records, then sets the product text, reserve marker and line
        /// totals for display before storing the list in Dados.
        /// </summary>
        public override ResultadoOperacao<FaturamentoPendenteDataSet> _Carregar()
        {
            // Rounding with MidpointRounding.AwayFromZero: 2.345 rounds to 2.35 with R2, and
            // -2.345 to -2.35.
            static decimal R2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
            static decimal R3(decimal v) => Math.Round(v, 3, MidpointRounding.AwayFromZero);

            List<RegistroBaseFaturamentoPendente> faturamentosPendentes = ObterDadosFaturamentosPendentes();

            // Marks the data as coming from an external source for serialization.
            FonteDeDados = TipoSerializacao.Externa;

            // Atualizando o preço para ser exibido no relatório
            foreach (RegistroBaseFaturamentoPendente pedido in faturamentosPendentes)
            {
                // A null long description is treated as empty so the length checks cannot fail.
                string descricaoLonga = pedido.DescricaoLonga ?? string.Empty;
                // Reads the parameter again for every record.
                int tamanhoDescricaoLonga = _ObterTamanhoDescricaoLongaProdutos();
                // Cuts the long description to the configured length only when that length is zero
                // or more and the text is longer. With length 100, a 150-character text keeps its
                // first 100 characters, then is trimmed.
                string desc_lonpro = (tamanhoDescricaoLonga >= 0 && descricaoLonga.Length > tamanhoDescricaoLonga ? descricaoLonga.Substring(0, tamanhoDescricaoLonga) : descricaoLonga).Trim();
               
                // With stock key "R" the text is internal code plus short description; otherwise
                // product code plus either the cut long description or the short one, as the
                // long-description parameter decides.
                pedido.Produto = 
                    (_ObterChaveMovimentacaoEstoque() == "R") 
                    ? pedido.CodigoInterno.Trim() + " - " + pedido.Descricao.Trim()
                    : pedido.CodigoProduto.Trim() + " - " + (_ObterUtilizarDescricaoLongaProdutos() ? desc_lonpro : pedido.Descricao.Trim());

                // "S" becomes the reserve marker "R"; any other value, including null, becomes a
                // single space.
                pedido.Reserva = pedido.Reserva == "S" ? "R" : " ";
                // Quantity 3 at 1.255 gives 3.765, stored as 3.77.
                pedido.PrecoTotal = R2(pedido.Quantidade * pedido.PrecoUnitario);
                // Weight keeps three decimals: 3 × 0.3335 = 1.0005 is stored as 1.001.
                pedido.PesoTotal = R3(pedido.Quantidade * pedido.PesoUnitario);
            }

            Dados = faturamentosPendentes;

            return ResultadoOperacao<FaturamentoPendenteDataSet>.Sucesso(this);
        }


/// <summary>
/// Turns each result row into a typed record. Numeric columns that are null, empty or blank become
/// 0, and dates become null. Convert uses the current culture to parse. The dictionary indexer
/// throws KeyNotFoundException for a missing column, which is why the optional price columns are
/// read only under their flag.
/// </summary>
private List<RegistroBaseFaturamentoPendente> CarregarRegistros(List<Dictionary<string, string>> itens)
{
    List<RegistroBaseFaturamentoPendente> faturamentosPendentes = new List<RegistroBaseFaturamentoPendente>();

    // Must match the condition that added the extra columns to the SELECT list.
    bool apresentarPrecoFinalDoItemComRateios = FiltroDefinido(ApresentarPrecoFinalDoItemComRateios) && ApresentarPrecoFinalDoItemComRateios.Valor == "S";

    foreach (var item in itens)
    {
        // Only null, empty or blank strings get the default; text that is not numeric makes
        // Convert throw.
        RegistroBaseFaturamentoPendente registro = new()
        {
            Tipo = item["tipo"]?.Trim(),
            Filial = item["filial"]?.Trim(),
            FilialFaturamento = item["FilFat"]?.Trim(),
            Reserva = item["reserva"]?.ToString(),
            NumeroPedido = item["numped"]?.Trim().Length > 0 ? Convert.ToInt32(item["numped"]) : 0,
            DataPrevistaEntrega = item["DtPrevent"]?.Trim().Length > 0 ? Convert.ToDateTime(item["DtPrevent"]) : null,
            TotalIpi = item["TotalIpi"]?.Trim().Length > 0 ? Convert.ToDecimal(item["TotalIpi"]) : 0,
            ValorPedido = item["valped"]?.Trim().Length > 0 ? Convert.ToDecimal(item["valped"]) : 0,
            FreteOrcamento = item["FreteOrc"]?.Trim().Length > 0 ? Convert.ToDecimal(item["FreteOrc"]) : 0,
            OutrasDespesasInclusas = item["OutrasDespesasInclusas"]?.Trim().Length > 0 ? Convert.ToDecimal(item["OutrasDespesasInclusas"]) : 0,
            ValorSeguro = item["valseguro"]?.Trim().Length > 0 ? Convert.ToDecimal(item["valseguro"]) : 0,
            Desconto = item["desconto"]?.Trim().Length > 0 ? Convert.ToDecimal(item["desconto"]) : 0,
            DescontoUnitario = item["descunit"]?.Trim().Length > 0 ? Convert.ToDecimal(item["descunit"]) : 0,
            CodigoProduto = item["codpro"]?.Trim(),
            CodigoInterno = item["codinterno"]?.Trim(),
            Descricao = item["descr"]?.Trim(),
            Quantidade = item["quant"]?.Trim().Length > 0 ? Convert.ToDecimal(item["quant"]) : 0,
            PrecoUnitario = item["Precounit"]?.Trim().Length > 0 ? Convert.ToDecimal(item["Precounit"]) : 0,
            CodigoCliente = item["codclie"]?.Trim().Length > 0 ? Convert.ToInt32(item["codclie"]) : 0,
            PesoUnitario = item["PesoUnit"]?.Trim().Length > 0 ? Convert.ToDecimal(item["PesoUnit"]) : 0,
            Modelo = item["modelo"]?.Trim(),
            Nome = item["Nome"]?.Trim(),
            QuantidadeDisponivel = item["QuantDisp"]?.Trim().Length > 0 ? Convert.ToDecimal(item["QuantDisp"]) : 0,
            DisponibilideVenda = item["DispVenda"]?.Trim().Length > 0 ? Convert.ToDecimal(item["DispVenda"]) : 0,
            FlagDisponibilidade = item["FlagDisp"]?.Trim().Length > 0 ? Convert.ToInt32(item["FlagDisp"]) : 0,
            CodigoVendedor = item["codvend"]?.Trim(),
            DataMarcadaEntrega = item["DataMarc"]?.Trim().Length > 0 ? Convert.ToDateTime(item["DataMarc"]) : null,
            Turno = item["Turno"]?.Trim(),
            TipoEntrega = item["TipoEntr"]?.Trim(),
            EntregaPosterior = item["EntPos"]?.Trim().Length > 0 ? Convert.ToInt32(item["EntPos"]) : 0,
            Encomenda = item["Encomenda"]?.Trim().Length > 0 ? Convert.ToInt32(item["Encomenda"]) : 0,
            FilialRetirada = item["FilialRet"]?.ToString(),
            DataVenda = item["DataVenda"]?.Trim().Length > 0 ? Convert.ToDateTime(item["DataVenda"]) : null,
            DescricaoLonga = item["DescricaoLonga"]?.ToString(),
            NumeroLista = item["NumeroLista"]?.Trim().Length > 0 ? Convert.ToInt32(item["NumeroLista"]) : 0,
            QuantidadeFilialRetirada = item["QtdFilRet"]?.Trim().Length > 0 ? Convert.ToDecimal(item["QtdFilRet"]) : 0,
            QuantidadePedidoFornecedor = item["QtdPedFor"]?.Trim().Length > 0 ? Convert.ToDecimal(item["QtdPedFor"]) : 0,
            NumeroOrdemRetirada = item["NumOrdRet"]?.Trim().Length > 0 ? Convert.ToInt32(item["NumOrdRet"]) : 0,
            NumeroOrdemTransferencia = item["NrOrdTran"]?.Trim().Length > 0 ? Convert.ToInt32(item["NrOrdTran"]) : 0,
            FaturamentoDireto = item["FatDireto"]?.Trim().Length > 0 ? Convert.ToInt32(item["FatDireto"]) : 0,
            FilialTransferencia = item["FilTransf"]?.Trim(),
            Fornecedor = item["Fornecedor"]?.Trim(),
            CodigoRoteiro = item["CodRote"]?.Trim(),
            Volume = item["volume"]?.Trim().Length > 0 ? Convert.ToDecimal(item["volume"]) : 0,
            ColunaDisponibilidade = item["ColDisp"]?.Trim(),
            DocumentoRecEntrega = item["documentoRecEntrega"]?.Trim(),
            FlagDocumento = item["flagDoc"]?.Trim().Length > 0 ? Convert.ToInt32(item["flagDoc"]) : 0,
            ValorSubsTributaria = apresentarPrecoFinalDoItemComRateios ? item["ValorSubsTributaria"]?.Trim().Length > 0 ? Convert.ToDecimal(item["ValorSubsTributaria"]) : 0 : 0,
            ValorIPI = apresentarPrecoFinalDoItemComRateios ? item["ValorIPI"]?.Trim().Length > 0 ? Convert.ToDecimal(item["ValorIPI"]) : 0 : 0,
            DescontoGeral = apresentarPrecoFinalDoItemComRateios ? item["DescontoGeral"]?.Trim().Length > 0 ? Convert.ToDecimal(item["DescontoGeral"]) : 0 : 0,
            RateioOutrasDespesas = apresentarPrecoFinalDoItemComRateios ? item["RateioOutrasDespesas"]?.Trim().Length > 0 ? Convert.ToDecimal(item["RateioOutrasDespesas"]) : 0 : 0,
            AcrescimoFinanceiro = apresentarPrecoFinalDoItemComRateios ? item["AcrescimoFinanceiro"]?.Trim().Length > 0 ? Convert.ToDecimal(item["AcrescimoFinanceiro"]) : 0 : 0,
            Item = item["item"]?.Trim().Length > 0 ? Convert.ToInt32(item["item"]) : 0,
            ItemRelacionado = item["itemrelac"]?.Trim().Length > 0 ? Convert.ToInt32(item["itemrelac"]) : 0,
        };

        // Records keep the query row order, billing rows before transfer rows.
        faturamentosPendentes.Add(registro);
    }

    return faturamentosPendentes;
}


        /// <summary>
        /// Preenche o preço dos itens com o valor do serviço agregado (quando o parâmetro UTILIZA_SERVICO_AGREGADO_ORCAMENTO for igual a 'S').
        /// </summary>
        private void AgregarValorServicoOrcamento(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Item 0 stands for no item key and is excluded; with no positive item keys, no query
            // is sent.
            List<int> itensRelatorio = faturamentosPendentes.Select(f => f.Item).Where(item => item > 0).Distinct().ToList();
            if (itensRelatorio.Count == 0)
            {
                return;
            }

            // Holds the summed service unit price for each item key; a repeated key is
            // overwritten, not added.
            var itensCliServicoPrecoPorItem = new Dictionary<int, decimal>();
            // Consultas de 1000 em 1000 itens para evitar problemas de performance.
            foreach (var chunk in itensRelatorio.Chunk(1000))
            {
                // Sums all service unit prices of an item in ItemCliServico, up to 1000 item keys
                // per query.
                var sql = $"SELECT RITEM, SUM(precoUnitario) as PrecoServicoUnitario" +
                    $" FROM ItemCliServico" +
                    $" WHERE {SqlHelper.ToSqlWhereIn("ritem", chunk)}" +
                    $" GROUP BY RITEM";

                // Under tests the SQL text is written to a file in a temp folder.
                if (DetectorDeTeste.EmTeste()) File.WriteAllText(@"C:\Temp\AgregarServicoOrcamento.sql", sql);

                List<Dictionary<string, string>> resultado = ExecutarSQL.Dict(sql, dbContext);
                foreach (var row in resultado)
                {
                    // Rows whose key or price cannot be parsed are skipped, so their items get no
                    // service price.
                    if (int.TryParse(row["RITEM"], out int ritem) && decimal.TryParse(row["PrecoServicoUnitario"], out decimal preco))
                    {
                        itensCliServicoPrecoPorItem[ritem] = preco;
                    }
                }
            }

            foreach (RegistroBaseFaturamentoPendente faturamentoPendente in faturamentosPendentes)
            {
                // Adds only positive service prices; 150.00 plus a service total of 20.00 gives
                // 170.00.
                if (itensCliServicoPrecoPorItem.TryGetValue(faturamentoPendente.Item, out decimal precoServico) && precoServico > 0)
                {
                    faturamentoPendente.PrecoUnitario += precoServico;
                }
            }
        }

        /// <summary>
        /// Cuts toward zero instead of rounding: Truncar(1.23456, 3) gives 1.234 and
        /// Truncar(-1.2349, 2) gives -1.23. The factor goes through double, so the precision is
        /// limited to small values.
        /// </summary>
        internal static decimal Truncar(decimal value, int precision)
        {
            decimal factor = (decimal)Math.Pow(10.0, precision);
            return Math.Truncate(value * factor) / factor;
        }
        /// <summary>
        /// Two- and three-decimal rounding with MidpointRounding.AwayFromZero, used by the
        /// summaries for value, weight and volume.
        /// </summary>
        internal static decimal Arredondar2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
        internal static decimal Arredondar3(decimal v) => Math.Round(v, 3, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Spreads the order discount over the items in proportion to their share of the order's
        /// product value. Items without discount or with zero quantity keep their price.
        /// </summary>
        void CalculaPreco(List<RegistroBaseFaturamentoPendente> registros)
        {
            foreach (RegistroBaseFaturamentoPendente item in registros)
            {
                // Os campos q são somados é necessario fazer os calculos para dar o preço exato
                // Itens sem desconto ou ordenados por vendedores e clientes execão calculo.
                if (item.Desconto > 0 && item.Quantidade > 0)
                {
                    // Rebuilds the gross product value by removing freight, other included
                    // expenses, insurance and IPI from the order total and adding the discount
                    // back. Example: total 1000, freight 50, discount 100, everything else 0 gives
                    // 1050.
                    decimal Bruto = item.ValorPedido - item.FreteOrcamento - item.OutrasDespesasInclusas -
                        item.ValorSeguro - item.TotalIpi + item.Desconto;
                    // A non-positive gross value would make the share meaningless or divide by
                    // zero, so such items keep their price.
                    if (Bruto > 0)
                    {
                        decimal Percentual, Total;

                        // Continuing the example, 2 units at 105 give 210 / 1050 = 0.2; Total =
                        // 100 × 0.2 = 20, so the unit price becomes 105 − 0 − 20 / 2 = 95.00.
                        Percentual = Truncar(item.Quantidade * item.PrecoUnitario / Bruto, 10);
                        Total = Truncar(item.Desconto * Percentual, 3);
                        item.PrecoUnitario = Truncar(item.PrecoUnitario - item.DescontoUnitario - Total / item.Quantidade, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each unit price as a final price: adds substitution tax, IPI, shares of
        /// freight, other expenses, insurance and financial surcharge, and subtracts the unit and
        /// general discounts. The shares follow each item's part of the order's net value.
        /// </summary>
        void ApresentarPrecosFinais(List<RegistroBaseFaturamentoPendente> registros)
        {
            // Sums quantity × (unit price − unit discount) over the records of one order,
            // optionally limited by the condition; order numbers of zero or less give 0.
            decimal SomarValorLiquidoPedido(int numeroPedido, Condicao condicao = Condicao.nenhuma)
            {
                if (numeroPedido <= 0)
                {
                    return 0;
                }

                // The switch expression has no default arm, so an unlisted Condicao value would
                // throw at run time.
                IEnumerable<RegistroBaseFaturamentoPendente> itens = condicao switch
                {
                    Condicao.nenhuma => registros.Where(r => r.NumeroPedido == numeroPedido),
                    Condicao.RateioOutrasDespesas => registros.Where(r => r.NumeroPedido == numeroPedido && r.RateioOutrasDespesas == 1),
                    Condicao.TipoEntrEF => registros.Where(r => r.NumeroPedido == numeroPedido && (r.TipoEntrega == "E" || r.TipoEntrega == "F")),
                    Condicao.TipoEntrF => registros.Where(r => r.NumeroPedido == numeroPedido && r.TipoEntrega == "F"),
                };

                decimal soma = 0;
                foreach (var item in itens)
                {
                    soma += (item.PrecoUnitario * item.Quantidade) - item.DescontoUnitario * item.Quantidade;
                }

                return soma;
            }

            bool permiteFreteNaVendaParaExpedicao = _ObterPermiteFreteNaVendaParaExpedicao();

            // Sorts the caller's list in place by order number; the list order seen by later steps
            // comes from here.
            registros.Sort((a, b) => { return a.NumeroPedido.CompareTo(b.NumeroPedido); } );

            List<int> pedidos = registros.Select(r => r.NumeroPedido).Distinct().ToList();

            foreach (var pedido in pedidos)
            {
                var registrosPorPedido = registros.Where(r => r.NumeroPedido == pedido).ToList();

                // The three totals are the bases for the shares: the whole order, the items marked
                // for other-expense sharing, and, when the branch parameter allows, the items with
                // delivery type E or F.
                decimal valTotalPedido = SomarValorLiquidoPedido(pedido);
                decimal valTotalComplementarPedido = SomarValorLiquidoPedido(pedido, Condicao.RateioOutrasDespesas);
                // When the freight parameter is off, the freight share is 0, so no freight is
                // added.
                decimal valTotalFretePedido = permiteFreteNaVendaParaExpedicao ? SomarValorLiquidoPedido(pedido, Condicao.TipoEntrEF) : 0;

                foreach (RegistroBaseFaturamentoPendente item in registrosPorPedido)
                {
                    decimal Quantidade = item.Quantidade;

                    // Items with zero quantity, or orders with no net value, keep their price,
                    // which also prevents division by zero.
                    if (Quantidade > 0 && valTotalPedido > 0)
                    {
                        decimal soma = (item.PrecoUnitario * Quantidade) - item.DescontoUnitario * Quantidade;

                        // Each share is the item's net value over the matching order total; a zero
                        // base gives a zero share.
                        decimal perTotalFrete = valTotalFretePedido > 0 ? soma / valTotalFretePedido : 0;
                        decimal perTotalComplementar = valTotalComplementarPedido > 0 ? soma / valTotalComplementarPedido : 0;
                        decimal perTotal = soma / valTotalPedido;

                        // Tax, IPI and general discount are item totals, so dividing by the
                        // quantity gives per-unit amounts without further sharing.
                        decimal consolidadoFreteSubstituicao = item.ValorSubsTributaria / Quantidade;
                        decimal consolidadoTotalIPI = item.ValorIPI / Quantidade;
                        decimal consolidadoDesconto = item.DescontoGeral / Quantidade;

                        // Order-level amounts are shared by the item's part and divided by the
                        // quantity, rounded to three decimals.
                        decimal ratDespesa = Math.Round((item.FreteOrcamento * perTotalFrete) / Quantidade, 3, MidpointRounding.AwayFromZero);
                        decimal ratComplementar = Math.Round((item.OutrasDespesasInclusas * perTotalComplementar) / Quantidade, 3, MidpointRounding.AwayFromZero);
                        decimal ratValorSeguro = Math.Round(item.ValorSeguro * perTotal / Quantidade, 3, MidpointRounding.AwayFromZero);
                        decimal acrescimoValor = Math.Round(item.AcrescimoFinanceiro * perTotal / Quantidade, 3, MidpointRounding.AwayFromZero);

                        // Example: 2 units at 100 with no unit discount, in an order worth 400 net
                        // (share 0.5), insurance 20 and item IPI 10, and nothing else. That adds
                        // 20 × 0.5 / 2 = 5 and 10 / 2 = 5, so the price becomes 110.
                        item.PrecoUnitario = item.PrecoUnitario + consolidadoFreteSubstituicao + consolidadoTotalIPI + ratDespesa + ratComplementar + ratValorSeguro + acrescimoValor - (item.DescontoUnitario + consolidadoDesconto);
                    }  
                }
            }
        }

        /// <summary>
        /// Flags each row C when the pickup-branch stock still covers it and S otherwise. Rows are
        /// handled by branch and product, ordered by order number, sale date and item. Example:
        /// stock 10, rows of 4, 8, 5 give C (6 left), S, C (1 left), so a row that does not fit
        /// does not block later smaller ones.
        /// </summary>
        void _recalcularDisponibilidadePorEstoque(List<RegistroBaseFaturamentoPendente> lista)
        {
            foreach (var grupo in lista.GroupBy(r => new { r.FilialRetirada, r.CodigoProduto }))
            {
                // Every row of a group joined the same ItemFilEst row for branch and product, so
                // the first row's quantity is the group's stock.
                decimal saldo = grupo.First().QuantidadeFilialRetirada;

                foreach (var r in grupo.OrderBy(r => r.NumeroPedido).ThenBy(r => r.DataVenda).ThenBy(r => r.Item))
                {
                    bool disponivel = r.Quantidade <= saldo;
                    r.ColunaDisponibilidade = disponivel ? "C" : "S";

                    if (disponivel)
                    {
                        saldo -= r.Quantidade;
                    }
                }
            }
        }

        /// <summary>
        /// Adiciona os documentos a serem recolhidos na entrega
        /// </summary>
        void AdicionarDocumentosARecolher(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // With no records there is nothing to query.
            if (faturamentosPendentes.Count == 0)
            {
                return;
            }
  
            // Distinct order numbers of the remaining records feed the IN list of the query.
            List<int> pedidos = faturamentosPendentes.GroupBy(f => f.NumeroPedido).Select(g => g.Key).ToList();
            if (pedidos.Count == 0)
            {
                return;
            }

            // Counts, per order and document type name, the PrevCliCad entries flagged to be
            // collected on delivery.
            string command = @$"SELECT P.NumPed, I.Nome NomeTipoDoc, COUNT(I.Nome) Quant
                                FROM PrevCliCad P JOIN Item I ON I.OID = P.TipoDoc
                                WHERE P.RecDocEntrega = 1 AND {SqlHelper.ToSqlWhereIn("P.NumPed", pedidos.ToArray())}
                                GROUP BY P.NumPed, I.Nome";

            // Under tests the SQL text is written to a file in a temp folder.
            if (DetectorDeTeste.EmTeste()) File.WriteAllText(@"C:\Temp\AdicionarDocumentosARecolher.sql", command);
            
            var documentos = ExecutarSQL.Dict(command, dbContext);
            
            // Starts at -1 so the first record always counts as a new order.
            int numPed = -1;
            // On the first record of each order, the document text, such as "A(2),B(1)", is built
            // and copied to every record of that order anywhere in the list. An order with no
            // documents gets an empty string.
            for (int i = 0; i < faturamentosPendentes.Count; i++)
            {
                var faturamentoPendente = faturamentosPendentes[i];

                if(numPed != faturamentoPendente.NumeroPedido)
                {
                    numPed = faturamentoPendente.NumeroPedido;
                    var documentosDoPedido = documentos.Where(doc => Convert.ToInt32(doc["NumPed"]) == numPed);
                    string documentosString = string.Join(",", documentosDoPedido.Select(doc => doc["NomeTipoDoc"]?.ToString()?.Trim() + "(" + doc["Quant"]?.ToString()?.Trim() + ")"));
                    
                    foreach (var faturamentoPendenteDoMesmoPedido in faturamentosPendentes.Where(f => f.NumeroPedido == numPed))
                    {
                        faturamentoPendenteDoMesmoPedido.DocumentoRecEntrega = documentosString;
                    }
                }

                // FlagDocumento is set to 1 only on the record that closes a consecutive run of
                // one order, and only when that order has document text.
                bool ultimoDoPedido = (i + 1 >= faturamentosPendentes.Count || faturamentosPendentes[i + 1].NumeroPedido != numPed);
                if (ultimoDoPedido)
                {
                    if (!string.IsNullOrEmpty(faturamentoPendente.DocumentoRecEntrega))
                        faturamentoPendente.FlagDocumento = 1;
                }
            }
        }

        /// <summary>
        /// Keeps only rows that match the chosen availability type, processing each pickup branch
        /// and product group first-in first-out by order number, sale date and item. A matching row
        /// consumes the stock balance; a row that does not match is removed and leaves the balance
        /// as it was.
        /// </summary>
        void ObterColunaDisponibilidadeFiltrada(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Upper-casing lets the match below ignore case; a null or blank type removes nothing.
            var tipoDeDisponibilidade = (TipoDeDisponibilidade?.Valor)?.ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(tipoDeDisponibilidade))
                return;

            // A HashSet makes the membership test in the final RemoveAll fast for large lists.
            var fatPendentesParaRemover = new HashSet<RegistroBaseFaturamentoPendente>(); // Otimização temporária para performance dos itens10000

            // Máscara para cada grupo (produto+filial) e processar dentro do grupo por FIFO (NumeroPedido asc, depois DataVenda asc, opcionalmente Item asc)
            foreach (var grupo in faturamentosPendentes.GroupBy(r => new { r.FilialRetirada, r.CodigoProduto }).ToList())
            {
                // The stock of the group's pickup branch, shared by all rows of the group.
                decimal saldo = grupo.First().QuantidadeFilialRetirada;

                foreach (var r in grupo.OrderBy(r => r.NumeroPedido).ThenBy(r => r.DataVenda ?? DateTime.MinValue).ThenBy(r => r.Item).ToList())
                {
                    // With "COM ESTOQUE" and stock 5, rows of 8 and 2 give: 8 > 5, removed,
                    // balance stays 5; 2 ≤ 5, kept, balance 3. The purchase-order variants compare
                    // the quantity with QuantidadePedidoFornecedor. An unknown type keeps every
                    // row.
                    var atendeFifo = tipoDeDisponibilidade switch
                    {
                        "COM ESTOQUE" => r.Quantidade <= saldo,
                        "SEM ESTOQUE/COM PEDIDO COMPRA" => r.Quantidade > saldo && r.Quantidade <= r.QuantidadePedidoFornecedor,
                        "SEM ESTOQUE/SEM PEDIDO COMPRA" => r.Quantidade > saldo && !(r.Quantidade <= r.QuantidadePedidoFornecedor),
                        "SEM ESTOQUE"                   => r.Quantidade > saldo,
                        _ => true
                    };

                    if (atendeFifo)
                    {
                        // Runs for every kept row, whichever type was chosen, so the balance can
                        // go below zero.
                        saldo -= r.Quantidade; // consome o saldo conforme FIFO
                    }
                    else
                    {
                        fatPendentesParaRemover.Add(r);
                    }

                }
            }

            // Removes in one pass after the loop, so the grouping above is not changed while it is
            // being enumerated.
            faturamentosPendentes.RemoveAll(fatPendentesParaRemover.Contains); // Otimização temporária para performance dos itens 10000
        }

        /// <summary>
        /// Returns the reserved quantity still open (ordered minus delivered) on orders that came
        /// before the given one: an earlier order date, or the same date with a lower order number.
        /// Only orders in situation '1' or '2' count. The first UNION branch takes items sold by
        /// the branch with a blank pickup branch; the second takes items picked up at that branch.
        /// </summary>
        decimal GetValItemInPed(int numeroPedido, string codigoProduto, string filial)
        {
            // The order date is read as text and placed into the next query as is, without quotes.
            string sql = $"SELECT DtPedido as CAMPO FROM PediCliCad WHERE NumPed={numeroPedido}";
            string data = ExecutarSQL.Dict(sql, dbContext).FirstOrDefault()["CAMPO"]?.ToString();

            // Product and branch are quoted with single quotes doubled.
            string codigoProdutoSql = codigoProduto?.Replace("'", "''");
            string filialSql = filial?.Replace("'", "''");
            
            sql = $"SELECT SUM(TMP.QUANT - TMP.QUANTENT) Quantidade\r\n" +
                $"FROM\r\n" +
                $"(SELECT I.Quant QUANT, I.QUANTENT\r\n" +
                $"FROM ItemCliCad I\r\n" +
                $"JOIN PediCliCad P ON I.NumPed = P.NumPed\r\n" +
                $"WHERE I.CodPro = '{codigoProdutoSql}'\r\n" +
                $"    AND I.Reserva = 'S'\r\n" +
                $"    AND (I.Quant - I.QuantEnt) > 0\r\n" +
                $"    AND ((P.DtPedido = {data} AND P.NumPed < {numeroPedido}) OR P.DtPedido < {data})\r\n" +
                $"    AND P.SitVen IN ('1','2')\r\n" +
                $"    AND I.Filial = '{filialSql}'\r\n" +
                $"    AND I.FilialRetirada = ' '" +
                $"\r\n" +
                $"UNION ALL\r\n" +
                $"\r\n" +
                $"SELECT I.Quant, I.QuantEnt\r\n" +
                $"FROM ItemCliCad I\r\n" +
                $"JOIN PediCliCad P ON I.NumPed = P.NumPed\r\n" +
                $"WHERE I.CodPro = '{codigoProdutoSql}'\r\n" +
                $"    AND I.Reserva = 'S'\r\n" +
                $"    AND (I.Quant - I.QuantEnt) > 0\r\n" +
                $"    AND ((P.DtPedido = {data} AND P.NumPed < {numeroPedido}) OR P.DtPedido < {data})\r\n" +
                $"    AND P.SitVen IN ('1','2')\r\n" +
                $"    AND I.FilialRetirada = '{filialSql}'" +
                $"\r\n" +
                $") TMP ";

            // Under tests the SQL text is written to a file in a temp folder.
            if (DetectorDeTeste.EmTeste())
                File.WriteAllText(@"C:\Temp\ChecarReservasAnteriores.sql", sql);

            var resultado = ExecutarSQL.Dict(sql, dbContext).FirstOrDefault();

            // No row gives 0.
            return resultado == null ? 0 : Convert.ToDecimal(resultado["Quantidade"]);
        }

        /// <summary>
        /// Avalia a disponibilidade de cada item descontando do estoque da filial as reservas de pedidos anteriores
        /// e remove os itens sem disponibilidade.
        /// </summary>
        void _AvaliarQuantidadeDisponivelPorReservas(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Works on a sorted copy (by product, order number, sale date, flag); the records are
            // shared objects, so the flags set here show in the caller's list.
            List<RegistroBaseFaturamentoPendente> fatPendentesTemp = 
                faturamentosPendentes
                .GetRange(0, faturamentosPendentes.Count)
                .OrderBy(r => r.CodigoProduto)
                .ThenBy(r => r.NumeroPedido)
                .ThenBy(r => r.DataVenda)
                .ThenBy(r => r.FlagDisponibilidade)
                .ToList();

            decimal quantidadeTmp;
            quantidadeTmp = 0;

            decimal quantidade;
            quantidade = 0;

            string pedidoCodPro = string.Empty;

            foreach (var fatPendente in fatPendentesTemp)
            {
                // The balance is set when the product changes: pickup-branch stock minus the
                // reserves of orders before the product's first order. Example: stock 10, earlier
                // reserves 3, rows of 4 and 5 give flag 1 (3 left) and flag 2.
                if (pedidoCodPro != fatPendente.CodigoProduto)
                {
                    pedidoCodPro = fatPendente.CodigoProduto;
                    quantidadeTmp = GetValItemInPed(fatPendente.NumeroPedido, fatPendente.CodigoProduto, fatPendente.Filial);
                    quantidade = fatPendente.QuantidadeFilialRetirada - quantidadeTmp;
                }

                // A row fits when the balance stays at zero or above; only rows that fit take
                // their quantity from the balance.
                if ((quantidade - fatPendente.Quantidade) >= 0)
                {
                    fatPendente.FlagDisponibilidade = 1;
                    quantidade -= fatPendente.Quantidade; // Decremento do item
                }
                else
                {
                    fatPendente.FlagDisponibilidade = 2;
                }
            }

            // Removendo itens com falta de disponibilidade.
            faturamentosPendentes.RemoveAll(p => p.FlagDisponibilidade == 2);
        }

        /// <summary>
        /// Realiza a geração das listas de resumos das entregas (agrupados por filial e por roteiro) e os envia para o construtor do dataset.
        /// </summary>
        void ObterListaResumoDasEntregas(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Both summaries are built only when the delivery summary option is "S"; each print
            // flag is true only when its summary has rows.
            if (FiltroDefinido(ImprimirResumoDasEntregas) && ImprimirResumoDasEntregas.Valor == "S")
            {
                ResumoPorLocalDeRetirada = ObterResumoPorLocalDeRetirada(faturamentosPendentes);
                ParamImprimirResumoPorLocalDeRetirada = ResumoPorLocalDeRetirada.Count > 0;

                ResumoPorRoteiro = ObterResumoPorRoteiro(faturamentosPendentes);
                ParamImprimirResumoPorRoteiro = ResumoPorRoteiro.Count > 0;
            }
        }

        /// <summary>
        /// Retorna a lista com os resumos de  cada filial onde o produto é retirado/faturado.
        /// </summary>
        List<RegistroBaseResumo> ObterResumoPorLocalDeRetirada(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Branch names are loaded once so each summary group can be labelled without another
            // query.
            List<Dictionary<string, string>> filiais = ExecutarSQL.Dict("SELECT FILIAL, NOME FROM FILIALCAD", dbContext);

            foreach (var item in faturamentosPendentes)
            {
                // Rows without a billing branch are grouped under their sale branch; this changes
                // the records themselves.
                item.FilialFaturamento ??= item.Filial;
            }

            // The first pass groups by billing branch and order, rounding each line before
            // summing. The second pass groups those totals by branch, so NumPedQuantPed holds the
            // number of orders; branch 01 with orders 10 and 11 gives 2.
            List<RegistroBaseResumo> resumos = faturamentosPendentes.GroupBy(d => new { d.FilialFaturamento, d.NumeroPedido })
                .Select(g => new RegistroBaseResumo
                {
                    FilfatCodRot = g.Key.FilialFaturamento,
                    NumPedQuantPed = g.Key.NumeroPedido,
                    ValorVenda = g.Sum(x => Arredondar2(x.Quantidade * x.PrecoUnitario)),
                    PesoTotal = g.Sum(x => Arredondar3(x.Quantidade * x.PesoUnitario)),
                    Cubagem = g.Sum(x => Arredondar3(x.Quantidade * x.Volume)),
                    DescGrupo = string.Empty
                }).ToList();

            // Agrupando os totais do grupo das filiais de faturamentos
            if (resumos.Any())
            {
                List<RegistroBaseResumo> registros = resumos.GroupBy(r => r.FilfatCodRot).Select(g => new RegistroBaseResumo
                {
                    FilfatCodRot = g.Key,
                    NumPedQuantPed = g.Count(),
                    ValorVenda = g.Sum(x => x.ValorVenda),
                    PesoTotal = g.Sum(x => x.PesoTotal),
                    Cubagem = g.Sum(x => x.Cubagem),
                    DescGrupo = string.Empty
                })
                .OrderBy(r => r.FilfatCodRot).ToList();

                foreach (var resumo in registros)
                {
                    // The label is "code - name" when the branch is in FILIALCAD, otherwise just
                    // the code, then trimmed.
                    Dictionary<string, string> filial = filiais.FirstOrDefault(f => f["FILIAL"] == resumo.FilfatCodRot);
                    string descricaoFilial = filial == null ? null : filial["NOME"];
                    string descGrupo = descricaoFilial == null ? resumo.FilfatCodRot : resumo.FilfatCodRot + " - " + descricaoFilial;
                    resumo.DescGrupo = descGrupo?.Trim();
                }

                return registros;
            }

            // Reached only when there are no records, so an empty list is returned.
            return resumos;
        }

        /// <summary>
        /// Retorna a lista com os resumos de cada roteiro atendido pelas filiais de origem.
        /// </summary>
        List<RegistroBaseResumo> ObterResumoPorRoteiro(List<RegistroBaseFaturamentoPendente> faturamentosPendentes)
        {
            // Route descriptions are loaded once to label each route group.
            List<Dictionary<string, string>> roteiros = ExecutarSQL.Dict("SELECT CodRote, DescRot FROM TabRoteCad", dbContext);

            // Same two-pass totals as the pickup-branch summary, but keyed by the order's route
            // code.
            List<RegistroBaseResumo> resumos = faturamentosPendentes.GroupBy(d => new { d.CodigoRoteiro, d.NumeroPedido })
                .Select(g => new RegistroBaseResumo
                {
                    FilfatCodRot = g.Key.CodigoRoteiro,
                    NumPedQuantPed = g.Key.NumeroPedido,
                    ValorVenda = g.Sum(x => Arredondar2(x.Quantidade * x.PrecoUnitario)),
                    PesoTotal = g.Sum(x => Arredondar3(x.Quantidade * x.PesoUnitario)),
                    Cubagem = g.Sum(x => Arredondar3(x.Quantidade * x.Volume)),
                    DescGrupo = string.Empty
                }).ToList();

            // Agrupando os totais dos roteiros
            if (resumos.Any())
            {
                List<RegistroBaseResumo> registros = resumos.GroupBy(r => r.FilfatCodRot).Select(g => new RegistroBaseResumo
                {
                    FilfatCodRot = g.Key,
                    NumPedQuantPed = g.Count(),
                    ValorVenda = g.Sum(x => x.ValorVenda),
                    PesoTotal = g.Sum(x => x.PesoTotal),
                    Cubagem = g.Sum(x => x.Cubagem),
                    DescGrupo = string.Empty
                })
                .OrderBy(r => r.FilfatCodRot).ToList();

                foreach (var resumo in registros)
                {
                    Dictionary<string, string> roteiro = roteiros.FirstOrDefault(r => r["CodRote"] == resumo.FilfatCodRot);
                    // A blank route code, or one missing from TabRoteCad, is labelled "00 -
                    // Roteiro não definido".
                    resumo.DescGrupo = string.IsNullOrWhiteSpace(resumo.FilfatCodRot) || roteiro == null ? "00 - Roteiro não definido" : (resumo.FilfatCodRot + " - " + roteiro["DescRot"]).Trim();
                }

                return registros;
            }

            return resumos;
        }

        /// <summary>
        /// The shared list receives the billing rows first and then the transfer rows, so a record
        /// can appear once for each query it matches.
        /// </summary>
        List<Dictionary<string, string>> ObterItensPedidos(string Campos, string Where, string ExpressaoFilialFaturamento, bool faturamento, bool transferencia, bool ambos)
        {
            List<Dictionary<string, string>> faturamentosPendentes = new List<Dictionary<string, string>>();

            if (faturamento || ambos)
                AdicionarItensFaturamento(Campos, Where, ExpressaoFilialFaturamento, faturamentosPendentes);

            if (transferencia || ambos)
                AdicionarItensTransferencia(Campos, Where, ExpressaoFilialFaturamento, faturamentosPendentes);

            return faturamentosPendentes;
        }

        /// <summary>
        /// Selects items whose billing falls to the chosen branches. The five alternatives are: the
        /// sale branch with no pickup branch; a direct-billed pickup branch with no pickup order or
        /// transfer branch; a direct-billed transfer branch with a pickup order and no transfer
        /// order; and the sale branch, for non-direct items with a pickup order or transfer order.
        /// FilFat starts as IT.Filial and tipo as "Fatur.".
        /// </summary>
        void AdicionarItensFaturamento(string campos, string onde, string filialFaturamento, List<Dictionary<string, string>> faturamentosPendentes)
        {
            string condicaoExpressaoFilialFaturamento = "";
            if (!string.IsNullOrWhiteSpace(filialFaturamento) && filialFaturamento.Contains("[COLUNA]"))
            {
                condicaoExpressaoFilialFaturamento = $@"
                            (IT.FilialRetirada = '  ' AND {filialFaturamento.Replace("[COLUNA]", "IT.Filial")})
                            OR ({filialFaturamento.Replace("[COLUNA]", "IT.FilialRetirada")} AND IT.NumOrdRet = 0 AND IT.FaturamentoDireto = 1 AND IT.FilialTransferencia = '  ')
                            OR ({filialFaturamento.Replace("[COLUNA]", "IT.FilialTransferencia")} AND IT.NumOrdTransf = 0 AND IT.NumOrdRet <> 0 AND IT.FaturamentoDireto = 1)
                            OR ({filialFaturamento.Replace("[COLUNA]", "IT.Filial")} AND IT.NumOrdRet <> 0 AND IT.FilialTransferencia = '  ' AND IT.FaturamentoDireto = 0)
                            OR ({filialFaturamento.Replace("[COLUNA]", "IT.Filial")} AND IT.NumOrdTransf <> 0 AND IT.FilialTransferencia <> '  ' AND IT.FaturamentoDireto = 0)";
            }
            else
            {
                // Without a placeholder expression, no billing-branch condition is added.
                condicaoExpressaoFilialFaturamento = "1=1";
            }

            string strSql = $"SELECT IT.Filial AS FilFat, 'Fatur.' as tipo, {campos} {onde} AND ({condicaoExpressaoFilialFaturamento})";

            // Under tests the SQL text is written to a file in a temp folder.
            if (DetectorDeTeste.EmTeste()) File.WriteAllText(@"C:\Temp\AdicionarItensFaturamento.sql", strSql);
            
            var itens = ExecutarSQL.Dict(strSql, dbContext);
            faturamentosPendentes.AddRange(itens);

            // Atribuindo Filial de Faturamento - Retirada/Transferência/Faturamento Direto
            foreach (var faturamentoPendente in faturamentosPendentes)
            {
                // Direct billing from the pickup branch (no pickup order, no transfer branch)
                // moves FilFat to the pickup branch. Direct billing through a transfer branch with
                // a pickup order but no transfer order moves it to the transfer branch.
                bool condicao_retirada    = (!string.IsNullOrWhiteSpace(faturamentoPendente["FilialRet"]) && faturamentoPendente["NumOrdRet"] == "0" && faturamentoPendente["FatDireto"] == "1" && string.IsNullOrWhiteSpace(faturamentoPendente["FilTransf"]));
                bool condicao_transferencia = (!string.IsNullOrWhiteSpace(faturamentoPendente["FilTransf"]) && faturamentoPendente["NrOrdTran"] == "0" && faturamentoPendente["NumOrdRet"] != "0" && faturamentoPendente["FatDireto"] == "1");

                // The loop runs over the whole shared list, so rows added before this call are
                // examined too.
                if (condicao_retirada)
                {
                    faturamentoPendente["FilFat"] = faturamentoPendente["FilialRet"];
                }
                else if (condicao_transferencia)
                {
                    faturamentoPendente["FilFat"] = faturamentoPendente["FilTransf"];
                }
            }
        }

        /// <summary>
        /// Selects items to be moved between branches: the pickup branch with no pickup order and
        /// either no direct billing or a transfer branch, or the transfer branch with no transfer
        /// order and no direct billing. FilFat starts as IT.FilialRetirada and tipo as "Transf.".
        /// </summary>
        void AdicionarItensTransferencia(string campos, string onde, string filialFaturamento, List<Dictionary<string, string>> faturamentosPendentes)
        {
            string condicoesExpressaoFilialFaturamento;
            if (!string.IsNullOrWhiteSpace(filialFaturamento) && filialFaturamento.Contains("[COLUNA]"))
            {
                condicoesExpressaoFilialFaturamento = $@"
                            ({filialFaturamento.Replace("[COLUNA]", "IT.FilialRetirada")} AND IT.NumOrdRet = 0 AND IT.FaturamentoDireto = 0)
                         OR ({filialFaturamento.Replace("[COLUNA]", "IT.FilialRetirada")} AND IT.NumOrdRet = 0 AND IT.FilialTransferencia <> '  ')
                         OR ({filialFaturamento.Replace("[COLUNA]", "IT.FilialTransferencia")} AND IT.NumOrdTransf = 0 AND IT.FaturamentoDireto = 0)";
            }
            else
            {
                // Without a placeholder expression, the same three alternatives apply with no
                // branch restriction.
                condicoesExpressaoFilialFaturamento = @"(
                            IT.NumOrdRet = 0 AND IT.FaturamentoDireto = 0
                         OR IT.NumOrdRet = 0 AND IT.FilialTransferencia <> '  '
                         OR IT.NumOrdTransf = 0 AND IT.FaturamentoDireto = 0)";
            }

            string strSql = $"SELECT IT.FilialRetirada AS FilFat, 'Transf.' as tipo, {campos} {onde} AND ({condicoesExpressaoFilialFaturamento})";

            // Under tests the SQL text is written to a file in a temp folder.
            if (DetectorDeTeste.EmTeste()) File.WriteAllText(@"C:\Temp\AdicionarItensTransferencia.sql", strSql);
            
            var itens = ExecutarSQL.Dict(strSql, dbContext);
            faturamentosPendentes.AddRange(itens);

            // Atribuindo Filial de Faturamento - Transferência
            foreach (var faturamentoPendente in faturamentosPendentes)
            {
                // Non-direct items with a transfer branch and no transfer order are billed from
                // the transfer branch; this loop also covers any billing rows already in the
                // shared list.
                if (!string.IsNullOrEmpty(faturamentoPendente["FilTransf"]?.ToString()?.Trim()) && faturamentoPendente["NrOrdTran"] == "0" && faturamentoPendente["FatDireto"] == "0")
                {
                    faturamentoPendente["FilFat"] = faturamentoPendente["FilTransf"];
                }
            }
        }

        /// <summary>
        /// Returns true for records to keep. Records without a scheduled date pass both date
        /// bounds. Bounds are compared with the full DateTime, so a scheduled time later in the day
        /// than the end value falls outside. With a shift other than "A", only records whose shift
        /// equals it stay, and a null shift does not.
        /// </summary>
        bool RemoverPelaDataMarcada(RegistroBaseFaturamentoPendente r, bool dataMarcadaInicial, DateTime? dataMarcadaInicialValor, bool dataMarcadaFinal, DateTime? dataMarcadaFinalValor, bool turno)
        {
            // Dmarc
            if (dataMarcadaInicial && dataMarcadaInicialValor is not null)
            {
                if (r.DataMarcadaEntrega is not null)
                {
                    if (r.DataMarcadaEntrega < dataMarcadaInicialValor)
                    {
                        return false;
                    }
                }
            }
            // DMarc
            if (dataMarcadaFinal && dataMarcadaFinalValor is not null)
            {
                if (r.DataMarcadaEntrega is not null)
                {
                    if (r.DataMarcadaEntrega > dataMarcadaFinalValor)
                    {
                        return false;
                    }
                }
            }
            // Turno
            if (turno && FiltroTurno.Valor != "A" && r.Turno != FiltroTurno.Valor)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
