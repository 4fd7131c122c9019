/*
 * Ends application sessions that a connection tracker reports as idle longer than a timeout, in
 * seconds, read from the LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS environment variable. Executar
 * opens a transaction and runs the validation pipeline. Only if validation passes does it call
 * _ContinuarAposValidacoes; it then commits, and any exception rolls back and becomes an error
 * result. For each Oid from the tracker, the open SessaoAplicativo row is ended and its tokens are
 * expired by SQL. Its parent SessaoDeUso is also ended when no other open application session
 * shares it, and the Oid is dropped from the tracker.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Utils.Licenciamento;
using Enterprise.Validacoes;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Seguranca
{
    public class EncerrarSessoesAplicativoZumbis
    {
        /// <summary>
        /// Carries no data; validation checks only the environment, and the lambdas ignore the
        /// input.
        /// </summary>
        public record EncerrarSessoesAplicativoZumbisInput
        {
        }

        public record EncerrarSessoesAplicativoZumbisOutput
        {
            /// <summary>
            /// Set to the number of Oids the tracker returned, which includes Oids that had no open
            /// row in the database.
            /// </summary>
            public int QuantidadeSessoes { get; set; }
            public string Mensagem { get; set; } = null!;
            public List<SessaoEncerradaResumo> Resultados { get; set; } = null!;
        }

        public record SessaoEncerradaResumo
        {
            public int OidSessaoAplicativo { get; set; }
            /// <summary>
            /// Set to true on both paths that add a summary, whether the row was ended here or was
            /// already missing or closed.
            /// </summary>
            public bool SessaoEncerrada { get; set; }
            /// <summary>
            /// Taken from the tracker before the database row is loaded, so it is filled even when
            /// no open row is found.
            /// </summary>
            public DateTime UltimoContato { get; set; }
        }

        public ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput> Executar(
            EncerrarSessoesAplicativoZumbisInput? dados,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            ISessaoAplicativoConexaoTracker tracker
        )
        {
            try
            {
                // The transaction starts before validation so that the single Commit or Rollback
                // below covers every SaveChanges and raw SQL call made in the loop.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<EncerrarSessoesAplicativoZumbisInput> validacao =
                    _ExecutarValidacoes(dados!, dbContext);

                // A failed validation yields an E000A error that wraps the pipeline message, and
                // Commit still runs afterwards with nothing changed.
                ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput> resultado = validacao.DadosValidos
                    ? _ContinuarAposValidacoes(dados!, dbContext, tracker)
                    : new ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput>
                    {
                        Resultado = null!,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                "E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem! } }
                            )
                        }
                    };

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception excecao)
            {
                // Discards everything written by earlier iterations, including token expirations,
                // if any step throws.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EncerrarSessoesAplicativoZumbisOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Passes when the execution environment is DLL, whatever the variable holds; otherwise the
        /// variable must parse to an int above zero, so "300" passes while "0", "-5", "abc" or an
        /// empty value fail.
        /// </summary>
        public ResultadoValidacao<EncerrarSessoesAplicativoZumbisInput> _ExecutarValidacoes(
            EncerrarSessoesAplicativoZumbisInput? dados,
            EnterpriseDBContext dbContext
        ) =>
            new PipelineValidacoes<EncerrarSessoesAplicativoZumbisInput>(dados)
                .Adicionar(
                    (_) =>
                        ObterAmbienteDeExecucao._() == Ambiente.DLL ||
                        (!string.IsNullOrWhiteSpace(Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS")) &&
                         int.TryParse(Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS"), out int timeout) &&
                         timeout > 0),
                    (_) =>
                        "A variável de ambiente 'LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS' é obrigatória e deve ser um inteiro maior que zero."
                )
                .Executar();

        public ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput> _ContinuarAposValidacoes(
            EncerrarSessoesAplicativoZumbisInput dados,
            EnterpriseDBContext dbContext,
            ISessaoAplicativoConexaoTracker tracker
        )
        {
            // 1) Buscar timeout de sessão (em segundos) da env
            var timeoutSegundos = Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS").ToInt32();
            // For example, "300" gives a five-minute inactivity limit passed to the tracker.
            TimeSpan tempoMaximoInatividade = TimeSpan.FromSeconds(timeoutSegundos);

            // 2) Obter do tracker uma lista de Oids de SessaoAplicativo Zumbis
            List<int> sessoesZumbis = tracker.ObterSessoesPossivelmenteZumbis(tempoMaximoInatividade);

            // A null or empty list returns success with zero sessions and no database writes.
            if (sessoesZumbis is null || !sessoesZumbis.Any())
            {
                return new ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput>
                {
                    Resultado = new EncerrarSessoesAplicativoZumbisOutput
                    {
                        Mensagem = "Nenhuma sessão zumbi identificada para encerramento.",
                        QuantidadeSessoes = 0,
                        Resultados = new List<SessaoEncerradaResumo>()
                    },
                    Status = StatusOperacao.SUCESSO,
                    Erro = null
                };
            }

            // 3) Para cada Oid, tentar finalizar a sessão de aplicativo
            var resultadosSessoes = new List<SessaoEncerradaResumo>();

            foreach (int oidSessao in sessoesZumbis)
            {
                // One timestamp per iteration, so the application session and its parent usage
                // session get the same Termino.
                DateTime horaAtual = DateTime.Now;
                DateTime ultimoContato = tracker.ObterUltimaAtualizacao(oidSessao);

                // Carrega do banco a partir da tabela SessaoAplicativo
                SessaoAplicativo? sessaoAplicativo = dbContext.SessoesAplicativo
                    .Include(sa => sa.SessaoDeUso)
                    .FirstOrDefault(sa => sa.Oid == oidSessao && sa.Termino == null);

                // Only rows with Termino still null match, so an Oid that is unknown or already
                // ended lands here; it is still removed from the tracker and reported.
                if (sessaoAplicativo is null)
                {
                    // Se não encontrar (já encerrada ou inconsistência), remove do tracker e segue
                    tracker.RemoverSessaoAplicativo(oidSessao);
                    resultadosSessoes.Add(
                        new SessaoEncerradaResumo
                        {
                            OidSessaoAplicativo = oidSessao,
                            SessaoEncerrada = true,
                            UltimoContato = ultimoContato
                        }
                    );
                    continue;
                }

                // Finaliza sessão de aplicativo
                var sessaoUso = sessaoAplicativo.SessaoDeUso;
                sessaoAplicativo.Termino = horaAtual;
                // Appends a marker to Executavel so the row shows it was closed by this use case.
                sessaoAplicativo.Executavel = sessaoAplicativo.Executavel + " «Finalizada pelo caso de uso EncerrarSessoesAplicativoZumbis»";

                // The raw SQL runs immediately against the database rather than waiting for
                // SaveChanges.
                AjustarExpiracaoTokenSessao(sessaoAplicativo.Oid, dbContext);

                // This query reads the database, where this row's Termino is not yet saved, so the
                // current session has to be excluded explicitly by Oid.
                bool existemOutrasSessoesAplicativo = dbContext.SessoesAplicativo.Any(
                    sa => sa.Termino == null &&
                          sa.Oid != sessaoAplicativo.Oid &&
                          sa.SessaoDeUso.Oid == sessaoUso.Oid
                );

                // The usage session is ended only when this was its last open application session;
                // Situacao is set to 3 in that case.
                if (!existemOutrasSessoesAplicativo)
                {
                    sessaoUso.Termino = horaAtual;
                    sessaoUso.Situacao = 3;
                }

                // Saved per session inside the outer transaction, so later queries in the loop see
                // these changes.
                dbContext.SaveChanges();
                // The tracker entry is removed only after the save succeeds.
                tracker.RemoverSessaoAplicativo(sessaoAplicativo.Oid);

                resultadosSessoes.Add(
                    new SessaoEncerradaResumo
                    {
                        OidSessaoAplicativo = oidSessao,
                        SessaoEncerrada = true,
                        UltimoContato = ultimoContato
                    }
                );
            }

            // Each iteration adds exactly one summary, so QuantidadeSessoes equals
            // Resultados.Count here.
            return new ResultadoOperacao<EncerrarSessoesAplicativoZumbisOutput>
            {
                Resultado = new EncerrarSessoesAplicativoZumbisOutput
                {
                    Mensagem = "Processo de encerramento de sessões zumbis executado.",
                    QuantidadeSessoes = sessoesZumbis.Count,
                    Resultados = resultadosSessoes
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        private void AjustarExpiracaoTokenSessao(int oidSessaoAplicativo, EnterpriseDBContext dbContext)
        {
            // Backdates Expiracao by one day from the database server clock, so every token tied
            // to the session reads as expired.
            string sql =
                $@"UPDATE web.TokenUsuario
                SET Expiracao = DATEADD(DAY, -1, GETDATE())
                WHERE SessaoAplicativo = {oidSessaoAplicativo}";
            ExecutarSQL.Executar(dbContext, sql);
        }
    }
}
