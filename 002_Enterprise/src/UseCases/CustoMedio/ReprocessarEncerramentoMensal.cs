/*
 * Rebuilds the monthly average-cost closing snapshot for a chosen month, year and list of
 * products. Input is first checked by a validation pipeline, and only valid input opens the
 * transaction. Inside it, the month's existing snapshot rows for those products are deleted from
 * ITFILCMEST (per branch) and ITDEPCMEST (per deposit). The current values are then copied back in
 * from the live tables ITEMFILEST and ITEMDEPEST, and the snapshot is copied into the live tables'
 * initial-balance columns. Every statement reuses one quoted product list, and a system occurrence
 * row is inserted before commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    public class ReprocessarEncerramentoMensal
    {
        private readonly Log log = new Log("ReprocessarEncerramentoMensal", null);

        /// <summary>
        /// Reprocessa um Encerramento Mensal para um ou mais produtos
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public ResultadoOperacao<bool> Executar(ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Validation and all database work share this try, so any exception thrown along the
            // way is turned into a ResultadoOperacao instead of escaping.
            try
            {
                // Validation runs before BeginTransaction, so rejected input returns the E000A
                // error without opening a transaction.
                ResultadoValidacao<ReprocessarEncerramentoMensalInput> validacao = _ExecutarValidacoes(input, dbContext);

                if (validacao.DadosValidos)
                {
                    // Everything from the deletes through the log insert runs in one transaction,
                    // and Commit is reached only when every statement has succeeded.
                    transactionContext.BeginTransaction(dbContext);
                    var resultado = _ContinuarAposValidacao(input, dbContext);
                    transactionContext.Commit();
                    return resultado;
                }
                else
                    return new ResultadoOperacao<bool>()
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", validacao.Mensagem }
                            })
                        }
                    };
            }
            catch (Exception ex)
            {
                // Rolling back undoes the deletes together with any inserts already made, so a
                // failure partway through does not leave a month with its snapshot rows removed
                // and not rebuilt.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// The pipeline checks three rules: the month must be 1 to 12, the year must be above 1900
        /// and at most the current year, and the product list must be non-null and non-empty. For
        /// example, month 13 or year 1900 fails. The &amp;&amp; short-circuits, so a null list
        /// fails the rule without calling Count. The message from the failing rule becomes
        /// %mensagem in E000A.
        /// </summary>
        public ResultadoValidacao<ReprocessarEncerramentoMensalInput> _ExecutarValidacoes(ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ReprocessarEncerramentoMensalInput>(input)
                .Adicionar(_ => input.MesEncerramento > 0 && input.MesEncerramento <=12, _ => $"MesEncerramento informado [{input.MesEncerramento}] inválido. São aceitos valores de 1 a 12.")
                .Adicionar(_ => input.AnoEncerramento > 1900 && input.AnoEncerramento <= Convert.ToInt32(DateTime.Now.Year), _ => $"AnoEncerramento informado [{input.AnoEncerramento}] inválido.")
                .Adicionar(_ => input.CodigosProdutos != null && input.CodigosProdutos.Count > 0, _ => "É necessário informar o(s) produto(s) para reprocessar o encerramento")
                .Executar();
        }

        /// <summary>
        /// The product codes are first turned into one SQL IN list. Each code is wrapped in single
        /// quotes and any embedded quote is doubled, then the trailing comma is trimmed: ["A1",
        /// "B'2"] becomes 'A1','B''2'. A null code becomes ''. Validation guarantees at least one
        /// code, so the IN list is never empty. The deletes must run before the inserts so the
        /// rebuilt month has no duplicate snapshot rows. Each insert must run before its update,
        /// because each update reads the rows just inserted.
        /// </summary>
        public ResultadoOperacao<bool> _ContinuarAposValidacao(ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            // Transforma a lista de códigos em uma string para usar no IN da query
            string listaProdutosQuery = input.CodigosProdutos.Aggregate(string.Empty, (acc, cur) => acc + "'" + cur?.Replace("'", "''") + "',").TrimEnd(',');

            // Apaga os registros de encerramento para o mês de reprocessamento
            ExecutarSQL.Executar(dbContext, $@"DELETE FROM ITFILCMEST
                                            WHERE MES = '{input.MesEncerramento}'
                                            AND ANO = '{input.AnoEncerramento}'
                                            AND CODPRO IN ({listaProdutosQuery})");

            // The per-deposit snapshot is cleared with the same month, year and product filter as
            // the per-branch one.
            ExecutarSQL.Executar(dbContext, $@"DELETE FROM ITDEPCMEST
                                            WHERE MES = '{input.MesEncerramento}'
                                            AND ANO = '{input.AnoEncerramento}'
                                            AND CODPRO IN ({listaProdutosQuery})");

            // Insere os registros de encerramento para o mês de reprocessamento
            _InserirRegistrosReprocessamentoEstoque(listaProdutosQuery, input, dbContext);

            // Atualiza acumuladores do mês seguinte ao do reprocessamento
            _AtualizarAcumuladoresIniciaisEstoque(listaProdutosQuery, input, dbContext);

            // Insere os registros de encerramento para o mês de reprocessamento
            _InserirRegistrosReprocessamentoDeposito(listaProdutosQuery, input, dbContext);

            // Atualiza acumuladores do mês seguinte ao do reprocessamento
            _AtualizarAcumuladoresIniciaisDeposito(listaProdutosQuery, input, dbContext);

            // Registra log do processamento
            return _RegistrarLogOcorrenciaSistema(input, dbContext);
        }

        /// <summary>
        /// Writes one OcorrenciaSistema row recording the reprocessed month and year. The product
        /// codes are not included in the text.
        /// </summary>
        public ResultadoOperacao<bool> _RegistrarLogOcorrenciaSistema(ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            // DataHora comes from the database through ObterDataHoraBD. It is formatted as
            // yyyy/MM/dd HH:mm:ss.fff and parsed with CONVERT style 121.
            var ocorrenciaSistema = new OcorrenciaSistema
            {
                Sistema = "API Enterprise - Custo Médio - Reprocessar Encerramento Mensal.",
                Versao = "Teste",
                Texto = $"Processado encerramento mensal automático do custo médio para reprocessamento de produtos. Mês/Ano encerramento: [{input.MesEncerramento}/{input.AnoEncerramento}].",
                DataHora = new ObterDataHoraBD().Executar(dbContext)
            };            

            ExecutarSQL.Executar(dbContext, $@"INSERT into OcorrenciaSistema (Sistema,Versao,Texto,DataHora)
                                            VALUES('{ocorrenciaSistema.Sistema}', '{ocorrenciaSistema.Versao}', '{ocorrenciaSistema.Texto}', CONVERT(DATETIME, '{ocorrenciaSistema.DataHora:yyyy/MM/dd HH:mm:ss.fff}', 121))");


            // This is the only success result the use case returns, so Executar reports success
            // only once every statement has run.
            return new ResultadoOperacao<bool>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };
        }


        /// <summary>
        /// Insere os registros de custo por depósito para o mês de reprocessamento
        /// </summary>
        private void _InserirRegistrosReprocessamentoDeposito(string listaProdutosQuery, ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            // Copies the current saldocust of every ITEMDEPEST row for the listed products, tagged
            // with the reprocessed month and year. No branch is excluded here.
            ExecutarSQL.Executar(dbContext, $@"INSERT into ITDEPCMEST (mes,ano, Filial, Deposito, codpro, saldocust)
                                               SELECT '{input.MesEncerramento}','{input.AnoEncerramento}', Filial, deposito, codpro, saldocust
                                               FROM ITEMDEPEST
                                               WHERE codpro in ({listaProdutosQuery})");
        }

        /// <summary>
        /// Atualiza acumuladores do mês seguinte ao mês de reprocessamento.
        /// </summary>
        private void _AtualizarAcumuladoresIniciaisDeposito(string listaProdutosQuery, ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            // Copies SaldoCust from the snapshot into the live SaldoInic. The inner join leaves
            // unchanged any deposit row that has no snapshot row for that month and year.
            string SQLAtualizarAcumuladores = $@"
                UPDATE ItemDepEst
                SET SaldoInic = i.SaldoCust
                FROM ItemDepEst d
                    INNER JOIN ItDepCMEst i ON d.Filial = i.Filial AND d.Deposito = i.Deposito AND d.CodPro = i.CodPro
                WHERE i.Mes = {input.MesEncerramento}
                    AND i.Ano = {input.AnoEncerramento}
                    AND d.Codpro IN ({listaProdutosQuery})";

            ExecutarSQL.Executar(dbContext, SQLAtualizarAcumuladores);
        }

        /// <summary>
        /// Copies the per-branch cost, balance and tax averages from ITEMFILEST into the snapshot.
        /// Branches are skipped when they have an Aditivo row for definition 39151 or 38838 whose
        /// value, trimmed and upper-cased, is 'S'.
        /// </summary>
        private void _InserirRegistrosReprocessamentoEstoque(string listaProdutosQuery, ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            ExecutarSQL.Executar(dbContext, $@"INSERT into ITFILCMEST (mes,ano,filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO)
                                               SELECT '{input.MesEncerramento}','{input.AnoEncerramento}',filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO
                                               FROM ITEMFILEST
                                               WHERE codpro in ({listaProdutosQuery})
                                               AND filial NOT in (SELECT F.FILIAL
                                                                    FROM aditivo ad
                                                                    JOIN FILIALCAD F on F.OID = ad.ritem
                                                                    WHERE  ad.rdefinicao in(  39151,38838 ) AND rtrim(upper(ad.svalor))='S')");
        }

        /// <summary>
        /// Atualiza acumuladores do mês seguinte ao mês de encerramento.
        /// </summary>
        private void _AtualizarAcumuladoresIniciaisEstoque(string listaProdutosQuery, ReprocessarEncerramentoMensalInput input, EnterpriseDBContext dbContext)
        {
            // Loads the live initial accumulators (cost, balance, ICMS, ST, ICMS credit, PIS,
            // COFINS) from the snapshot row with the same branch and product. Branches matched by
            // the Aditivo filter are left untouched.
            string SQLAtualizarAcumuladores = $@"
                UPDATE ItemFilEst
                SET CustoInic = i.CustMedio, SaldoInic = i.SaldoCust, IcmInic = i.IcmMedio, StMediaInic = i.StMedia, CredIcmsInic = i.CredIcmsMedio, PisMedioInic = i.PisMedio, CofinsMedioInic = i.CofinsMedio
                FROM ItemFilEst e
                    INNER JOIN ItFilCMEst i ON e.Filial = i.Filial AND e.CodPro = i.CodPro
                WHERE i.Mes = {input.MesEncerramento}
                    AND i.Ano = {input.AnoEncerramento}
                    AND e.CodPro IN ({listaProdutosQuery})
                    AND i.Filial NOT IN (SELECT f.Filial
                                         FROM Aditivo a
                                         INNER JOIN FilialCad f ON f.Oid = a.RItem
                                         WHERE a.RDefinicao IN (39151, 38838) AND a.SValor = 'S')";

            ExecutarSQL.Executar(dbContext, SQLAtualizarAcumuladores);
        }
    }

    /// <summary>
    /// Month and year select the snapshot rows to rebuild, and CodigosProdutos limits every
    /// statement to those product codes.
    /// </summary>
    public record ReprocessarEncerramentoMensalInput
    {
        public int MesEncerramento { get; set; }
        public int AnoEncerramento { get; set; }
        public List<string> CodigosProdutos { get; set; }
    }
}
