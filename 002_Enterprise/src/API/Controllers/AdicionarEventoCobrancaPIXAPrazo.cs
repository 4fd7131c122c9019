/*
 * Validates a request to add a generate or cancel event to a deferred-payment Pix charge, then
 * hands it to a Microkafka registrar and reports the outcome. Executar opens a transaction on the
 * database context, runs the validation pipeline, and either forwards the input to the registrar
 * or builds an E000A error carrying the first failure message. The stored charge is read once,
 * without tracking, and its Status decides which event kind is accepted. The transaction is
 * committed whether validation passes or fails; it is rolled back only when an exception escapes,
 * and that exception is converted into an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Relatorios;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Globalization;
using Enterprise.Logging;
using Enterprise.Utils;
using System.Text.Json;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Enterprise.Validacoes;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.UseCases.Contratos;

namespace Enterprise.UseCases.Evento
{
    public class AdicionarEventoCobrancaPIXAPrazo
    {
        /// <summary>
        /// Charge statuses that decide whether a new event is accepted. The first three allow a
        /// generation event and the last three allow a cancellation event.
        /// </summary>
        private const string NA_FILA_PROCESSAMENTO = "NA_FILA_PROCESSAMENTO";
        private const string GERAR_PIX = "GERAR_PIX";
        private const string PIX_GERADO_FALHA = "PIX_GERADO_FALHA";
        private const string PIX_GERADO_SUCESSO = "PIX_GERADO_SUCESSO";
        private const string CANCELAR_PIX = "CANCELAR_PIX";
        private const string PIX_CANCELADO_FALHA = "PIX_CANCELADO_FALHA";

        Log log = new Log("EventoPIXAPrazo");

        public ResultadoOperacao<AdiconarEventoSucessoOutput> Executar(
            PixAPrazoInput dados,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IRegistrarEnvioPixAPrazoMicrokafka registrarEnvioPixAPrazoKafka
        )
        {
            try
            {
                // The transaction starts before the charge lookup so the validation read and the
                // registration run inside it.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<PixAPrazoInput> podeExecutar = _ExecutarValidacoes(dados, dbContext);
                ResultadoOperacao<AdiconarEventoSucessoOutput> resultado;

                if (podeExecutar.DadosValidos)
                {
                    resultado = _ContinuarAposValidacao(dados, dbContext, transactionContext, registrarEnvioPixAPrazoKafka);
                }
                else
                {
                    resultado = new ResultadoOperacao<AdiconarEventoSucessoOutput>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
                    // The pipeline message is substituted into the E000A template through the
                    // %mensagem placeholder. Unlike the registrar-failure path, Resultado stays
                    // null here.
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", podeExecutar.Mensagem }
                            }
                        )
                    };
                }

                // Commit also runs on the validation-error path, so a rejected request still
                // closes the transaction normally.
                transactionContext.Commit();
                return resultado;
            }
            catch(Exception ex)
            {
                transactionContext.Rollback();
                // Any exception from validation, lookup or registration ends here after rollback
                // and is turned into an error result instead of being rethrown.
                return ObterResultadoOperacaoParaExcecao<AdiconarEventoSucessoOutput>.Obter(ex);
            }
        }


        public ResultadoValidacao<PixAPrazoInput> _ExecutarValidacoes (
            PixAPrazoInput dados,
            EnterpriseDBContext dbContext)
        {
            // Looked up once before the pipeline is built so that the rules testing existence and
            // status share the same row.
            CobrancaPixAPrazo cobranca = _ObterCobranca(dados.IDIntegracao, dbContext);



            PipelineValidacoes<PixAPrazoInput> validacoes = new PipelineValidacoes<PixAPrazoInput>(dados)
                // Validações relacionadas as integração com kafka
                .Adicionar(_ => !string.IsNullOrWhiteSpace(Env._("MICROKAFKA_HOST")) && !string.IsNullOrWhiteSpace(Env._("MICROKAFKA_PORT"))
                    , _ => "Variáveis de Ambiente 'MICROKAFKA_HOST' ou 'MICROKAFKA_PORT', não definidas.")

                // Validações de campos obrigatórios
                .Adicionar(a => !string.IsNullOrWhiteSpace(a.IDIntegracao)
                    , _ => "Campo 'IDIntegracao' é obrigatório")
                .Adicionar(a => cobranca != null
                    , a => $"IDIntegracao {a.IDIntegracao} não encontrado.")
                .Adicionar(a => _PermitePublicarEvento(a, cobranca.Status)
                    , a => _ObterMensagemStatusNaoPermitido(a, cobranca.Status))
                .Adicionar(a => a.Emails != null && a.Emails.Length > 0
                    , _ => "Campo 'Emails' é obrigatório")
                .Adicionar(a => _ValidarEmails(a.Emails)
                    , _ => "Campo 'Emails' está inválido")
                .Adicionar(a => a.NumeroPedido > 0
                    , _ => "Campo 'NumeroPedido' é obrigatório")
                .Adicionar(a => a.IDParcela > 0
                    , _ => "Campo 'IDParcela' é obrigatório")
                .Adicionar(a => a.Valor > 0
                    , _ => "Campo 'Valor' é obrigatório")
                .Adicionar(a => _EhFormatoData(a.DataVencimento)
                    , _ => "Campo 'DataVencimento' é obrigatório")
                .Adicionar(a => !string.IsNullOrWhiteSpace(a.CPFCNPJCliente) && (Validadores.ValidarCpf(a.CPFCNPJCliente) || Validadores.ValidarCnpj(a.CPFCNPJCliente))
                    , _ => "Campo 'CPFCNPJCliente' é obrigatório")
                .Adicionar(a => !string.IsNullOrWhiteSpace(a.NomeCliente)
                    , _ => "Campo 'NomeCliente' é obrigatório")
                .Adicionar(a => !string.IsNullOrWhiteSpace(a.ChavePIXRecebedor)
                    , _ => "Campo 'ChavePIXRecebedor' é obrigatório")
                .Adicionar(a => a.OIDContaBancaria > 0
                    , _ => "Campo 'OIDContaBancaria' é obrigatório")
                .Adicionar(a => a.OIDBanco > 0
                    , _ => "Campo 'OIDBanco' é obrigatório")
                .Adicionar(a => a.OIDContaAReceber > 0
                    , _ => "Campo 'OIDContaAReceber' é obrigatório");

            return validacoes.Executar();
        }

        bool _EhFormatoData(string valor)
        {
            // The length check rejects values such as a month or day written without a leading
            // zero (9 characters) before parsing. TryParseExact with the invariant culture then
            // rejects impossible dates.
            if (string.IsNullOrWhiteSpace(valor)) {
                return false;
            }
            if (valor.Length != 10) {
                return false;
            }
            return DateTime.TryParseExact(valor, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime data);
        }

        bool _ValidarEmails(string[] emails)
        {
            bool valido = true;

            // An empty array is rejected here even though the pipeline checks length before
            // calling this.
            if(emails.Length == 0)
            {
                valido = false;
            }

            if(valido == true)
            {
                // The loop stops at the first address that fails ValidarEmail, so the result is
                // true only when every entry passes.
                for(int i = 0; i < emails.Length && valido; i++)
                {
                    valido = Validadores.ValidarEmail(emails[i]);
                }
            }

            return valido;
        }

        /// <summary>
        /// Returns true when a charge with this IDIntegracao exists, reusing the same untracked
        /// lookup.
        /// </summary>
        public bool _ValidarIntegracao(string idIntegracao, EnterpriseDBContext dbContext)
        {
            return _ObterCobranca(idIntegracao, dbContext) != null;
        }

        CobrancaPixAPrazo _ObterCobranca(string idIntegracao, EnterpriseDBContext dbContext)
        {
            // Read-only query. It returns the first charge matching IDIntegracao, or null when
            // none matches.
            return dbContext.CobrancasPixAPrazo
                .AsNoTracking()
                .Where(c => c.IDIntegracao == idIntegracao)
                .FirstOrDefault();
        }

        bool _PermitePublicarEvento(PixAPrazoInput dados, string statusAtual)
        {
            // Any Cancelar value other than true takes the generation path. Only an explicit true
            // is checked against the cancellation statuses.
            if (dados.Cancelar != true)
            {
                return new[] { NA_FILA_PROCESSAMENTO, GERAR_PIX, PIX_GERADO_FALHA }.Contains(statusAtual);
            }

            return new[] { PIX_GERADO_SUCESSO, CANCELAR_PIX, PIX_CANCELADO_FALHA }.Contains(statusAtual);
        }

        string _ObterMensagemStatusNaoPermitido(PixAPrazoInput dados, string statusAtual)
        {
            // The wording follows the same Cancelar == true test as _PermitePublicarEvento, so the
            // message names the action that was rejected.
            string acaoAtual = dados.Cancelar == true ? "cancelamento" : "geração";
            return $"Cobrança Pix a Prazo [{dados.IDIntegracao}] está com status [{statusAtual}] e não permite novo evento de {acaoAtual}.";
        }

        public ResultadoOperacao<AdiconarEventoSucessoOutput> _ContinuarAposValidacao(
                PixAPrazoInput dados,
                EnterpriseDBContext dbContext,
                ITransactionContext transactionContext,
                IRegistrarEnvioPixAPrazoMicrokafka registrarEnvio) {


            // The registrar receives the validated input unchanged. Its Result carries a boolean
            // Resultado and, on failure, an Erro.
            var registrarKafka = registrarEnvio.Registrar(dados);

            if (!registrarKafka.Result.Resultado)
            {
                // The registrar's error code is passed through as is, and its message is prefixed
                // with context. Resultado is set with Sucesso false, so callers see both an ERRO
                // status and a failed output.
                return new ResultadoOperacao<AdiconarEventoSucessoOutput>()
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = registrarKafka.Result.Erro.CodigoErro,
                        Mensagem = $"Erro ao registrar CobrancaPix no Micro Kafka: {registrarKafka.Result.Erro.Mensagem}"
                    },
                    Resultado = new AdiconarEventoSucessoOutput() { Sucesso = false }
                };
            }

            // The success result carries no data beyond Sucesso true.
            return new ResultadoOperacao<AdiconarEventoSucessoOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new AdiconarEventoSucessoOutput() { Sucesso = true }
            };

        }

    }
}
