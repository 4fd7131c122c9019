/*
 * Reprocesses the receivable write-off for every Pix a prazo charge whose status is
 * BAIXA_CONTAARECEBER_PIX_REPROCESSAR, all inside one transaction. Executar opens the transaction
 * and calls _IniciarReprocessamento. That method loads the charges with their history, takes each
 * charge's newest history entry, deserializes its stored webhook payload into a PixTransacao and
 * passes it to RealizarBaixaDeContaAReceber. Each attempt becomes an output entry keyed by the Pix
 * txid and marked as a success or a failure. An exception anywhere rolls back the whole run;
 * otherwise everything is committed once and the entries are logged.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.Utils;
using System.Text.Json;
using Enterprise.UseCases.PixAPrazo.Contratos;

namespace Enterprise.UseCases.PixAPrazo
{
    public class ReprocessarBaixaDeContaAReceber
    {
        /// <summary>
        /// Entry point: returns one output entry per charge whose payload deserialized, or a result
        /// built from the exception if anything throws.
        /// </summary>
        public ResultadoOperacao<List<Contratos.ReprocessarBaixaDeContaAReceberOutput>> Executar
                                                                                        (
                                                                                            EnterpriseDBContext dbContext,
                                                                                            ITransactionContext transactionContext
                                                                                        )
        {
            try
            {
                var log = new Log(nameof(ReprocessarBaixaDeContaAReceber));

                // The transaction starts before any read so that every write-off in the run shares
                // it and can be committed or undone together.
                transactionContext.BeginTransaction(dbContext);

                // A write-off that returns a non-success status does not throw, so the loop
                // continues and that change set is still committed below; only exceptions trigger
                // the rollback.
                var resultado = _IniciarReprocessamento(dbContext, transactionContext);

                // Commit happens once, after all charges are handled, so one exception midway
                // discards the write-offs already made for earlier charges.
                transactionContext.Commit();

                // Logging comes after the commit, one compact JSON line per output entry joined by
                // newlines; an empty run logs an empty string.
                log.Debug(string.Join(Environment.NewLine, resultado.Resultado
                                                                    .Select(item => JsonSerializer
                                                                                        .Serialize(item, new JsonSerializerOptions
                                                                                        {
                                                                                            WriteIndented = false
                                                                                        }))));

                return resultado;
            }
            catch (Exception ex)
            {
                // Undoes every write-off from this run, including those of charges processed
                // before the exception.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<List<Contratos.ReprocessarBaixaDeContaAReceberOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Builds the result with SUCESSO status up front; the status never changes here, and
        /// per-charge failures are reported only through each entry's SucessoReprocessamento.
        /// </summary>
        private ResultadoOperacao<List<Contratos.ReprocessarBaixaDeContaAReceberOutput>> _IniciarReprocessamento
                                                                                            (
                                                                                                EnterpriseDBContext dbContext,
                                                                                                ITransactionContext transactionContext
                                                                                            )
        {
            ResultadoOperacao<List<Contratos.ReprocessarBaixaDeContaAReceberOutput>> resultado = new()
            {
                Resultado = new List<Contratos.ReprocessarBaixaDeContaAReceberOutput>(),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            List<Contratos.ReprocessarBaixaDeContaAReceberOutput> transacoesReprocessar = new();

            var cobrancaListaCobrancas = _ObterListaCobrancasReprocessar(dbContext);

            // Charges are handled in the order the query returns them, each against the same
            // dbContext and transaction.
            foreach (var cobranca in cobrancaListaCobrancas)
            {
                // If a charge has no history rows this is null and the payload access on the next
                // line throws, which sends control to the catch in Executar.
                var historicoRecente = _ObterHistoricoRecente(cobranca);

                Contratos.ResultadoPix<object> deserializar = new Common.DeserializarStringFormatoPix()
                                                                          .Executar(historicoRecente.PayloadWebhook);

                // Any return type other than Sucesso skips the charge silently, so it gets no
                // output entry and keeps its status.
                if (deserializar.TipoRetorno == TipoRetornoPix.Sucesso)
                {
                    // The cast relies on Dados holding a PixTransacao whenever the deserializer
                    // reports Sucesso.
                    var transacao = (Contratos.PixTransacao)deserializar.Dados;

                    var resultadoBaixa = _ReprocessarTransacoesPixPorCobranca(cobranca,
                                                                              historicoRecente,
                                                                              transacao,
                                                                              dbContext,
                                                                              transactionContext);

                    transacoesReprocessar.Add(_AvaliarResultadoReprocessamento(resultadoBaixa, transacao.Txid));
                }
            }

            resultado.Resultado = transacoesReprocessar;

            return resultado;
        }

        /// <summary>
        /// Selects only charges flagged for reprocessing by the exact status string, with their
        /// full history attached.
        /// </summary>
        private List<CobrancaPixAPrazo> _ObterListaCobrancasReprocessar(EnterpriseDBContext dbContext)
        {
            // The projection loads each charge together with its history rows; AsEnumerable moves
            // the last Select into memory, where plain assignment to the entity is allowed.
            return dbContext
                        .CobrancasPixAPrazo
                        .Where(c => c.Status.Equals("BAIXA_CONTAARECEBER_PIX_REPROCESSAR"))
                        .Select(c => new
                        {
                            Cobranca = c,
                            Historicos = c.Historicos.ToList()
                        })
                        .AsEnumerable()
                        .Select(x =>
                        {
                            // Attaches the loaded list so _ObterHistoricoRecente can read
                            // cobranca.Historicos without another query.
                            x.Cobranca.Historicos = x.Historicos;
                            return x.Cobranca;
                        })
                        .ToList();
        }

        /// <summary>
        /// Picks the entry with the latest CriadoEm; with entries at 10:00 and 12:00 the 12:00 one
        /// wins, and with none it returns null.
        /// </summary>
        private CobrancaPixAPrazoHistorico _ObterHistoricoRecente(CobrancaPixAPrazo cobranca)
        {
            return cobranca.Historicos
                            .OrderByDescending(h => h.CriadoEm)
                            .FirstOrDefault();
        }

        /// <summary>
        /// Runs the write-off with the user and raw payload from the newest history entry, tags the
        /// origin with this class's type, and shares the caller's dbContext and transaction so the
        /// change joins this run's commit.
        /// </summary>
        private ResultadoOperacao<BaixaContaAReceberOutput> _ReprocessarTransacoesPixPorCobranca
                                                                (
                                                                    CobrancaPixAPrazo cobranca,
                                                                    CobrancaPixAPrazoHistorico ultimoHistorico,
                                                                    Contratos.PixTransacao transacao,
                                                                    EnterpriseDBContext dbContext,
                                                                    ITransactionContext transactionContext
                                                                )
        {
            // Realiza a baixa da conta a receber da cobrança
            var resultadoBaixa = new RealizarBaixaDeContaAReceber()
                                        .Executar(
                                                    cobranca,
                                                    ultimoHistorico.OidUsuario,
                                                    ultimoHistorico.PayloadWebhook,
                                                    transacao,
                                                    typeof(ReprocessarBaixaDeContaAReceber),
                                                    dbContext,
                                                    transactionContext,
                                                    new Usuario.ObterDadosUsuario()
                                                 );
            return resultadoBaixa;
        }

        /// <summary>
        /// Maps a write-off result to an output entry, always carrying the Pix txid so failures can
        /// still be traced.
        /// </summary>
        private Contratos.ReprocessarBaixaDeContaAReceberOutput _AvaliarResultadoReprocessamento
                                                                    (
                                                                        ResultadoOperacao<BaixaContaAReceberOutput> resultadoTransacao,
                                                                        string Txid
                                                                    )
        {
            // Any status other than SUCESSO counts as failure, and the entry then leaves
            // AtoFinanceiroNome and AtoFinanceiroOid unset.
            if (resultadoTransacao.Status != StatusOperacao.SUCESSO)
            {
                return new Contratos.ReprocessarBaixaDeContaAReceberOutput
                {
                    SucessoReprocessamento = false,
                    PixTxid = Txid
                };
            }

            return new Contratos.ReprocessarBaixaDeContaAReceberOutput
            {
                AtoFinanceiroNome = resultadoTransacao.Resultado.AtoFinanceiroNome,
                AtoFinanceiroOid = resultadoTransacao.Resultado.AtoFinanceiroOid,
                SucessoReprocessamento = true,
                PixTxid = Txid
            };

        }
    }
}
