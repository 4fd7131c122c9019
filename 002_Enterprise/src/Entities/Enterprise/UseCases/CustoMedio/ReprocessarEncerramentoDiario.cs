/*
 * Rebuilds the daily average-cost snapshots for a set of products over a date range, all within
 * one transaction. Executar validates the input, opens the transaction, runs
 * _ContinuarAposValidacao and then commits. Any exception rolls the work back and is turned into
 * an error result. On each day, a month-end day first reruns the monthly closing. The day's
 * ITFILCMEST_DIA and ITDEPCMEST_DIA rows for those products are then deleted and copied again from
 * ITEMFILEST and ITEMDEPEST. A final OcorrenciaSistema row records the run.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
    public class ReprocessarEncerramentoDiario
    {
        #region Fields
        private readonly Log log = new("ReprocessarEncerramentoDiario");
        #endregion

        #region Functions

        public ResultadoOperacao<bool> Executar(ReprocessarEncerramentoDiarioInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                // When validation fails, no transaction is opened, and the pipeline's message is
                // substituted for %mensagem in the E000A text.
                if (resultadoValidacao.DadosValidos)
                {
                    transactionContext.BeginTransaction(dbContext);
                    // Commit is reached only if every step returns normally; a month-end failure
                    // arrives as a thrown exception, so it lands in the catch below.
                    var resultado = _ContinuarAposValidacao(input, dbContext, transactionContext);
                    transactionContext.Commit();
                    return resultado;
                }

                var mensagens = new Dictionary<string, string> {
                    { "%mensagem", resultadoValidacao.Mensagem}
                };

                return new()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", mensagens)
                    }
                };

            }
            catch (Exception e)
            {
                // Undoes the deletes and inserts of every day already processed, since all of them
                // run before the single commit.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        public ResultadoValidacao<ReprocessarEncerramentoDiarioInput> _ExecutarValidacoes(ReprocessarEncerramentoDiarioInput input, EnterpriseDBContext dbContext)
        {
            // The range may be a single day (equal dates), and an empty product list is rejected,
            // because it would otherwise leave the SQL IN lists empty.
            return new PipelineValidacoes<ReprocessarEncerramentoDiarioInput>(input)
                .Adicionar(_ =>
                {
                    return input.DataInicial <= input.DataFinal;
                }, _ => "DataInicial deve ser menor ou igual a DataFinal.", null)
                .Adicionar(_ =>
                {
                    return input.CodigosProdutos.Count > 0;
                }, _ => "É necessário informar o(s) produto(s) para reprocessar o encerramento", null)
                .Executar();
        }

        public ResultadoOperacao<bool> _ContinuarAposValidacao(ReprocessarEncerramentoDiarioInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Only the date part is used, so a time on DataInicial or DataFinal does not change
            // which days are processed; with both on the same day the loop runs once.
            DateTime dataEncerramentoDiario = input.DataInicial.Date;
            // Builds the SQL IN list by quoting each code and doubling any single quote. For codes
            // A1 and B'2 the fold yields 'A1','B''2', and TrimEnd then drops the trailing comma; a
            // null code becomes ''.
            string listaProdutosQuery = input.CodigosProdutos.Aggregate(string.Empty, (acc, cur) => $"{acc}'{cur?.Replace("'", "''")}',").TrimEnd(',');
            log.Debug($"DataFinal {input.DataFinal.Date}");
            log.Debug($"dataEncerramentoDiario incial {dataEncerramentoDiario.Date}");


            while (dataEncerramentoDiario <= input.DataFinal.Date)
            {
                log.Debug($"dataEncerramentoDiario data: {dataEncerramentoDiario}");
                // Month-end reprocessing runs before the day's snapshot is rebuilt, using that
                // day's month and year; a range spanning two month ends triggers it twice.
                if (Datas.VerificarSeDataEhUltimoDiaDoMes(dataEncerramentoDiario))
                {
                    log.Debug($"Ultimo dia do mês: {dataEncerramentoDiario}");
                    ReprocessarEncerramentoMensal(dbContext, transactionContext, dataEncerramentoDiario.Date, input.CodigosProdutos);
                }

                // Deleting the day's rows for these products first lets the inserts below be rerun
                // without duplicating rows; other products and days are untouched. The date is
                // midnight of the day, written to milliseconds for CONVERT style 121.
                ExecutarSQL.Executar(dbContext, $@"DELETE FROM ITFILCMEST_DIA
                                                    WHERE DATA = CONVERT(DATETIME, '{dataEncerramentoDiario:yyyy/MM/dd HH:mm:ss.fff}', 121)
                                                    AND CODPRO IN ({listaProdutosQuery})");
                ExecutarSQL.Executar(dbContext, $@"DELETE FROM ITDEPCMEST_DIA
                                                    WHERE DATA = CONVERT(DATETIME, '{dataEncerramentoDiario:yyyy/MM/dd HH:mm:ss.fff}', 121)
                                                    AND CODPRO IN ({listaProdutosQuery})");

                // Both inserts read the current balances from ITEMFILEST and ITEMDEPEST with no
                // date filter, so every day in the range receives the same present values.
                _InserirRegistrosReprocessamentoDiarioEstoque(listaProdutosQuery, dataEncerramentoDiario, dbContext);
                _InserirRegistrosReprocessamentoDiarioDeposito(listaProdutosQuery, dataEncerramentoDiario, dbContext);

                dataEncerramentoDiario = dataEncerramentoDiario.AddDays(1);
            }

            return _RegistrarLogOcorrenciaSistema(input, dbContext);
        }

        public ResultadoOperacao<bool> _RegistrarLogOcorrenciaSistema(ReprocessarEncerramentoDiarioInput input, EnterpriseDBContext dbContext)
        {
            var ocorrenciaSistema = new OcorrenciaSistema()
            {
                Sistema = "API Enterprise - Custo Médio - Reprocessar Encerramento Diário.",
                Versao = "Teste",
                Texto = $"Processado encerramento diário automático do custo médio para reprocessamento de produtos. DataInicial:[{input.DataInicial}] | DataFinal:[{input.DataFinal}].",
                DataHora = new ObterDataHoraBD().Executar(dbContext),
            };
            // This insert runs before Executar commits, so the record is kept or rolled back
            // together with the snapshots; its SUCESSO result is what Executar returns.
            ExecutarSQL.Executar(dbContext, $@"INSERT into OcorrenciaSistema (Sistema,Versao,Texto,DataHora)
                                            VALUES('{ocorrenciaSistema.Sistema}', '{ocorrenciaSistema.Versao}', '{ocorrenciaSistema.Texto}', CONVERT(DATETIME, '{ocorrenciaSistema.DataHora:yyyy/MM/dd HH:mm:ss.fff}', 121))");
            return new()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };
        }

        private void _InserirRegistrosReprocessamentoDiarioDeposito(string listaProdutosQuery, DateTime dataEncerramentoDiario, EnterpriseDBContext dbContext)
        {
            // Copies every depot balance row of the listed products into the day's snapshot, with
            // no branch excluded.
            ExecutarSQL.Executar(dbContext, $@"INSERT into ITDEPCMEST_DIA (data,Filial, Deposito, codpro, saldocust)
                                               SELECT CONVERT(DATETIME, '{dataEncerramentoDiario:yyyy/MM/dd HH:mm:ss.fff}', 121), Filial, deposito, codpro, saldocust
                                               FROM ITEMDEPEST
                                               WHERE codpro in ({listaProdutosQuery})");
        }

        private void _InserirRegistrosReprocessamentoDiarioEstoque(string listaProdutosQuery, DateTime dataEncerramentoDiario, EnterpriseDBContext dbContext)
        {
            // Copies branch-level average cost and tax averages, skipping branches whose aditivo
            // rows for either listed definition have svalor equal to S after trimming and
            // uppercasing; those branches get no row for the day.
            ExecutarSQL.Executar(dbContext, $@"INSERT into ITFILCMEST_DIA (data,filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO)
                                               SELECT CONVERT(DATETIME, '{dataEncerramentoDiario:yyyy/MM/dd HH:mm:ss.fff}', 121), filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO
                                               FROM ITEMFILEST
                                               WHERE codpro in ({listaProdutosQuery})
                                               AND filial NOT in (SELECT F.FILIAL
                                                                    FROM aditivo ad
                                                                    JOIN FILIALCAD F on F.OID = ad.ritem
                                                                    WHERE  ad.rdefinicao in(  39151,38838 ) AND rtrim(upper(ad.svalor))='S')");
        }

        private void ReprocessarEncerramentoMensal(EnterpriseDBContext dbContext, ITransactionContext transactionContext, DateTime dataEncerramento, List<string> codigosProdutos)
        {
            log.Debug($"ReprocessarEncerramentoMensal data: {dataEncerramento}");
            // Delegates to ReprocessarEncerramentoMensal with the same product list and the
            // caller's transaction context.
            var resultadoReprocessarEncerramentoMensal = new ReprocessarEncerramentoMensal().Executar(new() { MesEncerramento = Convert.ToInt32(dataEncerramento.Month), AnoEncerramento = Convert.ToInt32(dataEncerramento.Year), CodigosProdutos = codigosProdutos }, dbContext, transactionContext);

            // An ERRO status becomes an exception so the whole range stops and Executar rolls back
            // instead of continuing with the next day.
            if (resultadoReprocessarEncerramentoMensal.Status == StatusOperacao.ERRO)
            {
                var msgErro = $"Erro ao realizar o reprocessamento de encerramento mensal DataEncerramento: [{dataEncerramento.Date}]: {resultadoReprocessarEncerramentoMensal.Erro.Mensagem}";
                log.Error(msgErro);
                throw new Exception(msgErro);
            }
        }
        #endregion
    }
}
