/*
 * Registers a batch of WhatsApp message events through a MicroKafka registrar and records one
 * ControleMensageria row per item, all inside one database transaction. Executar opens the
 * transaction and checks the batch-level preconditions: the Kafka host and port are set, the
 * broker answers, and the user id is positive. It then either returns an E000A error or hands over
 * to _ContinuarAposValidacao, and commits in both cases. That method converts the inputs,
 * validates each item, sends the valid ones to the registrar and saves every control row with one
 * SaveChanges. A failing item doesn't fail the operation; it becomes an ERRO_CADASTRO row and
 * appears in the failure id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.WhatsappApi;

namespace Enterprise.UseCases.Evento
{
    public class AdicionarEventoMuWhatsappApi
    {
        /// <summary>
        /// Marks a row the registrar accepted; the output splits ids into success and failure lists
        /// by this value alone.
        /// </summary>
        private const string _STATUS_EM_FILA = "EM_FILA";
        /// <summary>
        /// Marks a row rejected either by per-item validation or by the registrar.
        /// </summary>
        private const string _STATUS_ERRO_CADASTRO = "ERRO_CADASTRO";

        private Logging.Log log = new Logging.Log("EventoMuWhatsappApi");

        /// <summary>
        /// Owns the transaction for the whole call; the caller supplies the context, the
        /// transaction context and the registrar, which is only used if batch validation passes.
        /// </summary>
        public ResultadoOperacao<AdicionarEventoWhatsappApiOutput> Executar(List<EventoMuWhatsappApiInput> dados, int OidUsuario, DB.EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext, IRegistrarEnvioWhatsappApiMicroKafka registrarEnvioWhatsappApiMicroKafka)
        {

            try
            {
                // Opened before validation so the control rows saved later in
                // _ContinuarAposValidacao are covered by this one transaction.
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(dados, OidUsuario, dbContext);
                var resultado = validacao.DadosValidos switch
                {
                    true => _ContinuarAposValidacao(dados, OidUsuario, dbContext, transactionContext, registrarEnvioWhatsappApiMicroKafka),
                    false => new ResultadoOperacao<AdicionarEventoWhatsappApiOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", validacao.Mensagem }
                            })
                        }
                    }
                };

                // Also reached when batch validation fails; the transaction is committed with
                // nothing written in that case.
                transactionContext.Commit();

                return resultado;

            }
            catch (Exception e)
            {
                // Any exception rolls back, including exceptions from the blocking .Result calls
                // inside the validations and the registrar.
                transactionContext.Rollback();
                // The exception is turned into an operation result, so callers get a result here
                // instead of an exception.
                return Utils.ObterResultadoOperacaoParaExcecao<AdicionarEventoWhatsappApiOutput>.Obter(e);
            }
        }

        public record EventoMuWhatsappApiInput
        {
            public string Telefone { get; set; }

            public string Mensagem { get; set; }

            /// <summary>
            /// May be null; the per-item checks use null-conditional access on this list.
            /// </summary>
            public List<UseCases.Contratos.AnexoWhatsappInput> Anexos { get; set; }
            public string TipoMensagem { get; set; }
			public int IdentificadorTipoMensagem { get; set; }

        }

        public record AdicionarEventoWhatsappApiOutput
        {
            /// <summary>
            /// Ids of the control rows whose status is EM_FILA.
            /// </summary>
            public List<int> IdsControleMensageriaSucesso { get; set; }

            /// <summary>
            /// Ids of the control rows with any other status, i.e. ERRO_CADASTRO.
            /// </summary>
            public List<int> IdsControleMensageriaFalha { get; set; }

            /// <summary>
            /// Set to true whenever the batch reaches processing, even if every item failed;
            /// per-item outcomes are in the id lists.
            /// </summary>
            public bool Sucesso { get; set; }

            public string Mensagem { get; set; }
        }

        /// <summary>
        /// These checks look only at the environment, the broker and the user id, never at the
        /// items, so one failure rejects the whole batch.
        /// </summary>
        public Validacoes.ResultadoValidacao<List<EventoMuWhatsappApiInput>> _ExecutarValidacoes(
            List<EventoMuWhatsappApiInput> dados,
            int OidUsuario,
            DB.EnterpriseDBContext dbContext)
        {
            var pipeline = new Validacoes.PipelineValidacoes<List<EventoMuWhatsappApiInput>>(dados)
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(Utils.Env._("MICROKAFKA_HOST")) &&
                         !string.IsNullOrWhiteSpace(Utils.Env._("MICROKAFKA_PORT")),
                    _ => "Variáveis de Ambiente 'MICROKAFKA_HOST' ou 'MICROKAFKA_PORT', não definidas.")
                .Adicionar(
                 _ => Mensageria.KafkaHelper.EstaDisponivel(1).Result,
                    _ => $"MicroKafka não está disponível.")
                .Adicionar(
                    _ => OidUsuario > 0,
                    _ => "Não foi possível obter o OidUsuario através do Token.");

            return pipeline.Executar();
        }

        /// <summary>
        /// Builds a one-to-one copy in the same order, so index i here matches dados[i];
        /// _ContinuarAposValidacao relies on that.
        /// </summary>
        public List<RegistrarEventoWhatsappApiInput> ConverterEntradaParaDadosDoRegistro(List<EventoMuWhatsappApiInput> dados)
        {
            var retorno = new List<RegistrarEventoWhatsappApiInput>();

            foreach (var item in dados)
            {
                retorno.Add(new RegistrarEventoWhatsappApiInput()
                {
                    Telefone = item.Telefone,
                    Mensagem = item.Mensagem,
                    Anexos = item.Anexos,
					TipoMensagem = item.TipoMensagem,
					IdentificadorTipoMensagem = item.IdentificadorTipoMensagem,
                });
            }

            return retorno;
        }
        public ResultadoOperacao<AdicionarEventoWhatsappApiOutput> _ContinuarAposValidacao(
            List<EventoMuWhatsappApiInput> dados,
            int OidUsuario,
            DB.EnterpriseDBContext dbContext,
            DB.TransactionContext.ITransactionContext transactionContext,
            IRegistrarEnvioWhatsappApiMicroKafka registrarEnvioWhatsappApiMicroKafka)
        {
            var dadosParaProcessar = ConverterEntradaParaDadosDoRegistro(dados);

            var resultado = new List<ResultadoOperacao<ResultadoRegistroKafka>>();
            var listaControleMensageria = new List<Models.ControleMensageria> { };

            for (int i = 0; i < dadosParaProcessar.Count; i++)
            {
                var evento = dadosParaProcessar[i];
                // The highest saved Id is read again for each item, but no rows are added until
                // after the loop, so the base stays fixed; e.g. with max Id 40 and three items the
                // ids are 41, 42 and 43, and with an empty table they are 1, 2 and 3.
                int idControleMensageria = (dbContext.ControleMensageria.Any()
                    ? dbContext.ControleMensageria.Max(c => c.Id) + 1
                    : 1) + i;
                // Each item takes its timestamp from the database clock.
                var dataHoraAtual = new ObterDataHoraBD().Executar(dbContext);

                // Serializes the caller's original item, not the converted one, so the stored
                // payload doesn't contain idControleMensageria.
                var payloadEntrada = Newtonsoft.Json.JsonConvert.SerializeObject(dados[i]);

                // Set before registering, so the event sent to the registrar carries its computed
                // control id.
                evento.idControleMensageria = idControleMensageria;

                var pipeline = new Validacoes.PipelineValidacoes<RegistrarEventoWhatsappApiInput>(evento)
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(evento.Telefone),
                    _ => $"O 'Telefone' não pode ser vazio.")
                .Adicionar(
                    _ => evento.Telefone.Length >= 3,
                    $"Telefone [{evento.Telefone}] inválido.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(evento.Mensagem) || evento.Anexos?.Count > 0,
                    _ => $"A mensagem ou anexos devem ser informados.");

                // Adds one rule per attachment; a null attachment or a blank file name fails it.
                evento.Anexos?.ForEach(anexo =>
                {
                    pipeline.Adicionar(
                    _ => anexo != null && !string.IsNullOrWhiteSpace(anexo.NomeArquivo),
                    _ => $"Não é permitido informar anexos sem o nome do arquivo.");
                });

                // A second rule per attachment checks that the content is Base64, so each
                // attachment adds two rules in all.
                evento.Anexos?.ForEach(anexo =>
                {
                    pipeline.Adicionar(
                    _ => anexo != null && Validacoes.Validadores.IsBase64String(anexo.Anexo),
                    _ => $"Anexo [{anexo.NomeArquivo}] não está em um formato válido (Base64).");
                });

                var validacao = pipeline.Executar();

                if (validacao.DadosValidos)
                {
                    // Blocks until the registrar answers; only items that pass validation reach
                    // this call.
                    var resultadoEnvio = registrarEnvioWhatsappApiMicroKafka.Registrar(evento).Result;
                    resultado.Add(resultadoEnvio);

                    var logMuPayments = new Models.ControleMensageria
                    {
                        OidUsuario = OidUsuario,
                        CriadoEm = dataHoraAtual,
                        Canal = "WHATSAPP",
                        PayloadEnvio = payloadEntrada,
                        RetornoRequisicao = resultadoEnvio.Status == StatusOperacao.SUCESSO ? "Sucesso" : Newtonsoft.Json.JsonConvert.SerializeObject(resultadoEnvio.Resultado.Mensagem),
                        Status = resultadoEnvio.Status == StatusOperacao.SUCESSO ? _STATUS_EM_FILA : _STATUS_ERRO_CADASTRO,
                        Tentativas = 0,
                        PayloadEntradaItem = payloadEntrada,
                        Observacao = resultadoEnvio.Status == StatusOperacao.SUCESSO ? _STATUS_EM_FILA : _STATUS_ERRO_CADASTRO
                    };
                    listaControleMensageria.Add(logMuPayments);
                }
                else
                {
                    var logMuPayments = new Models.ControleMensageria
                    {
                        OidUsuario = OidUsuario,
                        CriadoEm = dataHoraAtual,
                        Canal = "WHATSAPP",
                        PayloadEnvio = payloadEntrada,
                        RetornoRequisicao = $"Erro na validação dos dados: {validacao.Mensagem}",
                        Status = _STATUS_ERRO_CADASTRO,
                        Tentativas = 0,
                        PayloadEntradaItem = payloadEntrada,
                        Observacao = $"Erro na validação dos dados: {validacao.Mensagem}",
                    };
                    listaControleMensageria.Add(logMuPayments);
                }
            }

            // Every item gets exactly one row, valid or not, and all rows are saved together here.
            dbContext.ControleMensageria.AddRange(listaControleMensageria);
            dbContext.SaveChanges();

            // All on an empty list is true, so an empty batch gets the all-success message with
            // both id lists empty.
            var isSucesso = listaControleMensageria.All(c => c.Status == _STATUS_EM_FILA);
            var menssagem = isSucesso ? $"Todos os eventos foram registrados com sucesso para envio via MuWhatsApp Api." : $"Um ou mais eventos não puderam ser registrados. Verifique os detalhes na tabela de ControleMensageria.";


            // The status is SUCCESS for any processed batch; callers must check the failure ids or
            // the message to see which items failed.
            return new ResultadoOperacao<AdicionarEventoWhatsappApiOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new()
                {
                    IdsControleMensageriaFalha = listaControleMensageria.Where(c => c.Status != _STATUS_EM_FILA).Select(c => c.Id).ToList(),
                    IdsControleMensageriaSucesso = listaControleMensageria.Where(c => c.Status == _STATUS_EM_FILA).Select(c => c.Id).ToList(),
                    Sucesso = true,
                    Mensagem = menssagem
                },
                Erro = null
            };
        }
    }
}
