/*
 * Moves an existing PIX-on-term charge to a new status and appends a matching history row, all
 * inside one transaction. Executar opens the transaction and runs _ExecutarValidacoes. Only when
 * validation passes does it run _ContinuarAposValidacoes; a failed validation becomes an E000A
 * error result, and any exception rolls back. Validation looks the charge up by its integration id
 * and checks the requested status twice: against the list of known statuses, and against the
 * transitions _StatusPermitido allows from the current status. Both phases fetch the charge
 * through the same _ObterCobranca function with the same id and context pair.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.PixAPrazo.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.PixAPrazo
{
    public class AtualizarPixAPrazoeHistorico
    {
        /// <summary>
        /// Status codes that form the charge's state machine; they are compared case-sensitively
        /// against both the stored status and the requested one.
        /// </summary>
        private const string NA_FILA_PROCESSAMENTO = "NA_FILA_PROCESSAMENTO";
        private const string GERAR_PIX = "GERAR_PIX";
        private const string PIX_GERADO_SUCESSO = "PIX_GERADO_SUCESSO";
        private const string PIX_GERADO_FALHA = "PIX_GERADO_FALHA";
        private const string CANCELAR_PIX = "CANCELAR_PIX";
        private const string PIX_CANCELADO_SUCESSO = "PIX_CANCELADO_SUCESSO";
        private const string PIX_CANCELADO_FALHA = "PIX_CANCELADO_FALHA";
        private const string BAIXA_CONTAARECEBER_PIX_SUCESSO = "BAIXA_CONTAARECEBER_PIX_SUCESSO";
        private const string BAIXA_CONTAARECEBER_PIX_FALHA = "BAIXA_CONTAARECEBER_PIX_FALHA";
        private const string BAIXA_CONTAARECEBER_PIX_REPROCESSAR = "BAIXA_CONTAARECEBER_PIX_REPROCESSAR";
        private const string RESOLVIDO_MANUALMENTE = "RESOLVIDO_MANUALMENTE";
        public ResultadoOperacao<AtualizarPixAPrazoOutput> Executar(
            string idIntegracao,
            AtualizarPixAPrazoeHistoricoInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validado = _ExecutarValidacoes(idIntegracao, dados, dbContext);

                var resultado = validado.DadosValidos
                    ? _ContinuarAposValidacoes(idIntegracao, dados, usuario, dbContext)
                    : new ResultadoOperacao<AtualizarPixAPrazoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string>()
                                {
                                { "%mensagem", validado.Mensagem }
                                })
                        }
                    };

                // Commit also runs when validation fails; on that path nothing was added or
                // changed, so it only closes the transaction.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception, including one from SaveChanges, undoes the update and the history
                // insert, and is turned into an error result instead of being rethrown.
                transactionContext.Rollback();
                return Utils.ObterResultadoOperacaoParaExcecao<AtualizarPixAPrazoOutput>.Obter(ex);
            }
        }
        public Enterprise.Validacoes.ResultadoValidacao<AtualizarPixAPrazoeHistoricoInput> _ExecutarValidacoes(
            string idIntegracao,
            AtualizarPixAPrazoeHistoricoInput dados,
            EnterpriseDBContext dbContext)
        {
            var cobranca = _ObterCobranca((idIntegracao, dbContext));

            // The status check runs before the pipeline and is always evaluated. With no charge it
            // returns its not-found text, and an empty Status also fails it because an empty value
            // is not in the known list.
            var erroStatus = _ValidarStatus(cobranca, dados, dbContext);
            return new PipelineValidacoes<AtualizarPixAPrazoeHistoricoInput>(dados)
                .Adicionar(_ => cobranca != null, _ => "Registro não encontrado.")
                .Adicionar(a => !string.IsNullOrEmpty(a.Status), _ => "Campo Status é obrigatório.")
                .Adicionar(_ => string.IsNullOrEmpty(erroStatus), _ => erroStatus)
                .Executar();
        }

        public ResultadoOperacao<AtualizarPixAPrazoOutput> _ContinuarAposValidacoes(
            string idIntegracao,
            AtualizarPixAPrazoeHistoricoInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext)
        {
            // One database timestamp is shared by AtualizadoEm and the history's CriadoEm, so the
            // two rows line up.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            var cobranca = _ObterCobranca((idIntegracao, dbContext));
            // Reached only after validation has rejected a missing charge, so cobranca is expected
            // to be non-null here; Observacao is overwritten even when the input leaves it empty.
            cobranca.Status = dados.Status;
            cobranca.Observacao = dados.Observacao;
            cobranca.AtualizadoEm = dataHoraBD;

            dbContext.Update(cobranca);

            // Optional text fields are stored as empty strings rather than null, and a user with
            // no OidUsuario is recorded as 0.
            var historico = new CobrancaPixAPrazoHistorico() {
                IDIntegracaoCobrancaPIXAPrazo = cobranca.IDIntegracao,
                CriadoEm = dataHoraBD,
                Status = dados.Status,
                Observacao = string.IsNullOrEmpty(dados.Observacao) ? string.Empty : dados.Observacao,
                OidUsuario = usuario.OidUsuario.GetValueOrDefault(),
                RetornoRequisicao = string.IsNullOrEmpty(dados.RetornoRequisicao) ? string.Empty : dados.RetornoRequisicao,
                PayloadWebhook = string.IsNullOrEmpty(dados.PayloadWebhook) ? string.Empty : dados.PayloadWebhook
            };
            dbContext.Set<CobrancaPixAPrazoHistorico>().Add(historico);
            // A single SaveChanges writes both the status update and the new history row.
            dbContext.SaveChanges();

            // The full history is reloaded after saving, so the returned charge includes the new
            // entry, oldest first by CriadoEm.
            cobranca.Historicos = dbContext.Set<CobrancaPixAPrazoHistorico>().Where(h => h.IDIntegracaoCobrancaPIXAPrazo == cobranca.IDIntegracao).OrderBy(h => h.CriadoEm).ToList();

            return new ResultadoOperacao<AtualizarPixAPrazoOutput>()
            {
                Resultado = new AtualizarPixAPrazoOutput() { CobrancaPix = cobranca },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Transition table that returns, for a current status, the statuses it may move to; for
        /// example, PIX_GERADO_SUCESSO may go to CANCELAR_PIX or to either BAIXA outcome. No state
        /// lists itself, and NA_FILA_PROCESSAMENTO is never a target. The three terminal states and
        /// any unknown status return an empty array, so every request from them is rejected.
        /// </summary>
        private string[] _StatusPermitido(string statusAtual)
        {
            switch (statusAtual)
            {
                case NA_FILA_PROCESSAMENTO: return new[] { GERAR_PIX, PIX_GERADO_FALHA };
                case GERAR_PIX: return new[] { PIX_GERADO_SUCESSO, PIX_GERADO_FALHA };
                case PIX_GERADO_FALHA: return new[] { GERAR_PIX, RESOLVIDO_MANUALMENTE, CANCELAR_PIX };
                case PIX_GERADO_SUCESSO: return new[] { CANCELAR_PIX, BAIXA_CONTAARECEBER_PIX_SUCESSO, BAIXA_CONTAARECEBER_PIX_FALHA };
                case CANCELAR_PIX: return new[] { PIX_CANCELADO_SUCESSO, PIX_CANCELADO_FALHA };
                case PIX_CANCELADO_FALHA: return new[] { CANCELAR_PIX, RESOLVIDO_MANUALMENTE };
                case BAIXA_CONTAARECEBER_PIX_FALHA: return new[] { RESOLVIDO_MANUALMENTE, BAIXA_CONTAARECEBER_PIX_REPROCESSAR };
                case BAIXA_CONTAARECEBER_PIX_REPROCESSAR: return new[] { BAIXA_CONTAARECEBER_PIX_SUCESSO, BAIXA_CONTAARECEBER_PIX_FALHA };
                case BAIXA_CONTAARECEBER_PIX_SUCESSO:
                case PIX_CANCELADO_SUCESSO:
                case RESOLVIDO_MANUALMENTE: return Array.Empty<string>();
                default: return Array.Empty<string>();
            }
        }

        private string _ValidarStatus(CobrancaPixAPrazo cobranca, AtualizarPixAPrazoeHistoricoInput dados, EnterpriseDBContext dbContext)
        {
            var erro = "Registro não encontrado";
            if (cobranca == null)
            {
                return erro;
            }

            // Função de formatação "A ou B" para duas ou mais strings
            Func<string[], string> JoinComOu = items =>
                items == null || items.Length == 0 ? "" :
                items.Length == 1 ? items[0] :
                items.Length == 2 ? $"{items[0]} ou {items[1]}" :
                    $"{string.Join(", ", items.Take(items.Length - 1))} ou {items.Last()}";

            // Local que verifica o status digitado são valores válidos
            Func<string, string> validarStatusDoHistorico = status =>
            {
                // The full list of known statuses; a value outside this list is rejected before
                // the transition check, and the error text lists them all.
                var statusValidos = new[] {
                    NA_FILA_PROCESSAMENTO,
                    GERAR_PIX,
                    PIX_GERADO_SUCESSO,
                    PIX_GERADO_FALHA,
                    CANCELAR_PIX,
                    PIX_CANCELADO_SUCESSO,
                    PIX_CANCELADO_FALHA,
                    BAIXA_CONTAARECEBER_PIX_SUCESSO,
                    BAIXA_CONTAARECEBER_PIX_FALHA,
                    BAIXA_CONTAARECEBER_PIX_REPROCESSAR,
                    RESOLVIDO_MANUALMENTE
                };

                if (statusValidos.Contains(status))
                {
                    return string.Empty;
                }
                // Joining a one-element array returns that element, so the message is just the
                // JoinComOu text; for example, three items A, B and C become "A, B ou C".
                return "Status " + dados.Status + " não permitido. Status permitido: " + string.Join(',', new string[] { $"{JoinComOu(statusValidos)}" });
            };
            var mensagemValidarStatus = validarStatusDoHistorico(dados.Status);
            if (!string.IsNullOrEmpty(mensagemValidarStatus))
            {
                return mensagemValidarStatus;
            }

            // Obtém os valores possíveis com base no status
            string[] statusPermitidos = _StatusPermitido(cobranca.Status);

            // Verifica se o valor digitado não pode ser setado com base na situação atual da cobrança
            if (!statusPermitidos.Contains(dados.Status))
            {
                // From a terminal state statusPermitidos is empty, so JoinComOu gives "" and the
                // message ends right after "Status permitido: ".
                return "Status " + dados.Status + " não permitido. Status permitido: " + $"{JoinComOu(statusPermitidos)}";
            }

            return string.Empty;
        }

        /// <summary>
        /// Lookup keyed on the id and context pair; it returns the first charge with that
        /// IDIntegracao, or null when none exists.
        /// </summary>
        private readonly Func<(string idIntegracao, EnterpriseDBContext contexto), CobrancaPixAPrazo> _ObterCobranca = new MemoizeOneArgument<(string idIntegracao, EnterpriseDBContext contexto), CobrancaPixAPrazo>(input =>
        {
            var cobranca = input.contexto.CobrancasPixAPrazo.Where(c => c.IDIntegracao == input.idIntegracao).FirstOrDefault();

            return cobranca;
        }).Memoize();
    }
}
