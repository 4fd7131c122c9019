/*
 * Rebuilds the average cost of products listed in the online recalculation log, then runs the
 * daily closing for the closing date and, on the last day of a month, the monthly closing.
 * Executar reads the default company and the closing date from parameters and writes status 0 to
 * the control table. It clears the Rec_custo flags, then replays the affected invoices when log
 * rows are pending, or goes straight to the daily closing when none are. Replay resets each
 * product to its last closed snapshot and collects entry and exit invoices after the earliest
 * snapshot. It re-runs daily reprocessing between invoice days and sets each invoice's Rec_custo
 * flag in order, waiting for the trigger table to report it. Success paths record status 1,
 * failures status 2, each with a history row, and invoices the period check reports as unprocessed
 * are stored as rejections.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Microsoft.EntityFrameworkCore;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;

using Enterprise.Utils;

namespace Enterprise.UseCases.CustoMedio
{
    /// <summary>
    /// One instance carries its own log and its own wrapped parameter lookup, which Executar and
    /// the private steps below share.
    /// </summary>
    public class ReprocessarCustoMedio : IReprocessarCustoMedio
    {
        private readonly Log log = new Log(nameof(ReprocessarCustoMedio));

        /// <summary>
        /// Looks up the previous-day batch parameter for the company id in Item1, reading through
        /// the context in Item2. The two values travel as one tuple because the MemoizeOneArgument
        /// wrapper takes a single argument. Both _ObterDataEncerramento and
        /// TratarNotasAposMeiaNoite call this same function.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>
            _ObterParametroDiaAnteriorProcessamentoBatch = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>(input =>
            {
                var _input = new ObterParametroInput()
                {
                    NomeInterno = Parametros.NucleoComercial.Empresa.DIA_ANTERIOR_PARA_PROCESSAMENTO_EM_BATCH,
                    OidItem = input.Item1,
                };

                return new ObterParametros().Executar(_input, input.Item2, true);
            }).Memoize();

        /// <summary>
        /// Returns midnight of the database clock's day, or of the day before when the parameter
        /// value is "S". Example: with the database clock on day D, the result is D-1 at 00:00 for
        /// "S" and D at 00:00 otherwise. The same date is used for the control row, the invoice
        /// window and both closings.
        /// </summary>
        public DateTime _ObterDataEncerramento(int oidEmpresa, EnterpriseDBContext dbContext)
        {
            var diaAnteriorProcessamentoBatch = _ObterParametroDiaAnteriorProcessamentoBatch((oidEmpresa, dbContext));

            var dataHoraDBEncerramento = new ObterDataHoraBD().Executar(dbContext);

            // A failed lookup, a null result or a null value all fall back to "N", so the current
            // database day is used.
            return (diaAnteriorProcessamentoBatch.Resultado?.Valor ?? "N") == "S"
                ? dataHoraDBEncerramento.AddDays(-1).Date
                : dataHoraDBEncerramento.Date;
        }

        /// <summary>
        /// Entry point. On success it returns the codes of the reprocessed products, or an empty
        /// list when only the closing ran. Any exception is turned into an error result by the
        /// helper in the catch block, after the failure status has been recorded.
        /// </summary>
        public ResultadoOperacao<List<string>> Executar(
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IValidarPeriodoEncerramento validarPeriodoEncerramento)
        {
            try
            {
                // Sets a one-hour command timeout on this context. It then covers the raw SQL
                // below and the closing use cases, which receive the same context.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromHours(1));

                log.Info($"Executando reprocessamento custo médio.[Versão API: {ObterVersao._()} | Banco: {Env._("DB_NAME")}]");

                log.Info("ObterOidEmpresaPadrao");
                // Throws when the default company parameter is missing or blank, which sends the
                // run straight to the catch block.
                var oidEmpresa = _ObterOidEmpresaPadrao(dbContext);

                log.Info("ObterDataEncerramento");
                var dataEncerramento = _ObterDataEncerramento(oidEmpresa, dbContext);

                // Status 0 is saved right away, before any cost data changes, so the control row
                // for this closing date exists while the run is in progress.
                _GravarControleReprocessamentoCustoMedioOnline(dataEncerramento, 0, string.Empty, dbContext);

                // Every invoice starts from Rec_custo 0, so _DispararTriggerCustoMedioOnline can
                // later raise the flag to 1 one invoice at a time.
                _ResetarRecCusto(dbContext);

                log.Info("ObterLogsRecalculosCustoMedioOnline");
                var logsRecalculoCustoMedioOnline = _ObterLogsRecalculosCustoMedioOnline(dbContext);

                // With pending log rows the invoices are replayed before closing. With none, only
                // the general daily (and possibly monthly) closing runs, and the result list is
                // empty.
                var reprocessarCustoMedio = logsRecalculoCustoMedioOnline.Count > 0
                    ? _ReprocessarCustoMedio(logsRecalculoCustoMedioOnline, dataEncerramento, oidEmpresa, dbContext, transactionContext)
                    : _FazerEncerramentoDiarioGeral(new List<string>(), dataEncerramento, oidEmpresa, dbContext, transactionContext);

                log.Info("LocalizarNotasSemCalculoCustoMedioProcessado");
                // Runs after either branch has finished and saves its rejections on its own.
                _LocalizarNotasSemCalculoCustoMedioProcessado(dataEncerramento, dbContext, validarPeriodoEncerramento);

                // Both success paths set Resultado to a list, so the Count read inside LogSucesso
                // has a value.
                LogSucesso(reprocessarCustoMedio);

                return reprocessarCustoMedio;
            }
            catch (Exception erro)
            {
                // Recording status 2 repeats the company and date lookups, and these can fail
                // again, for example when the original error came from the missing company
                // parameter. That second failure is only logged, so the original error is still
                // the one returned.
                try
                {
                    var oidEmpresa = _ObterOidEmpresaPadrao(dbContext);
                    var dataEncerramento = _ObterDataEncerramento(oidEmpresa, dbContext);

                    _GravarControleReprocessamentoCustoMedioOnline(dataEncerramento, 2, erro.Message, dbContext);
                }
                catch (Exception erroGravacao)
                {
                    log.Error($"Não foi possível gravar a situação de erro do reprocessamento custo médio: {erroGravacao.Message} | Erro original: {erro.Message}");
                }

                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<List<string>>.Obter(erro);
            }
        }

        /// <summary>
        /// Upserts the single control row keyed by closing date, then appends a history row with
        /// the same status, message and database timestamp. SingleOrDefault throws if more than one
        /// control row shares the date. Status values used in this class: 0 while running, 1 on
        /// success, 2 on error.
        /// </summary>
        private void _GravarControleReprocessamentoCustoMedioOnline(DateTime dataEncerramento, int situacao, string mensagemErro, EnterpriseDBContext dbContext)
        {
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            var controleReprocessamentoCustoMedioOnline = dbContext
                .ControleReprocessamentosCMOnline
                .Where(x => x.DataEncerramento == dataEncerramento)
                .SingleOrDefault();

            // No row yet for this closing date: a new one is added. Otherwise the existing row is
            // overwritten, so it always shows only the latest status.
            if (controleReprocessamentoCustoMedioOnline == null)
            {
                controleReprocessamentoCustoMedioOnline = new ControleReprocessamentoCMOnline
                {
                    DataEncerramento = dataEncerramento,
                    Situacao = situacao,
                    DataSituacao = dataHoraBD,
                    MensagemErro = mensagemErro
                };

                dbContext.ControleReprocessamentosCMOnline.Add(controleReprocessamentoCustoMedioOnline);
            }
            else
            {
                controleReprocessamentoCustoMedioOnline.Situacao = situacao;
                controleReprocessamentoCustoMedioOnline.MensagemErro = mensagemErro;
                controleReprocessamentoCustoMedioOnline.DataSituacao = dataHoraBD;

                dbContext.ControleReprocessamentosCMOnline.Update(controleReprocessamentoCustoMedioOnline);
            }

            // Saving here first gives a newly added control row its Id, which the history row
            // needs as its reference.
            dbContext.SaveChanges();

            ControleReprocessamentoCMOnlineHistorico controleReprocessamentoCustoMedioOnlineHistorico = new ControleReprocessamentoCMOnlineHistorico()
            {
                IdControleReprocessamentoCMOnline = controleReprocessamentoCustoMedioOnline.Id,
                Situacao = situacao,
                DataSituacao = dataHoraBD,
                MensagemErro = mensagemErro
            };

            dbContext.ControleReprocessamentosCMOnlineHistorico.Add(controleReprocessamentoCustoMedioOnlineHistorico);

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Clears the flag on every entry and exit invoice that still has it set, regardless of
        /// date.
        /// </summary>
        private void _ResetarRecCusto(EnterpriseDBContext dbContext)
        {
            ExecutarSQL.Executar(dbContext, $"UPDATE nfsaidacad SET Rec_custo = 0 WHERE Rec_custo = 1");
            ExecutarSQL.Executar(dbContext, $"UPDATE nfentracad SET Rec_custo = 0 WHERE Rec_custo = 1");
        }

        private void LogSucesso(ResultadoOperacao<List<string>> reprocessarCustoMedio)
        {
            // Joins product codes with commas. The seed is empty and a comma is put before each
            // code, so ["A","B"] gives ",A,B", and Trim(',') strips the leading comma to give
            // "A,B".
            var mensagemLogSucesso = reprocessarCustoMedio.Resultado.Count > 0
                    ? "Reprocessamento do custo médio realizado para os produtos [" + reprocessarCustoMedio.Resultado.Aggregate(string.Empty, (acc, cur) => acc + "," + cur).Trim(',') + "]"
                    : "Não foram encontrados dados para reprocessamento do custo médio.";

            log.Info(mensagemLogSucesso);
        }

        /// <summary>
        /// When the previous-day parameter is "S", the closing covers yesterday. Invoices whose
        /// cost timestamp falls on today are queued into the log with yesterday's date, so a later
        /// run picks up their products. This runs after _AtualizarFlagsProcessadoEReprocessamento
        /// has marked the pending rows as recalculated, so the rows added here stay pending.
        /// </summary>
        private void TratarNotasAposMeiaNoite(int oidEmpresa, EnterpriseDBContext dbContext)
        {
            var diaAnteriorProcessamentoBatch = _ObterParametroDiaAnteriorProcessamentoBatch((oidEmpresa, dbContext));

            bool hoje_é_após_meia_noite = (diaAnteriorProcessamentoBatch.Resultado?.Valor ?? "N") == "S";

            if (hoje_é_após_meia_noite)
            {
                // Entry invoices: DISTINCT gives at most one row per product. Products that
                // already have a row with RECALCULO 0 or null are skipped.
                ExecutarSQL.Executar(dbContext, @"INSERT INTO LOG_RECALCULO_CMEDIO_ONLINE
                                                (
                                                DATA
                                                ,CODPRO
                                                ,TIPO
                                                ,RECALCULO
                                                ,CriadoEm
                                                )
                                                SELECT DISTINCT
                                                    cast(getdate() -1  as date)
                                                    ,D.CODPRO
                                                    ,'E'
                                                    ,0 RECALCULO
                                                    ,GETDATE() CriadoEm
                                                FROM
                                                    NFENTRACAD A
                                                    INNER JOIN ITNFENTCAD D ON D.NUMORD = A.NUMORD
                                                    INNER JOIN COMPLEMENTONFENTRA E ON E.NUMORD = A.NUMORD
                                                WHERE
                                                        1                       = 1
                                                    AND cast(e.DataHora_custo as date) > cast(getdate() -1  as date)
                                                    AND A.ATUALIZ               = 1
                                                    AND D.ATUAITEM              = 1
                                                    AND D.CODPRO NOT IN (SELECT CODPRO FROM LOG_RECALCULO_CMEDIO_ONLINE WHERE ISNULL(RECALCULO,0)=0)");

                // Exit invoices, tagged 'S'. The entry insert above has already run, so a product
                // it queued counts as pending in this NOT IN and is not added twice.
                ExecutarSQL.Executar(dbContext, @"INSERT INTO LOG_RECALCULO_CMEDIO_ONLINE
                                                (
                                                DATA
                                                ,CODPRO
                                                ,TIPO
                                                ,RECALCULO
                                                ,CriadoEm
                                                )
                                                SELECT DISTINCT
                                                    cast(getdate() -1  as date)
                                                    ,D.CODPRO
                                                    ,'S'
                                                    ,0 RECALCULO
                                                    ,GETDATE() CriadoEm
                                                FROM
                                                    NFSAIDACAD S
                                                    INNER JOIN ITNFSAICAD D ON D.NUMORD = S.NUMORD
                                                    INNER JOIN COMPLEMENTONFSAIDA E ON E.NUMORD = S.NUMORD
                                                WHERE
                                                        1                       = 1
                                                    AND cast(E.DataHora_custo as date) > cast(getdate() -1  as date)
                                                    AND S.ATUALIZ               = 1
                                                    AND D.ATUAITEM              = 1
                                                    AND D.CODPRO NOT IN (SELECT CODPRO FROM LOG_RECALCULO_CMEDIO_ONLINE WHERE ISNULL(RECALCULO,0)=0)");
            }
        }

        /// <summary>
        /// Shared tail for the success paths. It queues after-midnight invoices, records status 1
        /// for SUCESSO and 2 for any other status, with the error message or an empty string, and
        /// wraps the product list in the result.
        /// </summary>
        private ResultadoOperacao<List<string>> _GerarResultadoOperacao(StatusOperacao statusOperacao, int oidEmpresa, DateTime dataEncerramento, EnterpriseDBContext dbContext, List<string> listaProdutos, ErroSistema erroSistema)
        {
            TratarNotasAposMeiaNoite(oidEmpresa, dbContext);
            _GravarControleReprocessamentoCustoMedioOnline(dataEncerramento, statusOperacao == StatusOperacao.SUCESSO ? 1 : 2, erroSistema?.Mensagem ?? string.Empty, dbContext);

            return new ResultadoOperacao<List<string>>
            {
                Status = statusOperacao,
                Resultado = listaProdutos,
                Erro = erroSistema
            };
        }

        /// <summary>
        /// Precondition: the log list is not empty. Executar only calls this when Count &gt; 0, and
        /// the grouped product list is then not empty either, so First() below has an element.
        /// Steps run in order: reset cost per product, gather invoices, replay them, clear flags,
        /// then close.
        /// </summary>
        public ResultadoOperacao<List<string>> _ReprocessarCustoMedio(List<LogRecalculoCustoMedioOnline> logsRecalculoCustoMedioOnline, DateTime dataEncerramento, int oidEmpresa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var listaProdutosRecalculo = _ListarProdutosParaRecalculo(logsRecalculoCustoMedioOnline, dbContext);
            log.Debug($"Total de produtos para recálculo: [{listaProdutosRecalculo.Count}]");

            // Each product is returned to its snapshot values before any invoice is replayed.
            // Otherwise the replay would add to costs that already include those invoices.
            foreach (var produto in listaProdutosRecalculo)
            {
                log.Debug($"Estornando custo do produto: [{produto.CodigoProduto}]");
                _EstornarCustoProduto(dbContext, produto);
            }


            // The earliest snapshot date among all products. Invoices strictly after it are
            // gathered for every listed product, so products with later snapshots also get
            // invoices from before their own snapshot.
            var dataReferenciaProdutosSaneados = listaProdutosRecalculo
                .OrderBy(x => x.DataAnterior)
                .First()
                .DataAnterior;

            var notasParaReprocessamento = new List<NotaParaReprocessamento>();

            notasParaReprocessamento
                .AddRange(_ObterNotasSaidaPorProdutoParaReprocessamento(
                    listaProdutosRecalculo.Select(x => x.CodigoProduto).ToList(), 
                    dataReferenciaProdutosSaneados, 
                    dataEncerramento, 
                    dbContext));

            notasParaReprocessamento
                .AddRange(_ObterNotasEntradaPorProdutoParaReprocessamento(
                    listaProdutosRecalculo.Select(x => x.CodigoProduto).ToList(), 
                    dataReferenciaProdutosSaneados, 
                    dataEncerramento, 
                    dbContext));

            // Replays in cost-time order, with daily reprocessing between invoice days.
            _ReprocessarNotas(notasParaReprocessamento, dataEncerramento, listaProdutosRecalculo, logsRecalculoCustoMedioOnline, oidEmpresa, dbContext, transactionContext);

            // Must follow the replay, because it clears the Rec_custo flags that the replay set
            // and marks the log rows done.
            _AtualizarFlagsProcessadoEReprocessamento(notasParaReprocessamento, dataReferenciaProdutosSaneados, dbContext);

            return _FazerEncerramentoDiarioGeral(listaProdutosRecalculo.Select(x => x.CodigoProduto).ToList(), dataEncerramento, oidEmpresa, dbContext, transactionContext);
        }

        /// <summary>
        /// Runs the daily closing for the closing date, then hands over to the monthly closing when
        /// that date is the last day of its month. The result carries the given product list either
        /// way.
        /// </summary>
        public ResultadoOperacao<List<string>> _FazerEncerramentoDiarioGeral(List<string> listaProdutos, DateTime dataEncerramento, int oidEmpresa, EnterpriseDBContext dbContext, ITransactionContext transactionContext) 
        {
            log.Debug($"Fazendo Encerramento Diario Geral. DataEncerramento: [{dataEncerramento}]");
            bool encerramentoDiarioRealizado = new GerarEncerramentoDiario()
                .Executar(dataEncerramento, dbContext, transactionContext)
                .RBang();

            log.Debug($"Encerramento Diario Geral. DataEncerramento: [{dataEncerramento}] realizado com sucesso.");

            // Only on the last day of the month does the monthly closing also run, and that path
            // builds the result itself.
            bool ehUltimoDiaDoMes = Datas.VerificarSeDataEhUltimoDiaDoMes(dataEncerramento);

            if (!ehUltimoDiaDoMes)
            {
                return _GerarResultadoOperacao(StatusOperacao.SUCESSO, oidEmpresa, dataEncerramento, dbContext, listaProdutos, null);
            }

            return _FazerEncerramentoMensalGeral(listaProdutos, dataEncerramento, oidEmpresa, dbContext, transactionContext);
        }

        /// <summary>
        /// Closes the month and year of the closing date for the given company, then records
        /// success through _GerarResultadoOperacao.
        /// </summary>
        public ResultadoOperacao<List<string>> _FazerEncerramentoMensalGeral(List<string> listaProdutos, DateTime dataEncerramento, int oidEmpresa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            log.Debug($"Fazendo Encerramento Mensal Geral. DataEncerramento [{dataEncerramento}]");

            bool encerramentoMensalRealizado = new GerarEncerramentoMensal()
                .Executar(new EncerramentoMensalInput()
                {
                    MesEncerramento = Convert.ToInt32(dataEncerramento.Month),
                    AnoEncerramento = Convert.ToInt32(dataEncerramento.Year)
                }, oidEmpresa, dbContext, transactionContext)
                .RBang();

            log.Debug($"Encerramento Mensal Geral. DataEncerramento [{dataEncerramento}] realizado com sucesso.");

            return _GerarResultadoOperacao(StatusOperacao.SUCESSO, oidEmpresa, dataEncerramento, dbContext, listaProdutos, null);
        }

        /// <summary>
        /// The joined order numbers serve only to decide whether each update runs. The updates
        /// themselves pick rows by flag and by date after dataReferencia, not by those numbers.
        /// </summary>
        public void _AtualizarFlagsProcessadoEReprocessamento(List<NotaParaReprocessamento> notasParaReprocessamento, DateTime dataReferencia, EnterpriseDBContext dbContext)
        {
            log.Debug($"Atualizando Flags ProcessadoEReprocessamento");

            var numerosNotasSaidaReprocessadas = notasParaReprocessamento
                .Where(x => x.TipoNota == TipoNota.SAIDA)
                .Select(x => x.NumeroOrdem)
                .Aggregate(string.Empty, (acc, cur) => acc + cur.ToString() + ",")
                .TrimEnd(',');

            var numerosNotasEntradaReprocessadas = notasParaReprocessamento
                .Where(x => x.TipoNota == TipoNota.ENTRADA)
                .Select(x => x.NumeroOrdem)
                .Aggregate(string.Empty, (acc, cur) => acc + cur.ToString() + ",")
                .TrimEnd(',');

            // The date is compared as a yyyy-MM-dd literal, so exit invoices emitted on
            // dataReferencia itself are excluded.
            if (!string.IsNullOrEmpty(numerosNotasSaidaReprocessadas))
                ExecutarSQL.Executar(dbContext, $"UPDATE nfsaidacad SET Rec_custo = 0 WHERE Rec_custo = 1 and dtemis > '{dataReferencia.Date:yyyy-MM-dd}'");

            if (!string.IsNullOrEmpty(numerosNotasEntradaReprocessadas))
                ExecutarSQL.Executar(dbContext, $"UPDATE nfentracad SET Rec_custo = 0 WHERE Rec_custo = 1 and dtcheg > '{dataReferencia.Date:yyyy-MM-dd}'");

            // Marks every log row still at RECALCULO 0 or null as done and stamps AlteradoEm.
            ExecutarSQL.Executar(dbContext, $"UPDATE LOG_RECALCULO_CMEDIO_ONLINE SET RECALCULO = 1, AlteradoEm = GETDATE() WHERE ISNULL(RECALCULO, 0) = 0");

            log.Debug("Flags ProcessadoEReprocessamento Atualizandos com Sucesso!");
        }

        /// <summary>
        /// Replays invoices in cost-time order, then by type. Whenever the day changes, daily
        /// reprocessing first runs from the last processed day up to the day before the new
        /// invoice, and only for products whose first logged date is not after the current
        /// threshold. Each invoice's trigger is fired after that. Finally, days up to the day
        /// before the closing date are reprocessed for all products.
        /// </summary>
        public void _ReprocessarNotas(List<NotaParaReprocessamento> notasParaReprocessamento, DateTime dataEncerramento, List<ProdutoParaRecalculoCustoMedio> listaProdutosRecalculo, List<LogRecalculoCustoMedioOnline> logsRecalculoCustoMedioOnline, int oidEmpresa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            log.Debug($"Reprocessando Notas [{notasParaReprocessamento?.Count}]");
            var listaNotasParaRecalcular = notasParaReprocessamento
                .OrderBy(x => x.DataHoraCusto)
                .ThenBy(x => x.TipoNota)
                .ToList();

            log.Debug($"Total de Notas: [{listaNotasParaRecalcular.Count}]");

            // The start day is the first invoice's day or, with no invoices, the earliest logged
            // date. In the no-invoice case only the final catch-up below runs.
            DateTime dataUltimaNotaReprocessada = (listaNotasParaRecalcular.Count <= 0
                ? _ObterDatasParaRecalculo(logsRecalculoCustoMedioOnline).First()
                : listaNotasParaRecalcular.First().DataHoraCusto).Date;

            var menorDataAnterior = listaProdutosRecalculo.OrderBy(x => x.DataAnterior).Select(x => x.DataAnterior).First();

            log.Debug($"menorDataAnterior: [{menorDataAnterior}]");

            // The threshold is the next snapshot date above the smallest one. Example: snapshots
            // on days 5, 8 and 8 give a threshold of day 8, so products whose first logged date is
            // on or before day 8 are included.
            DateTime? dataProdutoReprocessado = listaProdutosRecalculo
                .Where(x => x.DataAnterior > menorDataAnterior)
                .OrderBy(x => x.DataAnterior)
                .Select(x => x.DataAnterior)
                .FirstOrDefault();

            // When no larger snapshot exists, the result is null or DateTime.MinValue depending on
            // the property type. Both become MaxValue, so the product filter then admits every
            // product.
            dataProdutoReprocessado = dataProdutoReprocessado ?? DateTime.MaxValue;
            dataProdutoReprocessado = dataProdutoReprocessado == DateTime.MinValue ? DateTime.MaxValue : dataProdutoReprocessado; // E MinValue caso seja passado a menor possível

            log.Debug($"dataProdutoReprocessado inicial: [{dataProdutoReprocessado}]");

            listaNotasParaRecalcular.ForEach(nota =>
            {
                // Invoices on the same day as the previous one skip reprocessing and only fire
                // their trigger.
                if (nota.DataHoraCusto.Date != dataUltimaNotaReprocessada.Date)
                {
                    log.Debug($"_ReprocessarNotas ::: [{nota}] ::: DataHora nota: [{nota.DataHoraCusto.Date}] ||| dataUltimaNotaReprocessada: [{dataUltimaNotaReprocessada.Date}] ||| dataProdutoReprocessado: [{dataProdutoReprocessado}]");

                    // Reprocesses from the last processed day to the day before this invoice and
                    // returns this invoice's day as the new start. Example: last day D and an
                    // invoice at D+3 14:00 cover D through D+2, and the new start becomes D+3.
                    dataUltimaNotaReprocessada = ReprocessarEncerramentoDiario(dbContext, transactionContext, nota.DataHoraCusto, dataUltimaNotaReprocessada, listaProdutosRecalculo.Where(x => x.Data.Date <= dataProdutoReprocessado).Select(x => x.CodigoProduto).ToList());

                    // Once processing has passed the threshold, it moves to the next larger
                    // snapshot date, which widens the set of products included in later
                    // reprocessing.
                    if (dataUltimaNotaReprocessada > dataProdutoReprocessado)
                    {
                        dataProdutoReprocessado = listaProdutosRecalculo.Where(x => x.DataAnterior > dataProdutoReprocessado).OrderBy(x => x.DataAnterior).Select(x => x.DataAnterior).FirstOrDefault();
                    }

                    dataProdutoReprocessado = dataProdutoReprocessado ?? DateTime.MaxValue;
                    dataProdutoReprocessado = dataProdutoReprocessado == DateTime.MinValue ? DateTime.MaxValue : dataProdutoReprocessado; // E MinValue caso seja passado a menor possível
                }

                // The trigger fires only after the days before this invoice have been reprocessed.
                _DispararTriggerCustoMedioOnline(dbContext, nota);
            });

            // Brings daily reprocessing up to the day before the closing date for all products.
            // The closing date itself is then handled by _FazerEncerramentoDiarioGeral.
            if (dataUltimaNotaReprocessada.Date != dataEncerramento)
            {
                log.Debug($"ReprocessarEncerramentoDiario  ::::: dataUltimaNotaReprocessada: [{dataUltimaNotaReprocessada.Date}] ||| dataEncerramento: [{dataEncerramento}]");

                ReprocessarEncerramentoDiario(
                    dbContext, transactionContext,
                    dataHoraCusto: dataEncerramento.Date,
                    dataUltimaNotaReprocessada: dataUltimaNotaReprocessada,
                    listaProdutosRecalculo.Select(x => x.CodigoProduto).ToList());
            }
        }

        /// <summary>
        /// Sets Rec_custo = 1 on the invoice in the entry or exit table, chosen by its type. It
        /// then re-queries TmpsTrigger until a row for that order number has CodProTpo "OK" after
        /// trimming. The method returns only once such a row exists, so invoices are processed
        /// strictly one after another.
        /// </summary>
        public void _DispararTriggerCustoMedioOnline(EnterpriseDBContext dbContext, NotaParaReprocessamento nota)
        {
            Log _logTrigger = new Log("TriggerCustoMedioOnline");

            string update = $"UPDATE {(nota.TipoNota == TipoNota.ENTRADA ? "nfentracad" : "nfsaidacad")} SET Rec_custo = 1 WHERE numord = {nota.NumeroOrdem}";

            _logTrigger.Info($"Disparando Trigger Custo Médio Online. Nota: [{nota.NumeroOrdem}]: {update}");

            ExecutarSQL.Executar(dbContext, update);

            List<TmpTrigger> logTrigger;
            do
            {
                logTrigger = dbContext.TmpsTrigger
                    .Where(x => x.NumOrd == nota.NumeroOrdem)
                    .OrderBy(x => x.DataHora)
                    .ToList();
            } while (!logTrigger.Any(x => x.CodProTpo?.Trim() == "OK"));
        }

        /// <summary>
        /// Asks the reprocessing use case to cover the span from the last processed day through the
        /// day before dataHoraCusto, for the given products. An error result is logged and thrown,
        /// which ends the run in Executar's catch block with status 2. On success it returns
        /// dataHoraCusto's date, which becomes the next start day.
        /// </summary>
        private DateTime ReprocessarEncerramentoDiario
            (EnterpriseDBContext dbContext, ITransactionContext transactionContext, DateTime dataHoraCusto, DateTime dataUltimaNotaReprocessada, List<string> codigosProdutos)
        {
            log.Debug($"ReprocessarEncerramentoDiario data: {dataHoraCusto}");
            log.Debug($"Quantidade produtos: {codigosProdutos.Count}");

            var reprocessarEncerramentoDiarioResultado = new ReprocessarEncerramentoDiario()
                .Executar(new ReprocessarEncerramentoDiarioInput()
                {
                    DataInicial = dataUltimaNotaReprocessada.Date,
                    DataFinal = dataHoraCusto.AddDays(-1).Date,
                    CodigosProdutos = codigosProdutos
                }, dbContext, transactionContext);

            if (reprocessarEncerramentoDiarioResultado.Status == StatusOperacao.ERRO)
            {
                string mensagemErro = $"Erro ao realizar o reprocessamento de encerramento diário DataIncial: [{dataUltimaNotaReprocessada.Date}] | DataFinal: [{dataHoraCusto.AddDays(-1).Date }]: {reprocessarEncerramentoDiarioResultado.Erro.Mensagem}";

                log.Error(mensagemErro);

                throw new Exception(mensagemErro);
            }

            return dataHoraCusto.Date;
        }

        /// <summary>
        /// Resets a product's stored cost to its snapshot at DataAnterior. Branch and deposit
        /// balances are first zeroed, then overwritten from the monthly or daily snapshot tables.
        /// Rows without a matching snapshot keep the zeros. Finally the cost fields of invoice
        /// items dated after DataAnterior are cleared so the replay can recompute them.
        /// </summary>
        public void _EstornarCustoProduto(EnterpriseDBContext dbContext, ProdutoParaRecalculoCustoMedio produto)
        {
            log.Debug($"_EstornarCustoProduto");

            // Doubles single quotes because the code is placed inside SQL string literals below.
            var codigoProduto = produto.CodigoProduto?.Replace("'", "''");

            var updateItemFilEst = @"
                UPDATE itemfilest
                SET custmedio = 0,
                    icmmedio = 0,
                    CMED2MOE = 0,
                    SALDOCUST = 0,
                    CREDICMSMEDIO = 0,
                    STMEDIA = 0,
                    PISMEDIO = 0,
                    COFINSMEDIO = 0,
                    BASESTMEDIA = 0,
                    ICMSOPMEDIO = 0,
                    CustoInic = 0,
                    SaldoInic = 0,
                    IcmInic = 0,
                    StMediaInic = 0,
                    CredIcmsInic = 0,
                    PisMedioInic = 0,
                    CofinsMedioInic = 0
                WHERE codpro = '" + codigoProduto + "'";

            ExecutarSQL.Executar(dbContext, updateItemFilEst);

            var updateItemDepEst = @"
                UPDATE Itemdepest
                SET saldoCust = 0,
                    SaldoInic = 0
                WHERE codpro = '" + codigoProduto + "'";

            ExecutarSQL.Executar(dbContext, updateItemDepEst);
            // MesAnterior means no daily closing existed before the logged date, and DataAnterior
            // is then the last day of the previous month. The monthly snapshot for that year and
            // month is used, and it also restores the *Inic opening fields.
            if (produto.MesAnterior)
            {
                var updateItFilCMEst = 
                    $@"UPDATE itemfilest
                        SET custmedio = ItFCMD.custmedio,
                            icmmedio = ItFCMD.icmmedio,
                            CMED2MOE = ItFCMD.CMED2MOE,
                            SALDOCUST = ItFCMD.SALDOCUST,
                            CREDICMSMEDIO = ItFCMD.CREDICMSMEDIO,
                            STMEDIA = ItFCMD.STMEDIA,
                            PISMEDIO = ItFCMD.PISMEDIO,
                            COFINSMEDIO = ItFCMD.COFINSMEDIO,
                            BASESTMEDIA = ItFCMD.BASESTMEDIA,
                            ICMSOPMEDIO = ItFCMD.ICMSOPMEDIO,
                            CustoInic = ItFCMD.CustMedio,
                            SaldoInic = ItFCMD.Saldocust,
                            IcmInic = ItFCMD.ICMMedio,
                            StMediaInic = ItFCMD.StMedia,
                            CredIcmsInic = ItFCMD.CredIcmsMedio,
                            PisMedioInic = ItFCMD.PisMedio,
                            CofinsMedioInic = ItFCMD.CofinsMedio
                        FROM ItFilCMEst ItFCMD
                        WHERE ItFCMD.codpro = itemfilest.CodPro
                            AND ItFCMD.CodPro = '{codigoProduto}'
                            AND ItFCMD.filial = itemfilest.filial
                            AND ItFCMD.ano = YEAR(CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121))
                            AND ItFCMD.mes = MONTH(CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121))";

                ExecutarSQL.Executar(dbContext, updateItFilCMEst);

                var updateItDepCMEst  =
                    $@"UPDATE itemDepest
                            SET SaldoCust = ItFCMD.SaldoCust,
                                SaldoInic=ItFCMD.Saldocust
                            FROM ItDepCMEst ItFCMD
                            WHERE ItFCMD.codpro = ItemDepest.codpro
                                AND ItFCMD.filial = itemDepest.filial
                                AND ItFCMD.Deposito = ItemDepEst.deposito
                                AND ItFCMD.codpro ='{codigoProduto}'
                                AND ItFCMD.ano = YEAR(CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121))
                                AND ItFCMD.mes = MONTH(CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121))";

                ExecutarSQL.Executar(dbContext, updateItDepCMEst);
            }
            else
            {
                // Daily snapshot at the exact DataAnterior. This branch restores only the current
                // cost fields, so CustoInic and the other *Inic fields stay at the zero set above.
                var updateRec = 
                    $@"UPDATE itemfilest SET  custmedio = ItFCMD.custmedio , icmmedio = ItFCMD.icmmedio,
                                                            CMED2MOE = ItFCMD.CMED2MOE, SALDOCUST = ItFCMD.SALDOCUST, CREDICMSMEDIO = ItFCMD.CREDICMSMEDIO,
                                                            STMEDIA = ItFCMD.STMEDIA, PISMEDIO = ItFCMD.PISMEDIO, COFINSMEDIO = ItFCMD.COFINSMEDIO,
                                                            BASESTMEDIA = ItFCMD.BASESTMEDIA, ICMSOPMEDIO = ItFCMD.ICMSOPMEDIO
                                                        FROM ItFilCMEst_DIA ItFCMD
                                                        WHERE ItFCMD.codpro = itemfilest.CodPro
                                                        AND ItFCMD.CodPro = '{codigoProduto}'
                                                        AND ItFCMD.filial = itemfilest.filial
                                                        AND ItFCMD.Data = CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121)";

                ExecutarSQL.Executar(dbContext, updateRec);

                // Restores only SaldoCust from the daily deposit snapshot; SaldoInic stays zero.
                var updateItFilCMEst_Dia =
                    $@"UPDATE itemDepest SET  SaldoCust = ItFCMD.SaldoCust
                                                            FROM ItDepCMEst_DIA ItFCMD
                                                            WHERE ItFCMD.codpro = ItemDepest.codpro
                                                            AND ItFCMD.filial = itemDepest.filial
                                                            AND ItFCMD.Deposito = ItemDepEst.deposito
                                                            AND ItFCMD.codpro = '{codigoProduto}'
                                                            AND ItFCMD.Data = CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121)";

                ExecutarSQL.Executar(dbContext, updateItFilCMEst_Dia);
            }

            // Uses a strict greater-than comparison, so items dated exactly at DataAnterior keep
            // their cost values.
            var updateItNfSaiCad = 
                $@"UPDATE itnfsaicad set atucusto = 0, CmContab = 0, custtran = 0, icmtran = 0, C2MoeTran = 0
                                                WHERE codpro = '{codigoProduto}'
                                                AND dtemis > CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121)";

            ExecutarSQL.Executar(dbContext, updateItNfSaiCad);

            var updateItNfEntCad =
                $@"UPDATE itnfentcad set atucusto = 0, CmContab = 0, custtran = 0, icmtran = 0, C2MoeTran = 0
                                                WHERE codpro = '{codigoProduto}'
                                                AND dtcheg > CONVERT(DATETIME, '{produto.DataAnterior:yyyy/MM/dd HH:mm:ss.fff}', 121)";

            ExecutarSQL.Executar(dbContext, updateItNfEntCad);
        }

        /// <summary>
        /// Pending log rows are those with TipoRecalculo null or 0 and a date set. Rows without a
        /// date are ignored here.
        /// </summary>
        public List<LogRecalculoCustoMedioOnline> _ObterLogsRecalculosCustoMedioOnline(EnterpriseDBContext dbContext)
        {
            return dbContext
                .LogsRecalculosCustoMedioOnline
                .Where(x => (x.TipoRecalculo ?? 0) == 0 && x.Data != null)
                .ToList();
        }

        /// <summary>
        /// Distinct logged dates in ascending order. Data.Value does not throw on the lists this
        /// class passes in, because _ObterLogsRecalculosCustoMedioOnline drops rows with no date.
        /// </summary>
        public List<DateTime> _ObterDatasParaRecalculo(List<LogRecalculoCustoMedioOnline> logsRecalculoCustoMedioOnline)
        {
            return logsRecalculoCustoMedioOnline
                .OrderBy(x => x.Data)
                .Select(x => x.Data.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Groups log rows into one entry per product, keyed on its earliest logged date. For each
        /// distinct logged date, it finds the latest daily closing strictly before that date and
        /// assigns it as DataAnterior to the products whose earliest date matches. Example: a
        /// product logged on days 10 and 12 gets Data day 10. If the latest closing before day 10
        /// is day 9, it gets DataAnterior day 9 and MesAnterior false.
        /// </summary>
        public List<ProdutoParaRecalculoCustoMedio> _ListarProdutosParaRecalculo(List<LogRecalculoCustoMedioOnline> logsRecalculoCustoMedioOnline, EnterpriseDBContext dbContext)
        {
            log.Debug($"_ListarProdutosParaRecalculo");
            // These start values are copied into every entry when ToList runs. Every entry's Data
            // is one of the logged dates, so the loop below overwrites them for all products.
            var dataAnterior = DateTime.MinValue;
            var mesAnterior = false;

            var tabelaTemporaria = logsRecalculoCustoMedioOnline.GroupBy(y => y.CodigoProduto)
                .Select(z => new ProdutoParaRecalculoCustoMedio
                {
                    CodigoProduto = z.Key,
                    Data = z.Min(y => y.Data.Value),
                    DataAnterior = dataAnterior,
                    MesAnterior = mesAnterior
                })            
                .ToList();

            _ObterDatasParaRecalculo(logsRecalculoCustoMedioOnline).ForEach(data => 
            {
                // Queries once per distinct logged date, not once per product.
                var ultimoMesEncerrado = dbContext.EncerramentosCustoMedioDiario
                    .Where(x => x.DataEncerramento < data)
                    .OrderByDescending(x => x.DataEncerramento)
                    .FirstOrDefault();

                // With no earlier daily closing, the fallback is the last day of the month before
                // the logged date, and MesAnterior is set so the monthly snapshot tables are used.
                dataAnterior = ultimoMesEncerrado != null ? ultimoMesEncerrado.DataEncerramento.Value : Enterprise.Utils.Datas.ObterUltimoDiaMesAnteriorAData(data);
                mesAnterior = ultimoMesEncerrado == null;

                tabelaTemporaria
                    .Where(x => x.Data == data)
                    .ToList()
                    .ForEach(produto =>
                    {
                        produto.DataAnterior = dataAnterior;
                        produto.MesAnterior = mesAnterior;
                    });
            });

            return tabelaTemporaria;
        }

        /// <summary>
        /// Exit invoice items for the listed products, emitted after dataReferencia and up to the
        /// closing date, with Atualizado set, cost not yet updated and stock integration "1" or
        /// "3". Cost time is the cost confirmation timestamp, or the emission date when there is
        /// none. Distinct collapses items that project to the same order number, time and type into
        /// one entry.
        /// </summary>
        public List<NotaParaReprocessamento> _ObterNotasSaidaPorProdutoParaReprocessamento(List<string> codigosProdutos, DateTime dataReferencia, DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            log.Debug($"_ObterNotasSaidaPorProdutoParaReprocessamento");
            var notasSaida = dbContext.ItensNotasFiscaisSaidas
                .Include(x => x.Nota)
                .ThenInclude(x => x.ComplementoNotaFiscalSaida)
                .Where(x => 
                    codigosProdutos.Contains(x.CodigoProduto)
                    && x.Nota.DataEmissao > dataReferencia
                    && x.Nota.DataEmissao <= dataEncerramento
                    && (x.Nota.Atualizado ?? false)
                    && x.CustoMedioAtualizado == false
                    && (x.Nota.IntegracaoEstoque == "1" || x.Nota.IntegracaoEstoque == "3"))
                .OrderBy(x => x.Nota.ComplementoNotaFiscalSaida.DataHoraConfirmacaoNotaCustoMedio)
                .Select(x => new NotaParaReprocessamento
                {
                    NumeroOrdem = x.NumeroOrdem,
                    DataHoraCusto = x.Nota.ComplementoNotaFiscalSaida.DataHoraConfirmacaoNotaCustoMedio ?? x.Nota.DataEmissao,
                    TipoNota = TipoNota.SAIDA
                })
                .Distinct()
                .ToList();

            log.Debug($"notasSaida: [{notasSaida?.Count}]");

            return notasSaida;
        }

        /// <summary>
        /// Entry invoice items under the same rules, keyed on arrival date. The arrival date is
        /// also the fallback cost time when no confirmation timestamp exists.
        /// </summary>
        public List<NotaParaReprocessamento> _ObterNotasEntradaPorProdutoParaReprocessamento(List<string> codigosProdutos, DateTime dataAnterior, DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            log.Debug($"_ObterNotasEntradaPorProdutoParaReprocessamento");
            var notasEntrada = dbContext.ItensNotasFiscaisEntradas
                .Include(x => x.Nota)
                .ThenInclude(x => x.ComplementoNotaFiscalEntrada)
                .Where(x => 
                    codigosProdutos.Contains(x.CodigoProduto)
                    && x.Nota.DataChegada > dataAnterior
                    && x.Nota.DataChegada <= dataEncerramento
                    && (x.Nota.Atualizado ?? false)
                    && x.CustoMedioAtualizado == false
                    && (x.Nota.IntegracaoEstoque == "1" || x.Nota.IntegracaoEstoque == "3"))
                .OrderBy(x => x.Nota.ComplementoNotaFiscalEntrada.DataHoraConfirmacaoNotaCustoMedio)
                .Select(x => new NotaParaReprocessamento
                {
                    NumeroOrdem = x.Nota.NumeroOrdem,
                    DataHoraCusto = x.Nota.ComplementoNotaFiscalEntrada.DataHoraConfirmacaoNotaCustoMedio ?? x.Nota.DataChegada.Value,
                    TipoNota = TipoNota.ENTRADA
                })
                .Distinct()
                .ToList();

            log.Debug($"notasEntrada: [{notasEntrada?.Count}]");
            
            return notasEntrada;
        }

        /// <summary>
        /// Reads the default-company parameter as text and converts it to an int. It throws a
        /// descriptive exception when the parameter is absent or blank, which stops Executar before
        /// any status row is written.
        /// </summary>
        public int _ObterOidEmpresaPadrao(EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComum.Geral.EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE,
                OidItem = 1
            };

            var parametroCustoMedioOnlineEmpresaPadrao = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

            if (parametroCustoMedioOnlineEmpresaPadrao == null || string.IsNullOrWhiteSpace(parametroCustoMedioOnlineEmpresaPadrao.ValorTexto))
            {
                throw new Exception("Parâmetro 'Custo Médio - Empresa Padrão Custo Médio Online', não definido.");
            }

            return parametroCustoMedioOnlineEmpresaPadrao.ValorTexto.ToInt32();
        }

        /// <summary>
        /// Asks the period validator for invoices in the closing date's year and month whose
        /// average cost was not processed. For each distinct branch, number, series and type, every
        /// item of the matching entry or exit invoices becomes a rejection with motive 7, awaiting
        /// analysis. Types other than "E" and "S" are skipped.
        /// </summary>
        public void _LocalizarNotasSemCalculoCustoMedioProcessado(DateTime dataEncerramento, EnterpriseDBContext dbContext, IValidarPeriodoEncerramento validarPeriodoEncerramento)
        {
            log.Debug($"Localizando notas que deveriam mas não tiveram o cálculo do custo médio processado. Ano/Mês: [{dataEncerramento.Year}/{dataEncerramento.Month}]");

            var validarPeriodoEncerramentoInput = new ValidarPeriodoEncerramento.Input
            {
                Ano = dataEncerramento.Year,
                Mes = dataEncerramento.Month,
                TipoValidacao = ValidarPeriodoEncerramento.TipoValidacao.NotasCustoMedioNaoProcessado
            };

            var validarPeriodoEncerramentoOutput = validarPeriodoEncerramento
                .Executar(validarPeriodoEncerramentoInput, dbContext)
                .RBang();

            // Several reported rows for one invoice are reduced to one, so its items are added as
            // rejections only once per run.
            var notas = validarPeriodoEncerramentoOutput.Itens
                .Select(p => new { p.CodigoFilial, p.NumeroNota, p.Serie, p.Tipo })
                .Distinct()
                .OrderBy(p => p.CodigoFilial)
                .ThenBy(p => p.NumeroNota)
                .ThenBy(p => p.Serie)
                .ThenBy(p => p.Tipo)
                .ToList();

            log.Debug($"Notas que deveriam mas não tiveram o cálculo do custo médio processado. Quantidade: [{notas.Count}]");

            if (notas.Count > 0)
            {
                // One database timestamp is shared by every rejection created in this run.
                var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

                foreach (var nota in notas)
                {
                    if (nota.Tipo == "E")
                    {
                        var rejeicoes = dbContext.ItensNotasFiscaisEntradas
                            .Where(p => p.Nota.NumeroNota == nota.NumeroNota)
                            .Where(p => p.Nota.Serie == nota.Serie)
                            .Where(p => p.CodigoFilial == nota.CodigoFilial)
                            .Select(p => new RejeicaoCustoOnline
                            {
                                NumeroOrdem = p.Nota.NumeroOrdem,
                                CodigoMotivo = 7,
                                Item = p.Item,
                                Situacao = SituacaoRejeicaoCustoOnline.AguardandoAnalise,
                                Tipo = nota.Tipo,
                                Data = dataHoraBD,
                                Historico = "Reprocessamento API custo médio"
                            })
                            .ToList();

                        log.Debug($"Nota: [{nota.NumeroNota}] Série: [{nota.Serie}] Tipo: [{nota.Tipo}] Itens: [{rejeicoes.Count}]");

                        dbContext.RejeicoesCustoOnline.AddRange(rejeicoes);
                    }
                    else if (nota.Tipo == "S")
                    {
                        var rejeicoes = dbContext.ItensNotasFiscaisSaidas
                            .Where(p => p.Nota.NumeroNota == nota.NumeroNota)
                            .Where(p => p.Nota.Serie == nota.Serie)
                            .Where(p => p.CodigoFilial == nota.CodigoFilial)
                            .Select(p => new RejeicaoCustoOnline
                            {
                                NumeroOrdem = p.Nota.NumeroOrdem,
                                CodigoMotivo = 7,
                                Item = p.Item,
                                Situacao = SituacaoRejeicaoCustoOnline.AguardandoAnalise,
                                Tipo = nota.Tipo,
                                Data = dataHoraBD,
                                Historico = "Reprocessamento API custo médio"
                            })
                            .ToList();

                        log.Debug($"Nota: [{nota.NumeroNota}] Série: [{nota.Serie}] Tipo: [{nota.Tipo}] Itens: [{rejeicoes.Count}]");

                        dbContext.RejeicoesCustoOnline.AddRange(rejeicoes);
                    }
                }

                // A single save covers all invoices, and it is skipped when no matching items were
                // found.
                if (dbContext.ChangeTracker.HasChanges())
                {
                    dbContext.SaveChanges();
                }
            }

            log.Debug($"Localização de notas que deveriam mas não tiveram o cálculo do custo médio processado concluída. Ano/Mês: [{dataEncerramento.Year}/{dataEncerramento.Month}]");
        }
    }
}
