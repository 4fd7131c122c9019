/*
 * Consumes InterCompany scheduling events from the AgendamentoInterCompany topic, settles the
 * payable and receivable titles each one describes, and records the outcome against the schedule's
 * Uid. Each event carries a token that getUsuarioLogado turns into the logged-in user under whom
 * the settlement runs. Iniciar loops forever, logging any error in one message before polling
 * again.
 */
using Confluent.Kafka;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Web;
using Newtonsoft.Json;

namespace Enterprise.Mensageria.EventHandlers
{
    /// <summary>
    /// Classe responsável por processar agendamentos de Inter Company recebidos via Kafka.
    /// </summary>
    public class ProcessarAgendamentoIntercompanyEventHandler
    {
        private Log log = new Log("ProcessarAgendamentoIntercompanyEventHandler");
        /// <summary>
        /// Resolves the user in three steps: token to user id and name, user id to company and
        /// branch, and user id to authorized branches. Null-conditional access means an unresolved
        /// token yields a UsuarioLogado with Logado false and null ids, not an exception. Branches
        /// are looked up only when an OidUsuario was found.
        /// </summary>
        public Func<string, EnterpriseDBContext, IObterDadosUsuarioPorToken, UsuarioLogado> getUsuarioLogado = (token, dbContext, getObterDadosUsuario) =>
        {
            // obtem usuario logado pelo token
            UseCases.Usuario.ObterDadosUsuario obterDadosUsuario = new UseCases.Usuario.ObterDadosUsuario();
            UseCases.Usuario.ObterDadosUsuarioPorTokenOutput? dadosUsuarioPorToken = getObterDadosUsuario.Executar(token, dbContext, obterDadosUsuario)?.Resultado;
            UseCases.Usuario.ObterDadosUsuarioOutput? dadosUsuario = new UseCases.Usuario.ObterDadosUsuario().Executar(
                dadosUsuarioPorToken?.OidUsuario, dbContext)?.Resultado;
            var filiais = dadosUsuarioPorToken?.OidUsuario == null ? null : new UseCases.Filial.ListarFiliaisAutorizadasPorUsuario()
                .Executar((int)dadosUsuarioPorToken.OidUsuario, dbContext, 0)?.Resultado?.Filiais;

            return new UsuarioLogado()
            {
                OidUsuario = dadosUsuarioPorToken?.OidUsuario,
                Nome = dadosUsuarioPorToken?.Nome,
                Token = token,
                Logado = dadosUsuarioPorToken?.OidUsuario != null ? true : false,
                OidEmpresa = dadosUsuario?.OidEmpresa,
                OidFilial = dadosUsuario?.OidFilial,
                FiliaisAutorizadas = filiais
            };
        };

        /// <summary>
        /// getDbContext is invoked separately for the user lookup, the settlement and the status
        /// update, and getTransactionContext is invoked once per status update.
        /// </summary>
        public void Iniciar(
            Func<EnterpriseDBContext> getDbContext,
            Func<ITransactionContext> getTransactionContext,
            Func<IObterDadosUsuarioPorToken> getObterDadosUsuario
        )
        {
            log.Info("Iniciando ProcessarAgendamentoIntercompanyEventHandler");
            try
            {
                var config = new ConsumerConfig
                {
                    GroupId = "AgendamentoInterCompany-ConsumerGroup",
                    BootstrapServers = ObterEnderecoMicroKafka._(),
                    MessageMaxBytes = 31457280
                };

                using (var consumer = new ConsumerBuilder<Ignore, string>(config).Build())
                {
                    consumer.Subscribe("AgendamentoInterCompany");

                    while (true)
                    {
                        try
                        {
                            // Consume returns null after 1000 ms without a message, and the loop
                            // then continues.
                            var consumeResult = consumer.Consume(1000);

                            string? payload = TryOrGet._(() => consumeResult?.Message?.Value, null);
                            if (payload == null)
                                continue;

                            // The raw JSON is not logged because it carries the user token.
                            log.Info("Processando Json recebido (token omitido)");

                            EventoCadastroAgendamentoIntercompanyInput dados = JsonConvert.DeserializeObject<EventoCadastroAgendamentoIntercompanyInput>(payload);

                            log.Info($"Processando Agendamento Uid: {dados.Uid}");

                            // PayloadRequisicao is itself a JSON string, deserialized a second
                            // time into the settlement input.
                            TitulosBaixarContasAPagarEReceberIntercompanyInput input = JsonConvert.DeserializeObject<TitulosBaixarContasAPagarEReceberIntercompanyInput>(dados.PayloadRequisicao);

                            log.Info("PayLoad recebido (token omitido)");

                            // The settlement runs as the user resolved from dados.Token.
                            ResultadoOperacao<BaixarContasAPagarEReceberIntercompanyOutput> resposta = new BaixarContasAPagarEReceberIntercompany().Executar(
                                input,
                                getUsuarioLogado(dados.Token, getDbContext(), getObterDadosUsuario()),
                                getDbContext());

                            // Records ProcessadoComSucesso or ProcessadoComErro for the Uid; on
                            // failure the stored text is the settlement's error message. If the
                            // settlement throws, this step is skipped and only the log keeps the
                            // error.
                            var respAtualizarRetornoRequisicao = new AtualizarRetornoRequisicaoInterCompany().Executar(
                                new AtualizarRetornoRequisicaoInterCompanyInput()
                                {
                                    Uid = dados.Uid,
                                    Status = resposta.Status == StatusOperacao.SUCESSO ?
                                                    AgendamentoIntercompanyStatus.ProcessadoComSucesso
                                                    : AgendamentoIntercompanyStatus.ProcessadoComErro,
                                    RetornoRequisicao = resposta.Status == StatusOperacao.SUCESSO ?
                                                            "Agendamento processado com sucesso."
                                                            : resposta.Erro.Mensagem
                                },
                                getDbContext(),
                                getTransactionContext());
                        }
                        catch (Exception ex)
                        {
                            log.Error(ObterStackTraceCompleta.Obter(ex));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when building or subscribing the consumer fails, which ends the
                // method.
                log.Error(ObterStackTraceCompleta.Obter(ex));
            }
        }
    }
}
