/*
 * Builds a per-document list of open client receivable balances as of a reference date. Executar
 * stores the input, the context and the database date, validates the input, then runs
 * _BuscarNoBanco. That method stages temporary tables for the filtered documents, their
 * settlements up to the reference date and, only for a past reference date, the first later status
 * change. A main query joins them to the receivables, and a per-row rule chain decides which rows
 * become output items. When charges and discounts are requested, each item's value is adjusted
 * charge by charge.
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

namespace Enterprise.UseCases.Financeiro.Receber;

// Caso de Uso para a Consulta Saldos de Clientes
//
// Existem três tipos de situações que iremos mostrar na consulta
// mas devemos atentar de forma de ja fazer a consolidação de acordo
// com a situação do documento atual, pois um documento pode estar
// em atraso mas realmente ele está em dia pois existe uma baixa parcial mensurada.
// pode dizer que o documento esta em atraso porem está em um borderô sendo produzido.

// 2718 - Baixa Manual de Contas a Receber
// 23744 - Baixa por Cartão de Crédito
// 2721 - Borderô de Desconto
// 2720 - Borderô de Recebimento
// 2722 - Devolução de Borderô
// 2719 - Baixa por Agendamento

public class ConsultarSaldosDeClientes
{
    private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;
    protected EnterpriseDBContext _dbContext;
    protected ConsultarSaldosDeClientesInput _input;
    protected DateTime _dataAtual;
    /// <summary>
    /// Wraps ExecutarSQL.ObterNome through Memoize. It is called for each output row whose
    /// situation is shown by name rather than by forecast description.
    /// </summary>
    private Func<int, EnterpriseDBContext, string> _ObterNome = new Memoize<int, EnterpriseDBContext, string>((oid, dbContext) => ExecutarSQL.ObterNome(oid, dbContext))._();

    public ConsultarSaldosDeClientes(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
    {
        _autorizacaoUsuario = autorizacaoUsuarioServices;
    }

    /// <summary>
    /// The fields are assigned before validation runs, so each call overwrites the state of the
    /// previous one. _dataAtual is truncated to the day so it can be compared to DataReferencia by
    /// plain equality.
    /// </summary>
    public ResultadoOperacao<List<ConsultarSaldosDeClientesOutput>> Executar(ConsultarSaldosDeClientesInput input, EnterpriseDBContext dbContext)
    {
        _input = input;
        _dbContext = dbContext;
        _dataAtual = new ObterDataHoraBD().Executar(_dbContext).Truncar();

        return ExecutarParaObterResultadoOperacao.Executar(input, _ => _ExecutarValidacoes(input, dbContext),
                                                        _ =>  _BuscarNoBanco());
    }


    /// <summary>
    /// Truncation runs only when input is not null, because every date field is dereferenced. The
    /// access check uses input?.FilialCodigo so a null input reaches the pipeline without throwing
    /// there.
    /// </summary>
    private ResultadoValidacao<bool> _ExecutarValidacoes(ConsultarSaldosDeClientesInput input, EnterpriseDBContext dbContext)
    {
        if (input != null)
        {
            // All dates become whole days, so the equality DataReferencia == _dataAtual and the
            // next-day upper bound built from DataReferencia work on days, not times.
            input.DataReferencia = input.DataReferencia.Truncar();
            input.EmissaoInicial = input.EmissaoInicial.Truncar();
            input.EmissaoFinal = input.EmissaoFinal.Truncar();
            input.VencimentoInicial = input.VencimentoInicial.Truncar();
            input.VencimentoFinal = input.VencimentoFinal.Truncar();
        }

        return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialCodigo))
                .Adicionar(_ => Validadores.ValidarPeriodo(input.EmissaoInicial, input.EmissaoFinal), "Emissão Inicial não pode ser maior que Emissão Final.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input.VencimentoInicial, input.VencimentoFinal), "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Executar();
    }

    /// <summary>
    /// Depends on _input, _dbContext and _dataAtual having been set by Executar. It does not read
    /// them any other way.
    /// </summary>
    public List<ConsultarSaldosDeClientesOutput> _BuscarNoBanco()
    {
        if (!_input.DataReferencia.PossuiValor())
        {
            // With no reference date, today's database date is used. That makes every later
            // "reference date is today" branch true and skips the previous-status table.
            _input.DataReferencia = _dataAtual;
        }

        // The order matters: the settlements and status tables are built from the documents table.
        // For today's date tmpSituacao is null, which a using statement accepts without disposing
        // anything.
        using (var tmpDocumentos = CriarTemporariaDocumentos())
        using (var tmpBaixas = CriarTemporariaBaixas(tmpDocumentos))
        using (var tmpSituacao = (_input.DataReferencia == _dataAtual) ? null : CriarTemporariaSituacaoPrevisao(tmpDocumentos))
        {
            // Midnight of the day after the reference day, so a comparison with "<" includes every
            // time on the reference day. For reference day D the bound is D+1 at 00:00, and a
            // settlement at 23:59 on D still counts.
            var dataReferenciaComHora = _input.DataReferencia.Value.AddDays(1);

            // Stays null when charges are not requested. It is only indexed under the same flag
            // further down.
            var encargosPrevistos = _input.ConsiderarEncargosDescontos ? BuscarEncargosPrevistos(tmpDocumentos, tmpBaixas) : null;

            var sql = new SqlQueryBuilder();
            // Rows are kept only when the absolute original value exceeds the absolute accumulated
            // settlements, with ISNULL treating no settlements as zero, so fully settled documents
            // drop out. With MostrarTpODocumentoDeOrigem the TpO comes from TMP1.RTPO, already
            // resolved from the origin document.
            sql.AddSelect("SELECT CR.OID, CR.CODIGO, CR.EMISSAO, CR.VENCIMENTO, ", false)
                .AddSelect("CR.VALORNAMOEDA1, CR.CREDITOACUMULADO, CR.RDESTINATARIO, CR.REMITENTE, ", false)
                .AddSelect("T2.NOME AS CLIENTE, CR.PAGAMENTO, CR.RSITUACAO, CR.SITUACAOPREVISAO, ", false)
                .AddSelect("TCRED.VALORACUMULADO, TMP1.DATACONSOLIDACAO, TCRED.DTULTIMOMOV, ", false)
                .AddSelect("F.NOME AS FILIAL, F.FILIAL AS CODFILIAL, CR.RDOCDEORIGEM, CR.RTIPO, TPO.NOME NOMETPO ", false)
                .AddFrom("FROM CONTAARECEBER_R CR (NOLOCK) ", false)
                .AddFrom($" JOIN {tmpDocumentos.Nome} TMP1 ON CR.OID = TMP1.OID ", false)
                .AddFrom(" JOIN PESSOA_R T2 (NOLOCK) ON CR.RDESTINATARIO = T2.OID ", false)
                .AddFrom(" JOIN FILIALCAD F (NOLOCK) ON CR.REMITENTE = F.OID ", false)
                .AddFrom(_input.MostrarTpODocumentoDeOrigem ? " JOIN TPO_R TPO (NOLOCK) ON TMP1.RTPO = TPO.OID " : " JOIN TPO_R TPO (NOLOCK) ON CR.RTPO = TPO.OID", false)
                .AddFrom($" LEFT JOIN {tmpBaixas.Nome} TCRED ON CR.OID = TCRED.RCONTA ", false)
                .AddWhere("WHERE 1=1 AND CR.SITUACAOPREVISAO > -1 ", false)
                .AddWhere("AND ABS(CR.VALORNAMOEDA1) > ISNULL(ABS(TCRED.VALORACUMULADO),0)", false)
                .AddOrderBy("ORDER BY CLIENTE, CR.RDESTINATARIO, CR.EMISSAO, CR.CODIGO ", false);

            if (tmpSituacao != null)
            {
                // SITUACAOANTERIOR exists only when this table was created. The read in the loop
                // checks the same tmpSituacao condition, so it never asks for a missing column.
                sql.AddFrom($" LEFT JOIN {tmpSituacao.Nome} TMP2 ON CR.OID = TMP2.OID ", false)
                    .AddSelect(", TMP2.SITUACAOANTERIOR", true);
            }

            // Created once and reused for every row and charge.
            var obterProximoDiaUtil = new ObterProximoDiaUtil();
            var calcularDiasAtraso = new CalcularDiasAtraso();
            var calcularEncargoDescontoPrevisto = new CalcularEncargoDescontoPrevisto();
            var resultado = new List<ConsultarSaldosDeClientesOutput>();

            using (var dtr = sql.BuscarDadosDataReaderMU(_dbContext))
            {
                while (dtr.Read())
                {
                    // Starts as included. Each rule below may flip it, and later rules can
                    // override earlier ones, so their order decides the outcome.
                    var filtroOK = true;
                    var situacaoPrevisao = dtr.GetValue<double>("SITUACAOPREVISAO").ToInt32();
                    // Without the previous-status table this is 0, which lets the EmAtraso rule
                    // below exclude overdue rows.
                    var situacaoAnteriorPrevisao = (tmpSituacao is not null) ? dtr.GetValue<int>("SITUACAOANTERIOR") : 0;
                    var dataConsolidacao = dtr.GetNullableValue<DateTime>("DATACONSOLIDACAO");

                    // -1 = Documento sem previsão, 0 = Não analizado pelo Job, 1 = Atrasado, 2 = Em dia
                    if (situacaoAnteriorPrevisao == 24172)
                    {
                        // A previous status of 24172 excludes the row, though the note rule below
                        // can still bring it back.
                        filtroOK = false;
                    }
                    else if (situacaoPrevisao == (int)Enterprise.Models.ContaAReceberSituacaoPrevisao.EmAtraso && situacaoAnteriorPrevisao <= 0)
                    {
                        // An overdue row with no recorded later status is excluded. Zero or below
                        // covers the default 0 used when the reference date is today.
                        filtroOK = false;
                    }

                    // Only rescues a row that is already excluded, when the flag is on and
                    // RDOCDEORIGEM is above 9. For example, an excluded row with RDOCDEORIGEM 10
                    // is restored, while one with 9 stays out.
                    var filtrarPorNota = (!filtroOK && _input.ConsiderarDocumentosPrevistosComNota == true) && (dtr.GetValue<int>("RDOCDEORIGEM") > 9);

                    if (filtrarPorNota)
                    {
                        filtroOK = true;
                    }

                    // Consolidação não realizada = Não está previsto
                    if ((dataConsolidacao != null) && !(dataConsolidacao >= dataReferenciaComHora))
                    {
                        // A consolidation on or before the reference day excludes the row even
                        // after the note rescue. DATACONSOLIDACAO is only filled for a past
                        // reference date, so for today this rule never fires.
                        filtroOK = false;
                    }
                    else if (!_input.MostrarSituacaoAtualDocumento && filtroOK && situacaoPrevisao == (int)Enterprise.Models.ContaAReceberSituacaoPrevisao.EmDia)
                    {
                        // Being an else-if, the relabel happens only when the consolidation rule
                        // did not exclude the row. It keeps the EmDia branch further down from
                        // matching when the current situation is not shown.
                        situacaoPrevisao = (int)Enterprise.Models.ContaAReceberSituacaoPrevisao.EmPrevisao;
                    }

                    if (_input.DataReferencia == _dataAtual && filtroOK)
                    {
                        // Applies only for today's date. The row is excluded when its forecast is
                        // below EmPrevisao and it was not rescued by the note rule, when its
                        // status is 2346, or when it is 2348 and cancelled documents are to be
                        // ignored.
                        var situacao = dtr.GetValue<int>("RSITUACAO");

                        if ((situacaoPrevisao < (int)ContaAReceberSituacaoPrevisao.EmPrevisao && !filtrarPorNota)
                            || situacao == 2346
                            || (situacao == 2348 && _input.DesconsiderarDocumentosCancelados))
                        {
                            filtroOK = false;
                        }
                    }

                    if (filtroOK)
                    {
                        // Valor is the original value minus accumulated settlements, rounded to 2
                        // places. For 1000.00 original and 250.50 settled it gives 749.50.
                        var item = new ConsultarSaldosDeClientesOutput
                        {
                            DocumentoOid = dtr.GetValue<int>("OID"),
                            Documento = dtr.GetString("CODIGO")?.TrimEnd(),
                            ClienteOid = dtr.GetValue<int>("RDESTINATARIO"),
                            Cliente = dtr.GetString("CLIENTE")?.TrimEnd(),
                            Filial = dtr.GetString("FILIAL")?.TrimEnd(),
                            TpO = dtr.GetString("NOMETPO")?.TrimEnd(),
                            FilialCodigo = dtr.GetString("CODFILIAL")?.TrimEnd(),
                            Emissao = dtr.GetValue<DateTime>("EMISSAO"),
                            Vencimento = dtr.GetNullableValue<DateTime>("VENCIMENTO"),
                            Valor = (dtr.GetValue<decimal>("VALORNAMOEDA1") - dtr.GetValue<decimal>("VALORACUMULADO")).Arredondar(2)
                        };

                        // Read again because the earlier variable only lives inside the today-only
                        // block.
                        var situacao = dtr.GetValue<int>("RSITUACAO");

                        if (_input.MostrarSituacaoAtualDocumento)
                        {
                            // The payment date is preferred. When it is missing and the status is
                            // not 2347, the date of the latest settlement movement is used.
                            item.DataSituacao = dtr.GetNullableValue<DateTime>("PAGAMENTO");

                            if (item.DataSituacao == null && situacao != 2347)
                            {
                                item.DataSituacao = dtr.GetNullableValue<DateTime>("DTULTIMOMOV");
                            }
                        }
                        else
                        {
                            // Without the current situation, no date is shown and the status is
                            // forced to 2347, so every such row gets the name looked up for 2347.
                            item.DataSituacao = null;

                            if (situacao != 2347)
                            {
                                situacao = 2347;
                            }
                        }

                        if (situacaoPrevisao == (int)Enterprise.Models.ContaAReceberSituacaoPrevisao.EmDia && _input.MostrarSituacaoAtualDocumento)
                        {
                            // Traz a Data da Consolidação como referência, a consolidação sempre tem a última parcela baixada como finalização
                            item.DataSituacao = dataConsolidacao;
                            // Only reached for EmDia rows with the current situation shown. The
                            // description comes from the forecast situation instead of the status
                            // name.
                            item.Situacao = ContaAReceber.ObterDescricaoSituacaoPrevisao(situacaoPrevisao);
                        }
                        else
                        {
                            item.Situacao = _ObterNome(situacao, _dbContext);
                        }

                        var tipoDocumento = dtr.GetValue<int>("RTIPO");
                        // REMITENTE is the branch joined to FILIALCAD. It is passed as the branch
                        // for the business-day and charge calculations.
                        var fonteReceitaEncargo = dtr.GetValue<int>("REMITENTE");

                        // Documents of type 23669 keep their balance unadjusted. Indexing an
                        // ILookup with a missing key yields an empty sequence, so documents
                        // without charges simply skip the loop.
                        if (_input.ConsiderarEncargosDescontos && tipoDocumento != 23669)
                        {
                            var encargos = encargosPrevistos[item.DocumentoOid];
                            var vencimentoBase = item.Vencimento;

                            if (encargos != null && encargos.Count() > 0)
                            {
                                // The due date moves to the branch's next business day only when
                                // there is at least one charge. Otherwise vencimentoBase is never
                                // read.
                                vencimentoBase = obterProximoDiaUtil.Executar(new ObterProximoDiaUtil.Input
                                {
                                    Data = item.Vencimento.Value,
                                    FilialOid = fonteReceitaEncargo,
                                    ContaReceber = true
                                }, _dbContext).RBang().DiaUtil;
                            }

                            foreach (var encargo in encargos)
                            {
                                // ValorBase takes the current item.Valor, which each earlier
                                // charge has already changed. Each charge is therefore computed on
                                // the balance left by the charges before it.
                                var calcularEncargo = new CalcularEncargoDescontoPrevistoInput
                                {
                                    OidSuperCategoria = encargo.OidSuperCategoria,
                                    ValorBase = item.Valor,
                                    ValorEncargo = encargo.ValorEncargo,
                                    OidTratamento = encargo.OidTratamento,
                                    IncidenciaDesconto = encargo.IncidenciaDesconto,
                                    Vencimento = vencimentoBase.Value,
                                    Pagamento = _input.DataReferencia.Value,
                                    OidFilial = fonteReceitaEncargo,
                                    UltimaBaixaParcial = (encargo.UltimaBaixaParcial > _input.DataReferencia.Value) ? null : encargo.UltimaBaixaParcial
                                };

                                var resultadoCalculado = calcularEncargoDescontoPrevisto.Executar(calcularEncargo, _dbContext).RBang();

                                // Discounts reduce the balance. Every other result, whether notary
                                // costs, fee or plain charge, adds its calculated value.
                                if (resultadoCalculado.Desconto == true)
                                {
                                    item.Valor -= resultadoCalculado.ValorCalculado;
                                }
                                else if (resultadoCalculado.CustasCartorio)
                                {
                                    item.Valor += resultadoCalculado.ValorCalculado;

                                }
                                else if (resultadoCalculado.Tarifa)
                                {
                                    item.Valor += resultadoCalculado.ValorCalculado;
                                }
                                else
                                {
                                    item.Valor += resultadoCalculado.ValorCalculado;
                                }
                            }
                        }

                        resultado.Add(item);
                    }
                }

                return resultado;
            }
        }
    }

    /// <summary>
    /// The WHERE text is built once and shared by the consolidation and document queries. The
    /// FiltroIn objects are disposed when the method returns, after both tables exist.
    /// </summary>
    private TabelaTemporaria CriarTemporariaDocumentos()
    {
        int[] filiaisAutorizadas = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(_input.FilialCodigo);
        var dataReferenciaComHora = SqlHelper.FormatarDataSql(_input.DataReferencia.Value.AddDays(1));

        var sqlFiltrosDocumento = new SqlQueryBuilder(true);

        using var filtroCliente = new FiltroIn<int[]>(_input.ClienteOid, _dbContext);
        using var filtroFonteReceita = new FiltroIn<int[]>(_input.FonteReceitaId, _dbContext);
        using var filtroTpO = new FiltroIn<int[]>(_input.TpOOid, _dbContext);

        sqlFiltrosDocumento.AddWhereCondicaoPeriodo("CR.EMISSAO", _input.EmissaoInicial, _input.EmissaoFinal, false, true);
        sqlFiltrosDocumento.AddWhereCondicaoPeriodo("CR.VENCIMENTO", _input.VencimentoInicial, _input.VencimentoFinal, false, true);
        // Documents issued after the reference date are left out.
        sqlFiltrosDocumento.AddWhereCondicao("CR.EMISSAO", _input.DataReferencia, "<=", false, true);
        sqlFiltrosDocumento.AddWhereCondicao("CR.REMITENTE", filiaisAutorizadas, "=", false);
        sqlFiltrosDocumento.AddWhereCondicao("CR.RDESTINATARIO", filtroCliente, false);
        sqlFiltrosDocumento.AddWhereCondicao("CR.RTIPODECOBRANCA", _input.TipoCobrancaOid, "=", false);
        sqlFiltrosDocumento.AddWhereCondicao("CR.RTIPO", _input.TipoDocumentoOid, "=", false);
        sqlFiltrosDocumento.AddWhereCondicao("CR.RTPO", filtroTpO, false);
        sqlFiltrosDocumento.AddWhereCondicao("CR.TWIDFONTERECEITA", filtroFonteReceita, false);

        if (_input.DesconsiderarDocumentosCancelados)
        {
            // Statuses 2346 and 2401 are kept only when PAGAMENTO falls after the reference day,
            // since the bound is the next midnight. The two branches differ only in accepting
            // 2348.
            sqlFiltrosDocumento.AddWhereAnd("( CR.RSITUACAO IN ( 2347, 2371, 2417, 40762 ) OR ( CR.RSITUACAO IN (2346, 2401) AND CR.PAGAMENTO >= " + dataReferenciaComHora + " ) )", false);
        }
        else
        {
            sqlFiltrosDocumento.AddWhereAnd("( CR.RSITUACAO IN ( 2347, 2371, 2417, 40762, 2348 ) OR ( CR.RSITUACAO IN (2346, 2401) AND CR.PAGAMENTO >= " + dataReferenciaComHora + " ) )", false);
        }

        // Stricter than the main query's check of greater than -1, so forecast values 0 and below
        // never reach the documents table.
        sqlFiltrosDocumento.AddWhereAnd("CR.SITUACAOPREVISAO > 0 ", false);

        if (_input.DataReferencia == _dataAtual)
        {
            // For today's date, forecast situation 2 is excluded at this stage.
            sqlFiltrosDocumento.AddWhereAnd("CR.SITUACAOPREVISAO != 2 ", false);
        }

        if (_input.DesconsiderarDocumentosDescontadosEmBordero)
        {
            // This condition uses alias BO, so every query that reuses filtros must join
            // BORDEROARECEBER_R as BO under the same flag, as both queries below do.
            sqlFiltrosDocumento.AddWhereAnd("NOT ( BO.RTIPODECOBRANCA IN (2483, 2484, 2486, 38021) AND BO.CRIADOEM < " + dataReferenciaComHora + " ) ", false);
        }

        var filtros = sqlFiltrosDocumento.GetWhere();

        var sqlConsolidados = new SqlQueryBuilder();
        var tmpConsolidados = new TabelaTemporaria();

        // Only for a past reference date. For each account it counts acts of type 2720 with
        // RESTORNO 7. It records the earliest date only for RDOCDEORIGEM 9, and the latest only
        // for forecast situation 2.
        if (_input.DataReferencia != _dataAtual)
        {
            sqlConsolidados.AddSelect("SELECT A.RCONTA, COUNT(1) QTDCONSOLID, (CASE WHEN CR.RDOCDEORIGEM = 9 THEN MIN(B.DATA) ELSE NULL END) DTGERADOCONSOLID, ", false)
                .AddSelect("(CASE WHEN CR.SITUACAOPREVISAO = 2 THEN MAX(B.DATA) ELSE NULL END) AS DTCONSOLIDADO ", false)

                .AddFrom("FROM ACAOFINANCEIRA A (NOLOCK) ", false)
                .AddFrom(" JOIN ATOFINANCEIRO B (NOLOCK) ON A.RATOFINANCEIRO = B.OID ", false)
                .AddFrom(" JOIN CONTAARECEBER_R (NOLOCK) CR ON A.RCONTA = CR.OID ", false)

                .AddWhere(filtros, false)
                .AddWhere("AND B.RTIPO = 2720 AND B.RESTORNO = 7 ", false)

                .AddGroupBy("GROUP BY A.RCONTA, CR.SITUACAOPREVISAO, CR.RDOCDEORIGEM ", false);

            if (_input.DesconsiderarDocumentosDescontadosEmBordero)
            {
                sqlConsolidados.AddFrom(" LEFT JOIN BORDEROARECEBER_R BO (NOLOCK) ON BO.OID = CR.RBORDEROARECEBER", false);
            }

            tmpConsolidados.CriarTabelaViaSelect("SaldoCliente2", sqlConsolidados.Texto, _dbContext, sqlConsolidados.ParametrosSql);
        }

        // This table supplies OID, REMITENTE, RTPO and DATACONSOLIDACAO. The main query and the
        // other temporary tables read these columns.
        var tmpDocumentos = new TabelaTemporaria();
        var sqlDocumentos = new SqlQueryBuilder();

        sqlDocumentos.AddSelect("SELECT CR.OID, CR.REMITENTE", false);
        sqlDocumentos.AddFrom("FROM CONTAARECEBER_R CR (NOLOCK) ", false);

        sqlDocumentos.AddWhere(filtros, false);

        if (_input.MostrarTpODocumentoDeOrigem)
        {
            // When the origin document id is above 9, its TpO is used; otherwise the document's
            // own. The inner join drops documents with no matching TpO.
            sqlDocumentos.AddSelect(", TPO.OID RTPO", true)
                .AddFrom(" LEFT JOIN DOCDEORIGEM_R DO (NOLOCK) ON DO.OID = CR.RDOCDEORIGEM", false)
                .AddFrom(" JOIN TPO_R TPO (NOLOCK) ON TPO.OID = (CASE WHEN DO.OID > 9 THEN DO.RTPO ELSE CR.RTPO END)", false);
        }
        else
        {
            sqlDocumentos.AddSelect(", CR.RTPO", true);
        }

        if (_input.DesconsiderarDocumentosDescontadosEmBordero)
        {
            sqlDocumentos.AddFrom(" LEFT JOIN BORDEROARECEBER_R BO (NOLOCK) ON BO.OID = CR.RBORDEROARECEBER ", false);
        }

        // A non-null name means the consolidation table was created, which happens only for a past
        // date. Documents whose consolidation was generated on or before the reference day are
        // removed.
        if (tmpConsolidados.Nome != null)
        {
            sqlDocumentos.AddSelect(", TMP3.DTCONSOLIDADO AS DATACONSOLIDACAO", true)
                .AddFrom($" LEFT JOIN {tmpConsolidados.Nome} TMP3 ON CR.OID = TMP3.RCONTA ", false)
                .AddWhere($"AND(TMP3.DTGERADOCONSOLID IS NULL OR TMP3.DTGERADOCONSOLID < {dataReferenciaComHora}) ", false);
        }
        else
        {
            // Keeps TMP1.DATACONSOLIDACAO present for the main query when no consolidation table
            // exists.
            sqlDocumentos.AddSelect(", NULL AS DATACONSOLIDACAO", true); // Será utilizado no campo para não gerar excessão
        }

        tmpDocumentos.CriarTabelaViaSelect("SaldoCliente1", sqlDocumentos.Texto, _dbContext, sqlDocumentos.ParametrosSql);

        // The consolidation table is only needed to build the documents table, so it is dropped
        // here. The call runs whether or not it was created.
        tmpConsolidados.ExcluirTabela();

        return tmpDocumentos;
    }

    /// <summary>
    /// For each document it sums payment values of acts dated before the next-day bound. It keeps
    /// the latest act of type 2718 or 23744 before that bound, and the latest act of any listed
    /// type regardless of date. For payments of 100 on D-3 and 50 on D+2 with reference D,
    /// VALORACUMULADO is 100 and DTULTIMOMOV is D+2. Documents with no matching payment get no row.
    /// </summary>
    private TabelaTemporaria CriarTemporariaBaixas(TabelaTemporaria tabelaDocumentos)
    {
        var temporaria = new TabelaTemporaria();
        var sql = new SqlQueryBuilder();
        var dataReferenciaComHora = SqlHelper.FormatarDataSql(_input.DataReferencia.Value.AddDays(1));

        sql.AddSelect("SELECT A.RCONTA, SUM(CASE WHEN ATO.DATA < " + dataReferenciaComHora + " THEN P.VALOR ELSE 0 END) AS VALORACUMULADO, ", false)
            .AddSelect("MAX(CASE WHEN ATO.DATA < " + dataReferenciaComHora + " AND ATO.RTIPO IN ( 2718, 23744 ) THEN ATO.DATA ELSE NULL END) AS ULTIMABAIXAPARCIAL, ", false)
            .AddSelect("MAX(ATO.DATA) DTULTIMOMOV ", false)

            .AddFrom("FROM " + tabelaDocumentos.Nome + " TCONTA ", false)
            .AddFrom(" JOIN ACAOFINANCEIRA A (NOLOCK) ON TCONTA.OID = A.RCONTA", false)
            .AddFrom(" JOIN PAGAMENTO P (NOLOCK) ON A.OID = P.RACAOFINANCEIRA", false)
            .AddFrom(" JOIN ATOFINANCEIRO ATO (NOLOCK) ON A.RATOFINANCEIRO = ATO.OID", false)

            .AddWhere("WHERE P.OID > 7", false)
            .AddWhere("AND ATO.RTIPO IN ( 2718, 23744, 2721, 2722, 2719, 37776 ) ", false)
            .AddWhere("AND ATO.RESTORNO = 7", false)
            .AddWhere("AND P.RTIPO IN ( 2977, 2976, 36917 ) ", false)

            .AddGroupBy("GROUP BY A.RCONTA ", false);

        temporaria.CriarTabelaViaSelect("SaldoCliente3", sql.Texto, _dbContext, sql.ParametrosSql);

        return temporaria;
    }

    /// <summary>
    /// For each document, ROW_NUMBER ordered by MUDANCA keeps the earliest change to status 24182,
    /// 24172 or 24187 made on or after the day after the reference date. Documents with no such
    /// change have no row, so the LEFT JOIN yields nothing for them.
    /// </summary>
    private TabelaTemporaria CriarTemporariaSituacaoPrevisao(TabelaTemporaria tabelaDocumentos)
    {
        var temporaria = new TabelaTemporaria();
        var dataReferenciaComHora = SqlHelper.FormatarDataSql(_input.DataReferencia.Value.AddDays(1));

        var sql = new SqlQueryBuilder();
        sql.AddSelect("SELECT T.OID, T.RSTATUS SITUACAOANTERIOR ", false)
            .AddFrom("FROM (SELECT A.OID, B.RSTATUS, ROW_NUMBER() OVER (PARTITION BY A.OID ORDER BY B.MUDANCA) AS ORDEM ", false)
            .AddFrom("   FROM " + tabelaDocumentos.Nome + " A", false)
            .AddFrom("    JOIN STATUSDOITEM B (NOLOCK) ON A.OID = B.RITEM ", false)
            .AddFrom("   WHERE B.RSTATUS IN ( 24182, 24172, 24187 )", false)

            .AddFrom("   AND B.MUDANCA >= " + dataReferenciaComHora + " ) T", false)
            .AddWhere("WHERE T.ORDEM = 1 ", false);

        temporaria.CriarTabelaViaSelect("SaldoCliente4", sql.Texto, _dbContext, sql.ParametrosSql);

        return temporaria;
    }

    /// <summary>
    /// Returns one group per document, keyed by OidContaReceber. The column aliases match the
    /// property names of EncargoContaAReceber. UltimaBaixaParcial comes from the settlements table
    /// and is null when the document has no row there.
    /// </summary>
    private ILookup<int, EncargoContaAReceber> BuscarEncargosPrevistos(TabelaTemporaria tabelaDocumentos, TabelaTemporaria tabelaCreditos)
    {
        List<EncargoContaAReceber> encargosPrevistos = null;

        var sql = new SqlTextBuilder();
        sql.Adicionar("SELECT TMP.OID OidContaReceber, E.VALOR ValorEncargo, E.INCIDENCIA IncidenciaDesconto, T.RTRATAMENTO OidTratamento,")
            .Adicionar("C.RSUPER OidSuperCategoria, E.RTIPO OidTipo, TCRED.ULTIMABAIXAPARCIAL UltimaBaixaParcial ")
            .Adicionar("FROM " + tabelaDocumentos.Nome + " TMP")
            .Adicionar(" JOIN ENCARGO E (NOLOCK) ON E.RITEM = TMP.OID")
            .Adicionar(" JOIN CATEGORIA C (NOLOCK) ON C.OID = E.RTIPO")
            .Adicionar(" JOIN TIPODEDOCUMENTO T (NOLOCK) ON T.OID = E.RTIPO")
            .Adicionar(" LEFT JOIN " + tabelaCreditos.Nome + " TCRED ON TCRED.RCONTA = TMP.OID")
            .Adicionar("ORDER BY TMP.OID");

        encargosPrevistos = sql.BuscarDados<EncargoContaAReceber>(_dbContext);

        var acessoEfeito = encargosPrevistos.ToLookup(r => r.OidContaReceber);
        return acessoEfeito;
    }

    /// <summary>
    /// Holds one charge row of a document as loaded by BuscarEncargosPrevistos. The row loop reads
    /// it to build each charge calculation input.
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
    };
}
