/*
 * Builds the list of supplier payable documents that were still open on a reference date, together
 * with each one's remaining balance and its situation on that date. Executar stores the input, the
 * context and the database's current date in fields, then hands validation and _BuscarNoBanco to a
 * result pipeline. The search first builds temporary tables: the filtered documents, their
 * payments up to the reference date and, for a past date, each document's first later status
 * change. It then joins them in one reader query. Rows are filtered in code, and when requested,
 * charges and discounts are applied to each balance.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;

#nullable enable
namespace Enterprise.UseCases.Financeiro.Pagar
{

    /// <summary>
    /// Consultar e processar os saldos em aberto das contas a pagar dos fornecedores em uma determinada
    /// data.
    /// </summary>
    public class ConsultarSaldosDeFornecedores
    {

        /// <summary>
        /// One charge or discount row attached to a document. Its properties are filled by matching
        /// the column aliases in BuscarEncargosPrevistos, so renaming one needs the alias changed
        /// too.
        /// </summary>
        protected record EncargoContaAReceber
        {
            public int OidContaReceber { get; set; }

            public int OidTipo { get; set; }

            public int OidSuperCategoria { get; set; }

            public int OidTratamento { get; set; }

            public decimal ValorEncargo { get; set; }

            public DateTime? IncidenciaDesconto { get; set; }

            public DateTime? UltimaBaixaParcial { get; set; }
        }

        private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

        /// <summary>
        /// Set by Executar, like _input and _dataAtual; _BuscarNoBanco and the temporary-table
        /// builders read these fields, so Executar must run before them.
        /// </summary>
        protected EnterpriseDBContext _dbContext = null!;

        protected ConsultarSaldosDeFornecedoresInput _input = null!;

        /// <summary>
        /// Database date without the time part; several branches compare the reference date to it
        /// by equality to choose the "today" path.
        /// </summary>
        protected DateTime _dataAtual;

        /// <summary>
        /// Status names are resolved through the Memoize wrapper around ExecutarSQL.ObterNome,
        /// which lives as long as this instance and is shared by every row of the reader loop.
        /// </summary>
        private Func<int, EnterpriseDBContext, string> _ObterNome = new Memoize<int, EnterpriseDBContext, string>(
            (oid, dbContext) => ExecutarSQL.ObterNome(oid, dbContext))._();

        public ConsultarSaldosDeFornecedores(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
        {
            _autorizacaoUsuario = autorizacaoUsuarioServices;
        }

        /// <summary>
        /// Executar o processo de busca dos saldos em aberto.
        /// 
        ///	Regras:
        ///	1. Títulos com situação de reprovado, cancelado ou excluído, podem ser desconsiderados dependendo do parametro desconsiderarDocumentosCancelados.
        ///	2. Títulos em situação quitado somente são considerados quando a data de pagamento (que na verdade é a
        ///	data em que a situação 'quitado' do documento foi mudada) é maior que a data referência.
        ///	3. Considerar a data de emissão ou a data de chegada como data do documento, conforme parâmetro.
		///	4. Considerar o somatório da baixas a débito até a data de referência e subtrair do valor do título.
        ///	5. Considerar na situação do título a previsão gerada pelo programa 'Previsão consolidada' naquela data referência.
        ///	6. Caso seja incluído encargos e descontos, somar reajuste/juros e subtrair descontos.
        /// </summary>
        public ResultadoOperacao<List<ConsultarSaldosDeFornecedoresOutput>> Executar(ConsultarSaldosDeFornecedoresInput input, EnterpriseDBContext dbContext)
        {
            _input = input;
            _dbContext = dbContext;
            // The database clock is used rather than the local machine clock, so "today" matches
            // the dates stored on the server.
            _dataAtual = new ObterDataHoraBD().Executar(_dbContext).Truncar();
            return ExecutarParaObterResultadoOperacao.Executar<ConsultarSaldosDeFornecedoresInput, List<ConsultarSaldosDeFornecedoresOutput>>(input
                , _ => _ExecutarValidacoes(input, dbContext)
                , _ => _BuscarNoBanco()
                );
        }

        private ResultadoValidacao<bool> _ExecutarValidacoes(ConsultarSaldosDeFornecedoresInput input, EnterpriseDBContext dbContext)
        {
            // Dates are truncated before validation, so the period checks and the later equality
            // tests against _dataAtual compare whole days only.
            if (input != null)
            {
                input.DataReferencia = input.DataReferencia.Truncar();
                input.DataInicial = input.DataInicial.Truncar();
                input.DataFinal = input.DataFinal.Truncar();
                input.VencimentoInicial = input.VencimentoInicial.Truncar();
                input.VencimentoFinal = input.VencimentoFinal.Truncar();
            }


            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialCodigo))
                .Adicionar(_ => Validadores.ValidarPeriodo(input!.DataInicial, input.DataFinal, false), "Data Inicial não pode ser maior que Data Final.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input!.VencimentoInicial, input.VencimentoFinal, false), "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Executar();
        }

        public List<ConsultarSaldosDeFornecedoresOutput> _BuscarNoBanco()
        {
            // A missing reference date becomes today. That makes it equal to _dataAtual, which
            // selects the today path: there is no status-history table, and the row filter at the
            // RSITUACAO check applies.
            if (!_input.DataReferencia.PossuiValor())
                _input.DataReferencia = _dataAtual;

            // The documents table must exist first, because the payments and status tables join to
            // its name.
            using var tmpDocumentos = CriarTemporariaDocumentos();
            using var tmpBaixas = CriarTemporariaBaixas(tmpDocumentos);
            // When the reference date is today this is null; a using declaration on null simply
            // skips disposal, and the join and the SITUACAOANTERIOR read below are skipped too.
            using var tmpSituacao = (_input.DataReferencia == _dataAtual ? null : CriarTemporariaSituacaoPrevisao(tmpDocumentos))!;
            var dataReferenciaMaisUmDia = _input.DataReferencia!.Value.AddDays(1);
            var encontrouPrimeiraPosicao = true;
            // Stays null when charges are not requested; the later use is guarded by the same
            // flag.
            var encargosDocumento = _input.ConsiderarEncargosDescontos ? BuscarEncargosPrevistos(tmpDocumentos, tmpBaixas) : null;
            SqlQueryBuilder sql = new SqlQueryBuilder();
            sql.AddSelect("SELECT CP.OID, CP.CODIGO, CP.EMISSAO, CP.CHEGADA, CP.VENCIMENTO, ")
                .AddSelect("CP.VALORNAMOEDA1, CP.CREDITOACUMULADO, CP.REMITENTE, CP.RDESTINATARIO, ")
                .AddSelect("T2.NOME AS FORNECEDOR, CP.PAGAMENTO, CP.RSITUACAO, CP.SITUACAOPREVISAO, ")
                .AddSelect("TCRED.VALORACUMULADO, TMP1.DATACONSOLIDACAO, TCRED.DTULTIMOMOV, ")
                .AddSelect("F.NOME AS FILIAL, F.FILIAL AS CODFILIAL, CP.RDOCDEORIGEM, CP.RTIPO, TPO.NOME NOMETPO ")
                .AddFrom("FROM CONTAAPAGAR_R CP (NOLOCK) ")
                .AddFrom($" JOIN {tmpDocumentos.Nome} TMP1 ON CP.OID = TMP1.OID ")
                .AddFrom(" JOIN PESSOA_R T2 (NOLOCK) ON CP.REMITENTE = T2.OID ")
                .AddFrom(" JOIN FILIALCAD F (NOLOCK) ON CP.RDESTINATARIO = F.OID ")
                .AddFrom(" JOIN TPO_R TPO (NOLOCK) ON CP.RTPO = TPO.OID ")
                .AddFrom($" LEFT JOIN {tmpBaixas.Nome} TCRED ON CP.OID = TCRED.RCONTA ")
                .AddWhere("WHERE 1=1 AND CP.SITUACAOPREVISAO > -1 ")
                .AddWhere("AND ABS(CP.VALORNAMOEDA1) > ISNULL(ABS(TCRED.VALORACUMULADO),0)")
                .AddOrderBy("ORDER BY Fornecedor, CP.REMITENTE, CP.EMISSAO, CP.CODIGO ");
            if (tmpSituacao != null)
            {
                // The leading comma in the added column is needed because it is appended after the
                // base select list.
                sql.AddFrom($" LEFT JOIN {tmpSituacao.Nome} TMP2 ON CP.OID = TMP2.OID ")
                    .AddSelect(", TMP2.SITUACAOANTERIOR", true);
            }
            var obterProximoDiaUtil = new ObterProximoDiaUtil();
            var calcularDiasAtraso = new CalcularDiasAtraso();
            var calcularEncargosDesconto = new CalcularEncargoDescontoPrevisto();
            var listResultado = new List<ConsultarSaldosDeFornecedoresOutput>();
            using var dataReader = sql.BuscarDadosDataReaderMU(_dbContext);
            while (dataReader.Read())
            {
                var adicionar = true;
                var situacaoPrevisao = dataReader.GetValue<double>("SITUACAOPREVISAO").ToInt32();
                // Without the status table, situacaoAnterior is 0, which counts as "no later
                // status" in the checks below.
                var situacaoAnterior = tmpSituacao != null ? dataReader.GetValue<int>("SITUACAOANTERIOR") : 0;
                var dataConsolidacao = dataReader.GetNullableValue<DateTime>("DATACONSOLIDACAO");
                // When forecast documents are excluded, a row is dropped if its first status after
                // the reference day is 24172. It is also dropped if its forecast situation is 1
                // and no such later status exists.
                if (!_input.ConsiderarDocumentosPrevistos)
                {
                    if (situacaoAnterior == 24172)
                    {
                        adicionar = false;
                    }
                    else if (situacaoPrevisao == 1 && situacaoAnterior <= 0)
                    {
                        adicionar = false;
                    }
                }
                // A document consolidated on or before the reference day is dropped. Comparing
                // with reference + 1 day covers any time on the reference day itself.
                if (dataConsolidacao.HasValue && (dataConsolidacao < dataReferenciaMaisUmDia))
                {
                    adicionar = false;
                }
                if (!encontrouPrimeiraPosicao && adicionar && (situacaoPrevisao == 2))
                    situacaoPrevisao = 3;
                // Extra filter only on the today path: rows are dropped by forecast situation
                // below 3 when forecasts are excluded, by RSITUACAO 2346, or by 2348 when
                // cancelled documents are discarded.
                if ((_input.DataReferencia!.Value == _dataAtual) && adicionar)
                {
                    var situacaoDocumentoOid = dataReader.GetValue<int>("RSITUACAO");
                    if ((situacaoPrevisao < 3 && !_input.ConsiderarDocumentosPrevistos) || (situacaoDocumentoOid == 2346 || (situacaoDocumentoOid == 2348 && _input.DesconsiderarDocumentosCancelados)))
                    {
                        adicionar = false;
                    }
                }
                if (adicionar)
                {
                    var fornecedor = new ConsultarSaldosDeFornecedoresOutput
                    {
                        DocumentoOid = dataReader.GetValue<int>("OID"),
                        Documento = dataReader.GetString("CODIGO")?.TrimEnd(),
                        FornecedorOid = dataReader.GetValue<int>("REMITENTE"),
                        Fornecedor = dataReader.GetString("FORNECEDOR")?.TrimEnd(),
                        Filial = dataReader.GetString("FILIAL")?.TrimEnd(),
                        TpO = dataReader.GetString("NOMETPO")?.TrimEnd(),
                        FilialCodigo = dataReader.GetString("CODFILIAL")?.TrimEnd(),
                        DataDocumento = dataReader.GetValue<DateTime>(_input.ConsiderarDataEmissaoComoDataDocumento ? "EMISSAO" : "CHEGADA"),
                        Vencimento = dataReader.GetNullableValue<DateTime>("VENCIMENTO"),
                        Valor = (dataReader.GetValue<decimal>("VALORNAMOEDA1") - dataReader.GetValue<decimal>("VALORACUMULADO")).Arredondar(2)
                    };
                    var situacaoDocumentoOid = dataReader.GetValue<int>("RSITUACAO");
                    if (encontrouPrimeiraPosicao)
                    {
                        // The situation date is the PAGAMENTO column. If that is empty and the
                        // status is neither 2347 nor 2371, it falls back to the date of the latest
                        // payment movement from the payments table.
                        fornecedor.DataSituacao = dataReader.GetNullableValue<DateTime>("PAGAMENTO");
                        if (!fornecedor.DataSituacao.HasValue && situacaoDocumentoOid is not 2347 and not 2371)
                            fornecedor.DataSituacao = dataReader.GetNullableValue<DateTime>("DTULTIMOMOV");
                    }
                    else
                    {
                        fornecedor.DataSituacao = null;
                        if (situacaoDocumentoOid is not 2347 and not 2371)
                            situacaoDocumentoOid = 2347;
                    }
                    // Consolidated forecasts (situation 2) show the consolidation date and the
                    // forecast description. Every other row shows the name of its RSITUACAO
                    // status.
                    if (situacaoPrevisao == 2 && encontrouPrimeiraPosicao)
                    {
                        fornecedor.DataSituacao = dataConsolidacao;
                        fornecedor.Situacao = ContaAReceber.ObterDescricaoSituacaoPrevisao(situacaoPrevisao);
                    }
                    else
                    {
                        fornecedor.Situacao = _ObterNome(situacaoDocumentoOid, _dbContext);
                    }
                    var tipoOid = dataReader.GetValue<int>("RTIPO");
                    var filialOid = dataReader.GetValue<int>("RDESTINATARIO");
                    // Documents of type 23669 never get charges applied.
                    if (_input.ConsiderarEncargosDescontos && tipoOid != 23669)
                    {
                        // The ILookup indexer returns an empty sequence for a document with no
                        // charges, so the loop below then does nothing.
                        var encargos = encargosDocumento![fornecedor.DocumentoOid];
                        DateTime? vencimentoTratado = fornecedor.Vencimento;
                        // Fazer a data de Vencimento ser o dia útil válido de vencimento.
                        if (encargos is not null && encargos.Count() > 0)
                        {
                            // Vencimento must be non-null whenever the document has charges. The
                            // due date is moved to the branch's next business day, computed with
                            // ContaReceber set.
                            vencimentoTratado = obterProximoDiaUtil.Executar(new() { Data = fornecedor.Vencimento!.Value, FilialOid = filialOid, ContaReceber = true }, _dbContext).RBang().DiaUtil;
                        }
                        foreach (var encargo in encargos)
                        {
                            // Each charge is computed on fornecedor.Valor as already adjusted by
                            // the previous charges. Their order within a document is whatever the
                            // database returns, because the query orders only by document.
                            CalcularEncargoDescontoPrevistoOutput encargoOutput = calcularEncargosDesconto.Executar(new()
                            {
                                OidSuperCategoria = encargo.OidSuperCategoria,
                                ValorBase = fornecedor.Valor,
                                ValorEncargo = encargo.ValorEncargo,
                                OidTratamento = encargo.OidTratamento,
                                IncidenciaDesconto = encargo.IncidenciaDesconto,
                                Vencimento = vencimentoTratado!.Value,
                                Pagamento = _input.DataReferencia.Value,
                                OidFilial = filialOid,
                                UltimaBaixaParcial = encargo.UltimaBaixaParcial > _input.DataReferencia.Value ? null : encargo.UltimaBaixaParcial
                            }, _dbContext).RBang();
                            // Discounts lower the balance; court fees, fees and every other charge
                            // kind raise it by the calculated value.
                            if (encargoOutput.Desconto)
                                fornecedor.Valor -= encargoOutput.ValorCalculado;
                            else if (encargoOutput.CustasCartorio)
                                fornecedor.Valor += encargoOutput.ValorCalculado;
                            else
                            if (encargoOutput.Tarifa)
                            {
                                fornecedor.Valor += encargoOutput.ValorCalculado;
                            }
                            else 
                            {
                                fornecedor.Valor += encargoOutput.ValorCalculado;
                            }
                        }
                    }
                    listResultado.Add(fornecedor);
                }
            }
            dataReader.Dispose();
            return listResultado;
        }

        /// <summary>
        /// Returns a temporary table with the OID, TPO and branch of every document passing the
        /// input filters, plus a DATACONSOLIDACAO column that is null when the reference date is
        /// today.
        /// </summary>
        private TabelaTemporaria CriarTemporariaDocumentos()
        {
            // Restricts results to the branches the user is authorized for, which also covers the
            // access check done in validation.
            var filiaisAutorizadasEmpresa = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(_input.FilialCodigo);
            var DataReferenciaMaisUmDiaStr = SqlHelper.FormatarDataSql(_input.DataReferencia!.Value.AddDays(1));
            SqlQueryBuilder sql = new SqlQueryBuilder(true);
            using (var filtroFornecedor = new FiltroIn<int[]>(_input.FornecedorOid, _dbContext))
            using (var filtroFonteReceita = new FiltroIn<int[]>(_input.FonteReceitaId, _dbContext))
            using (var filtroTpO = new FiltroIn<int[]>(_input.TpOOid, _dbContext))
            {
                sql.AddWhereCondicaoPeriodo(_input.ConsiderarDataEmissaoComoDataDocumento ? "CP.EMISSAO" : "CP.CHEGADA", _input.DataInicial, _input.DataFinal, false, true);
                sql.AddWhereCondicaoPeriodo("CP.VENCIMENTO", _input.VencimentoInicial, _input.VencimentoFinal, false, true);
                // Only documents dated on or before the reference date, using emission or arrival
                // date as chosen, can have been open on it.
                sql.AddWhereCondicao(_input.ConsiderarDataEmissaoComoDataDocumento ? "CP.EMISSAO" : "CP.CHEGADA", _input.DataReferencia!, "<=", false, true);
                sql.AddWhereCondicao("CP.RDESTINATARIO", filiaisAutorizadasEmpresa, "=", false);
                sql.AddWhereCondicao("CP.REMITENTE", filtroFornecedor, false);
                sql.AddWhereCondicao("CP.RTIPO", _input.TipoDocumentoOid!, "=", false);
                sql.AddWhereCondicao("CP.RTPO", filtroTpO, false);
                sql.AddWhereCondicao("CP.TWIDFONTERECEITA", filtroFonteReceita, false);

                // Status 2348 documents are kept only when cancelled documents are not discarded.
                // Documents in 2346 or 2401 are kept only if PAGAMENTO is on or after the day
                // after the reference date, meaning they were still open on it.
                if (_input.DesconsiderarDocumentosCancelados)
                {
                    sql.AddWhereAnd($"( CP.RSITUACAO IN ( 2347, 2371, 2417, 40762 ) OR ( CP.RSITUACAO IN (2346, 2401) AND CP.PAGAMENTO >= {DataReferenciaMaisUmDiaStr} ) )");
                }
                else
                {
                    sql.AddWhereAnd($"( CP.RSITUACAO IN ( 2347, 2371, 2417, 40762, 2348 ) OR ( CP.RSITUACAO IN (2346, 2401) AND CP.PAGAMENTO >= {DataReferenciaMaisUmDiaStr} ) )");
                }
                // This is narrower than the > -1 check in the main query, so rows with situation 0
                // never reach the reader.
                sql.AddWhereAnd("CP.SITUACAOPREVISAO > 0 ");
                if (_input.DataReferencia == _dataAtual)
                {
                    // On the today path, forecast situation 2 is excluded here, so the
                    // consolidated-forecast branch of the reader loop only shows up for other
                    // dates.
                    sql.AddWhereAnd("CP.SITUACAOPREVISAO != 2 ");
                }

                if (_input.DesconsiderarDocumentosIRRetidoConfirmados)
                {
                    // The exclusion is skipped when a type filter is given that lacks 10896, since
                    // those documents are already filtered out.
                    if (!(_input.TipoDocumentoOid?.Length > 0 && _input.TipoDocumentoOid?.Contains(10896) == false))
                    {
                        sql.AddWhereAnd("NOT (CP.RTIPO = 10896 AND CP.SITUACAOPREVISAO > 2) ");
                    }
                }

                // The WHERE text is captured once and reused by both queries below, so the
                // consolidation table and the documents table cover the same documents.
                var contasAPagarFiltradas = sql.GetWhere();

                sql = new SqlQueryBuilder();
                //Busca os documentos consolidados para cada documento que será considerado.
                var tabelaDados2 = new TabelaTemporaria();
                if (_input.DataReferencia != _dataAtual)
                {
                    // Per document, only acts with RTIPO 2439 and RESTORNO 7 count.
                    // DTGERADOCONSOLID keeps the earliest date when RDOCDEORIGEM is 9, and
                    // DTCONSOLIDADO keeps the latest date when the forecast situation is 2.
                    sql.AddSelect("SELECT A.RCONTA, COUNT(1) QTDCONSOLID, (CASE WHEN CP.RDOCDEORIGEM = 9 THEN MIN(B.DATA) ELSE NULL END) DTGERADOCONSOLID, ", false)
                        .AddSelect("(CASE WHEN CP.SITUACAOPREVISAO = 2 THEN MAX(B.DATA) ELSE NULL END) AS DTCONSOLIDADO ", false)
                        .AddFrom("FROM ACAOFINANCEIRA A (NOLOCK) ", false)
                        .AddFrom(" JOIN ATOFINANCEIRO B (NOLOCK) ON A.RATOFINANCEIRO = B.OID ", false)
                        .AddFrom(" JOIN CONTAAPAGAR_R CP (NOLOCK) ON A.RCONTA = CP.OID ", false)
                        .AddWhere(contasAPagarFiltradas, false)
                        .AddWhere("AND B.RTIPO = 2439 AND B.RESTORNO = 7 ", false)
                        .AddGroupBy("GROUP BY A.RCONTA, CP.SITUACAOPREVISAO, CP.RDOCDEORIGEM ", false);
                    tabelaDados2.CriarTabelaViaSelect("SaldoFornecedor2", sql.Texto, _dbContext, sql.ParametrosSql);
                }

                var tabelaDados1 = new TabelaTemporaria();
                // Clears the builder so the second query does not inherit the first one's clauses.
                sql.Limpar();
                sql.AddSelect("SELECT CP.OID, CP.RTPO, CP.RDESTINATARIO ", false)
                    .AddFrom("FROM CONTAAPAGAR_R CP (NOLOCK) ", false)
                    .AddWhere(contasAPagarFiltradas, false);
                // Nome is set only when the consolidation table was created, that is, for a
                // reference date other than today.
                if (tabelaDados2.Nome != null)
                {
                    sql.AddSelect(", TMP3.DTCONSOLIDADO AS DATACONSOLIDACAO", true)
                        .AddFrom($" LEFT JOIN {tabelaDados2.Nome} TMP3 ON CP.OID = TMP3.RCONTA ", false)
                        .AddWhere($"AND(TMP3.DTGERADOCONSOLID IS NULL OR TMP3.DTGERADOCONSOLID < {DataReferenciaMaisUmDiaStr}) ");
                }
                else
                {
                    // A NULL column keeps the table shape the same on both paths, since the main
                    // query always reads TMP1.DATACONSOLIDACAO.
                    sql.AddSelect(", NULL AS DATACONSOLIDACAO", true);
                }
                tabelaDados1.CriarTabelaViaSelect("SaldoFornecedor1", sql.Texto, _dbContext, sql.ParametrosSql);
                // The consolidation table is only needed to build the documents table, so it is
                // dropped right after.
                tabelaDados2.ExcluirTabela();
                return tabelaDados1;
            }
        }

        /// <summary>
        /// One row per document that has matching payments. VALORACUMULADO sums only payments
        /// before the day after the reference date, so a document paid only later gets 0.
        /// DTULTIMOMOV takes the latest movement regardless of the reference date.
        /// </summary>
        private TabelaTemporaria CriarTemporariaBaixas(TabelaTemporaria tabelaDocumentos)
        {
            TabelaTemporaria tabelaDados3 = new TabelaTemporaria();
            SqlQueryBuilder sql = new SqlQueryBuilder();
            var dataReferenciaMaisUmDia = _input.DataReferencia!.Value.AddDays(1);
            var dataReferenciaMaisUmDiaStr = SqlHelper.FormatarDataSql(dataReferenciaMaisUmDia);
            /*
             * Somente considerar baixas até a data referência informada.
			 * 23724 Estorno de baixa de bens
             */
            sql.AddSelect($"SELECT A.RCONTA, SUM(CASE WHEN ATO.DATA < {dataReferenciaMaisUmDiaStr} THEN P.VALOR ELSE 0 END) AS VALORACUMULADO, ", false)
                .AddSelect($"MAX(CASE WHEN ATO.DATA < {dataReferenciaMaisUmDiaStr} AND ATO.RTIPO IN ( 2372, 23724 ) THEN ATO.DATA ELSE NULL END) AS ULTIMABAIXAPARCIAL, ", false)
                .AddSelect("MAX(ATO.DATA) DTULTIMOMOV ", false)
                .AddFrom($"FROM {tabelaDocumentos.Nome} TCONTA ", false)
                .AddFrom(" JOIN ACAOFINANCEIRA A (NOLOCK) ON TCONTA.OID = A.RCONTA", false)
                .AddFrom(" JOIN PAGAMENTO P (NOLOCK) ON A.OID = P.RACAOFINANCEIRA", false)
                .AddFrom(" JOIN ATOFINANCEIRO ATO (NOLOCK) ON A.RATOFINANCEIRO = ATO.OID", false)
                .AddWhere("WHERE P.OID > 7", false)
                .AddWhere("AND ATO.RTIPO IN ( 2372, 23724, 2407, 2399, 2405, 37775 ) ", false)
                .AddWhere("AND ATO.RESTORNO = 7", false)
                .AddWhere("AND P.RTIPO IN ( 2385, 2386 ) ", false)
                .AddGroupBy("GROUP BY A.RCONTA ", false);
            tabelaDados3.CriarTabelaViaSelect("SaldoFornecedor3", sql.Texto, _dbContext, sql.ParametrosSql);
            return tabelaDados3;
        }

        /// <summary>
        /// Keeps, for each document, the earliest change to status 24182, 24172 or 24187 made on or
        /// after the day after the reference date. ROW_NUMBER ordered by MUDANCA and the ORDEM = 1
        /// filter leave at most one row per document.
        /// </summary>
        private TabelaTemporaria CriarTemporariaSituacaoPrevisao(TabelaTemporaria tabelaDocumentos)
        {
            TabelaTemporaria tabelaDados4 = new TabelaTemporaria();
            var dataReferenciaMaisUmDiaStr = SqlHelper.FormatarDataSql(_input.DataReferencia!.Value.AddDays(1));
            SqlQueryBuilder sql = new SqlQueryBuilder();
            sql.AddSelect("SELECT T.OID, T.RSTATUS SITUACAOANTERIOR ", false)
                .AddFrom("FROM (SELECT A.OID, B.RSTATUS, ROW_NUMBER() OVER (PARTITION BY A.OID ORDER BY B.MUDANCA) AS ORDEM ", false)
                .AddFrom($"   FROM {tabelaDocumentos.Nome} A", false)
                .AddFrom("    JOIN STATUSDOITEM B (NOLOCK) ON A.OID = B.RITEM ", false)
                .AddFrom("   WHERE B.RSTATUS IN ( 24182, 24172, 24187 )", false)
                .AddFrom($"   AND B.MUDANCA >= {dataReferenciaMaisUmDiaStr} ) T", false)
                .AddWhere("WHERE T.ORDEM = 1 ", false);

            tabelaDados4.CriarTabelaViaSelect("SaldoFornecedor4", sql.Texto, _dbContext, sql.ParametrosSql);
            return tabelaDados4;
        }

        /// <summary>
        /// Loads all charges of the selected documents with their category parent, document-type
        /// treatment and last partial payment. It then groups them by document, so _BuscarNoBanco
        /// can fetch a document's charges by its OID.
        /// </summary>
        private ILookup<int, EncargoContaAReceber> BuscarEncargosPrevistos(TabelaTemporaria tabelaDocumentos, TabelaTemporaria tabelaCreditos)
        {
            List<EncargoContaAReceber> encargos = null!;
            SqlTextBuilder sqlSelect = new();
            sqlSelect.Adicionar("SELECT TMP.OID OidContaReceber, E.VALOR ValorEncargo, E.INCIDENCIA IncidenciaDesconto, T.RTRATAMENTO OidTratamento,")
                .Adicionar("C.RSUPER OidSuperCategoria, E.RTIPO OidTipo, TCRED.ULTIMABAIXAPARCIAL UltimaBaixaParcial ")
                .Adicionar($"FROM {tabelaDocumentos.Nome} TMP")
                .Adicionar(" JOIN ENCARGO E (NOLOCK) ON E.RITEM = TMP.OID")
                .Adicionar(" JOIN CATEGORIA C (NOLOCK) ON C.OID = E.RTIPO")
                .Adicionar(" JOIN TIPODEDOCUMENTO T (NOLOCK) ON T.OID = E.RTIPO")
                .Adicionar($" LEFT JOIN {tabelaCreditos.Nome} TCRED ON TCRED.RCONTA = TMP.OID")
                .Adicionar("ORDER BY TMP.OID");
            encargos = sqlSelect.BuscarDados<EncargoContaAReceber>(_dbContext);
            var lookup = encargos.ToLookup(r => r.OidContaReceber);
            return lookup;
        }

    }

}
