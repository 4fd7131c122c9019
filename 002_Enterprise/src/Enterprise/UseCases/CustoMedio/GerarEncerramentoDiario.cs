/*
 * Produces the daily average-cost closing. It snapshots current per-branch and per-deposit stock
 * cost rows into daily tables and records a closing entity. It then stamps the closing date into
 * two ADITIVO parameters and writes an OcorrenciaSistema log row. Executar wraps the whole
 * sequence in one transaction, with commit on success and rollback on any exception. Most steps
 * send interpolated SQL through ExecutarSQL. Only the closing entity goes through the EF change
 * tracker.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using System;

namespace Enterprise.UseCases.CustoMedio
{
    public class GerarEncerramentoDiario
    {
        private readonly Log log = new("GerarEncerramentoDiario");

        public ResultadoOperacao<bool> Executar(DateTime dataEncerramento, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                log.Debug($"Gerando Encerramento Diario Geral. DataEncerramento: [{dataEncerramento}]");
                transactionContext.BeginTransaction(dbContext);
                // .Date drops the time, so an input at 15:42 is stored as midnight of that day in
                // every row.
                var resultado = _GerarEncerramentoDiario(dataEncerramento.Date, dbContext);
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// The steps run in a fixed order and the last one produces the result. Called directly, it
        /// runs without the transaction that Executar opens. The inserts then use the time part as
        /// given, while the parameter updates still truncate with .Date.
        /// </summary>
        public ResultadoOperacao<bool> _GerarEncerramentoDiario(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            log.Debug("_InserirRegistrosEncerramentoDiarioEstoque");
            _InserirRegistrosEncerramentoDiarioEstoque(dataEncerramento, dbContext);

            log.Debug("_InserirRegistrosEncerramentoDiarioDeposito");
            _InserirRegistrosEncerramentoDiarioDeposito(dataEncerramento, dbContext);

            log.Debug("_GravarEncerramentoCustoMedioDiario");
            _GravarEncerramentoCustoMedioDiario(dataEncerramento, dbContext);

            log.Debug("_AtualizarParametrosEncerramentoCustoMedioDiario");
            _AtualizarParametrosEncerramentoCustoMedioDiario(dataEncerramento, dbContext);

            log.Debug("_RegistrarLogOcorrenciaSistema");
            return _RegistrarLogOcorrenciaSistema(dataEncerramento, dbContext);
        }

        public void _GravarEncerramentoCustoMedioDiario(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            var encerramentoCustoMedioDiario = new EncerramentoCustoMedioDiario
            {
                DataEncerramento = dataEncerramento,
                Observacao = "Encerramento automático."
            };

            dbContext.Add(encerramentoCustoMedioDiario);
            // SaveChanges runs inside whatever transaction the caller opened, so the row persists
            // only if Executar reaches Commit.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// The same truncated date is written in two formats: a full timestamp (its time is always
        /// 00:00:00.000) and a short dd/MM/yy form.
        /// </summary>
        public void _AtualizarParametrosEncerramentoCustoMedioDiario(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            DB.ExecutarSQL.Executar(dbContext, $"UPDATE ADITIVO SET SVALOR = '{dataEncerramento.Date:yyyy/MM/dd HH:mm:ss.fff}' WHERE RDEFINICAO = {Oid.DadoAdicional.CustoMedio.DATA_ENCERRAMENTO_CUSTO}");
            DB.ExecutarSQL.Executar(dbContext, $"UPDATE ADITIVO SET SVALOR = '{dataEncerramento.Date:dd/MM/yy}' WHERE RDEFINICAO = {Oid.DadoAdicional.CustoMedio.DATA_ATUALIZACAO_CUSTO}");
        }

        /// <summary>
        /// Copies every ITEMDEPEST row, with no branch filter, stamped with the closing date.
        /// </summary>
        public void _InserirRegistrosEncerramentoDiarioDeposito(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            DB.ExecutarSQL.Executar(dbContext,
                   $@"INSERT into ITDEPCMEST_DIA (data,Filial, Deposito, codpro, saldocust)
                                               SELECT CONVERT(DATETIME, '{dataEncerramento:yyyy/MM/dd HH:mm:ss.fff}', 121), Filial, deposito, codpro, saldocust
                                               FROM ITEMDEPEST");
        }

        /// <summary>
        /// Copies ITEMFILEST cost fields for each branch and product. Branches are skipped when an
        /// ADITIVO value for either listed definition, upper-cased and right-trimmed, equals 'S'.
        /// For example, "s  " matches but " s" does not, because only trailing spaces are removed.
        /// </summary>
        public void _InserirRegistrosEncerramentoDiarioEstoque(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            DB.ExecutarSQL.Executar(dbContext,
                   $@"INSERT into ITFILCMEST_DIA (data,filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO)
                                               SELECT CONVERT(DATETIME, '{dataEncerramento:yyyy/MM/dd HH:mm:ss.fff}', 121), filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO
                                               FROM ITEMFILEST
                                               WHERE filial NOT in (SELECT F.FILIAL
                                                                    FROM aditivo ad
                                                                    JOIN FILIALCAD F on F.OID = ad.ritem
                                                                    WHERE  ad.rdefinicao in(  39151,38838 ) AND rtrim(upper(ad.svalor))='S')");
        }

        /// <summary>
        /// The timestamp comes from the database clock through ObterDataHoraBD, not from the
        /// application server. The row is written with raw SQL, and success with Resultado true is
        /// returned directly.
        /// </summary>
        public ResultadoOperacao<bool> _RegistrarLogOcorrenciaSistema(DateTime dataEncerramento, EnterpriseDBContext dbContext)
        {
            var logOcorrenciaSistema = new OcorrenciaSistema
            {
                Sistema = "API Enterprise - Custo Médio - Encerramento Diário.",
                Versao = "Teste",
                Texto = $"Processado encerramento diário automático do custo médio geral. DataEncerramento:[{dataEncerramento:yyyy/MM/dd HH:mm:ss.fff}].",
                DataHora = new ObterDataHoraBD().Executar(dbContext)
            };

            DB.ExecutarSQL.Executar(dbContext, $@"INSERT into OcorrenciaSistema (Sistema,Versao,Texto,DataHora)
                                            VALUES('{logOcorrenciaSistema.Sistema}', '{logOcorrenciaSistema.Versao}', '{logOcorrenciaSistema.Texto}', CONVERT(DATETIME, '{logOcorrenciaSistema.DataHora:yyyy/MM/dd HH:mm:ss.fff}', 121))");

            return new ResultadoOperacao<bool> { Status = StatusOperacao.SUCESSO, Resultado = true };
        }
    }
}
