/*
 * Reverses a receipt note's conference back to awaiting conference. Executar opens a transaction,
 * checks the user, that the note exists and that its latest entry/exit log status allows the
 * reversal, and only then runs the changes. The changes append a new entry/exit log and, when one
 * exists, a copy of the latest operation log. They then bulk-delete the note's exclusivity and
 * conference rows and reopen its complement. Every write shares the caller's dbContext and
 * transaction, so an exception anywhere rolls all of them back.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Coletor
{
    public class EstornarColetor
    {
        /// <summary>
        /// Both the validation-failure branch and the success branch commit. Any exception rolls
        /// back and is turned into a result by ObterResultadoOperacaoParaExcecao, so callers get a
        /// ResultadoOperacao rather than an exception.
        /// </summary>
        public ResultadoOperacao<EstornarColetorOutput> Executar(
           EstornarColetorInput dados,
           EnterpriseDBContext dbContext,
           ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation, so the validation reads and the later
                // writes run inside the same transaction.
                transactionContext.BeginTransaction(dbContext);
                var validacao = _ExecutarValidacoes(dados, dbContext);
                ResultadoOperacao<EstornarColetorOutput> resultado;

                if (validacao.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(dados, dbContext);
                }
                else
                {
                    // A failed rule becomes error E000A, with the pipeline's message substituted
                    // for the %mensagem placeholder, and no result value.
                    resultado = new ResultadoOperacao<EstornarColetorOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string>() { { "%mensagem", validacao.Mensagem } }
                            )
                        }
                    };
                }

                transactionContext.Commit();
                return resultado;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EstornarColetorOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<EstornarColetorInput> _ExecutarValidacoes(EstornarColetorInput dados, EnterpriseDBContext dbContext)
        {
            // The first rule accepts OidUsuario only when it is exactly 1 or greater than 7, e.g.
            // 1 and 8 pass while 0, 5 and negative ids fail. The third rule reads the status of
            // the log with the highest NumeroOperacao for the note and requires it to be
            // ENVIO_PARA_COLETOR or EM_MANUTENCAO.
            return new PipelineValidacoes<EstornarColetorInput>(dados)
            .Adicionar(
                p => p.OidUsuario == 1 || p.OidUsuario > 7,
                "Usuário inválido."
            )
            .Adicionar(
                p => dbContext.NotasFiscaisEntradas.Any(x => x.NumeroOrdem == dados.NumeroOrdem),
                "Nota não encontrada."
            )
            .Adicionar(p =>
                new[] { Constantes.SituacaoConferenciaNotaFiscal.ENVIO_PARA_COLETOR, Constantes.SituacaoConferenciaNotaFiscal.EM_MANUTENCAO }.Contains(
                    dbContext.LogsOperacaoEntradaSaida
                    .Where(l => l.NumeroOrdem == dados.NumeroOrdem)
                    .OrderByDescending(l => l.NumeroOperacao)
                    .Select(l => l.SituacaoNota)
                    .FirstOrDefault())
                , "Nota não pode ser estornada.")
            .Executar();
        }

        public ResultadoOperacao<EstornarColetorOutput> _ContinuarAposValidacoes(
           EstornarColetorInput dados,
           EnterpriseDBContext dbContext
       )
        {

            // Runs first and saves its own changes. It reads the current latest log before
            // appending the new one.
            _AtualizarLogOperacaoEntradaSaida(dados, dbContext);

            // ExecuteDelete sends the delete straight to the database without the change tracker,
            // so no SaveChanges is needed. Exclusivity rows are matched on the order number as
            // text, e.g. 1234 matches Documento "1234".
            dbContext.ControleExclusividades.Where(x => x.Documento == dados.NumeroOrdem.ToString()).ExecuteDelete();

            dbContext.ConferePedidoItens.Where(x => x.NumeroOrdem == dados.NumeroOrdem).ExecuteDelete();

            dbContext.ConferePedidoItensLote.Where(x => x.NumeroOrdem == dados.NumeroOrdem).ExecuteDelete();

            dbContext.ConferePedidoListas.Where(x => x.NumeroOrdem == dados.NumeroOrdem).ExecuteDelete();

            // Sets the complement back to EmAberto. SaveChanges persists only this tracked change,
            // since the deletes above have already run.
            var complementoNota = dbContext.ComplementosNotaFiscalEntrada.FirstOrDefault(x => x.NumeroOrdem == dados.NumeroOrdem);
            complementoNota!.ConferenciaFinalizada = ConferenciaFinalizada.EmAberto;
            dbContext.SaveChanges();

            // Estornado is set to true only on this path, and only after every step above has
            // finished without throwing.
            var retorno = new EstornarColetorOutput { Estornado = true };
            return new ResultadoOperacao<EstornarColetorOutput>
            {
                Resultado = retorno,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// When the note has no entry/exit log, nothing is written here, and that includes the
        /// operation log.
        /// </summary>
        private void _AtualizarLogOperacaoEntradaSaida(EstornarColetorInput dados, EnterpriseDBContext dbContext)
        {
            var logEntradaSaida = _BuscarDadosLogOperacaoEntradaSaida(dados.NumeroOrdem, dbContext);

            if (logEntradaSaida != null)
            {
                var dataAtualBD = new ObterDataHoraBD().Executar(dbContext);

                // Copies the note's identifying fields from the latest log and stamps the new
                // entry with the database clock. It records the requesting user and sets the
                // status to AGUARDANDO_CONFERENCIA_MERCADORIA.
                var novaLogOperacaoEntradaSaida = new LogOperacaoEntradaSaida
                {
                    DataHora = dataAtualBD,
                    EstNota = logEntradaSaida.EstNota,
                    FilialAdicional = logEntradaSaida.FilialAdicional,
                    FilialAtualizada = logEntradaSaida.FilialAtualizada,
                    FilialNotaFiscal = logEntradaSaida.FilialNotaFiscal,
                    NumeroOrdem = logEntradaSaida.NumeroOrdem,
                    OidUsuario = dados.OidUsuario,
                    SituacaoNota = Constantes.SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFERENCIA_MERCADORIA,
                    TipoNotaFiscal = logEntradaSaida.TipoNotaFiscal
                };
                dbContext.LogsOperacaoEntradaSaida.Add(novaLogOperacaoEntradaSaida);
                dbContext.SaveChanges();

                // The text depends on the previous status: ENVIO_PARA_COLETOR gets the collector
                // wording, and any other status gets the maintenance wording. This lookup orders
                // by DataHora, while validation orders by NumeroOperacao.
                string ? referenciaTexto;
                if (logEntradaSaida.SituacaoNota == Constantes.SituacaoConferenciaNotaFiscal.ENVIO_PARA_COLETOR)
                {
                    referenciaTexto = "APP Conferência - Situação de conferência alterado de A (envio para o coletor) para 1 (ag conferência)";
                }
                else
                {
                    referenciaTexto = "APP Conferência - Situação de conferência alterado de 9 (em manut) para 1 (ag conferência)";
                }

                _AtualizarLogOperCad(
                        dados.NumeroOrdem,
                        dados.OidUsuario,
                        dados.Sistema,
                        referenciaTexto,
                        dbContext
                    );
            }
        }

        /// <summary>
        /// Appends a copy of the note's latest operation log with a fresh Oid from GerarOid, the
        /// database time, the fixed Opcao text, and the caller's user, system and reference. It
        /// writes nothing when the note has no operation log.
        /// </summary>
        private static void _AtualizarLogOperCad(int numeroOrdem, int oidUsuario, string sistema, string? referenciaTexto, EnterpriseDBContext dbContext)
        {
            var logOperacao = _BuscarDadosrLogoPerCad(numeroOrdem, dbContext);

            if (logOperacao != null)
            {
                var dataBD = new ObterDataHoraBD().Executar(dbContext);
                var novoLogOperacao = new LogOperacao
                {
                    Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                    NumeroOrdem = numeroOrdem,
                    Arquivo = logOperacao.Arquivo,
                    Data = dataBD,
                    CodigoOperacao = logOperacao.CodigoOperacao,
                    ClienteOid = logOperacao.ClienteOid,
                    Exportado = logOperacao.Exportado,
                    CodigoFilial = logOperacao.CodigoFilial,
                    Opcao = "APP conferência - API Rest Legado/[AlterarStatusParaAgConferencia]",
                    CodigoProduto = logOperacao.CodigoProduto,
                    HistoricoAlteracao = logOperacao.HistoricoAlteracao,
                    NumeroDocumento = logOperacao.NumeroDocumento,
                    Referencia = referenciaTexto,
                    Sistema = sistema,
                    UsuarioOid = oidUsuario
                };
                dbContext.LogsDeOperacao.Add(novoLogOperacao);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Finds the latest entry/exit log by DataHora, or null when there is none. AsNoTracking
        /// keeps the row out of the change tracker, since it is only used as a source of field
        /// values.
        /// </summary>
        public LogOperacaoEntradaSaida? _BuscarDadosLogOperacaoEntradaSaida(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var log = dbContext.LogsOperacaoEntradaSaida
            .AsNoTracking()
            .Where(x => x.NumeroOrdem == numeroOrdem)
            .OrderByDescending(x => x.DataHora)
            .FirstOrDefault();

            return log;
        }

        /// <summary>
        /// Finds the latest operation log for the order by Data, untracked, or null when none
        /// exists.
        /// </summary>
        private static LogOperacao? _BuscarDadosrLogoPerCad(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var log = dbContext
            .LogsDeOperacao
            .AsNoTracking()
            .Where(x => x.NumeroOrdem == numeroOrdem)
            .OrderByDescending(l => l.Data).FirstOrDefault();

            return log;
        }
    }

    public record EstornarColetorInput
    {
        public int NumeroOrdem { get; set; }
        public int OidUsuario { get; set; }
        /// <summary>
        /// Initialised with null! only to satisfy nullability, so the caller must supply it. It is
        /// written into the new operation log's Sistema.
        /// </summary>
        public string Sistema { get; set; } = null!;
    }

    public record EstornarColetorOutput
    {
        public bool Estornado { get; set; }
    }
}
