/*
 * Queues outgoing e-mail and WhatsApp messages for messaging events. For each input item, the code
 * looks up the event by its internal name. It then resolves a per-event context from the item's
 * ContextoOperacao JSON (branch, recipient, placeholder values, attachments), picks that branch's
 * message template and fills its placeholders. Next it checks the recipient's consent per channel
 * and builds one JSON send payload per channel. Each outcome is stored as ControleMensageria rows
 * (queued or error), each with one history row, all inside the transaction that Executar opens.
 * ReconstruirPayloadParaReprocessamento repeats the same resolution for one stored item and
 * channel without writing anything.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Instances carry no fields of their own. All per-item state travels in a
    /// ContextoEventoProcessado created by the resolvers, then completed by the caller and read by
    /// the channel-preparation methods.
    /// </summary>
    public class EnfileirarMensagens
    {
        /// <summary>
        /// Status for rows whose payload was built. Any status beginning with "ERRO_" is treated as
        /// a failure by the implicit conversion in ResultadoProcessamentoItem and by the per-status
        /// grouping in _ProcessarItem, so new error statuses must keep that prefix.
        /// </summary>
        private const string _STATUS_EM_FILA = "EM_FILA";
        private const string _STATUS_ERRO_CADASTRO = "ERRO_CADASTRO";
        /// <summary>
        /// Written only from the catch block of _ProcessarItem, when an exception escapes the
        /// normal validation ladder for an item.
        /// </summary>
        private const string _STATUS_ERRO_APLICACAO = "ERRO_APLICACAO";
        /// <summary>
        /// IGNORADO results write no database rows, and because the status lacks the "ERRO_" prefix
        /// they count as successes in the totals.
        /// </summary>
        private const string _STATUS_IGNORADO = "IGNORADO";
        /// <summary>
        /// Observation texts are cut to this many characters by _LimitarObservacao before being
        /// stored in controle and history rows.
        /// </summary>
        private const int _TAMANHO_MAXIMO_OBSERVACAO = 500;
        /// <summary>
        /// Channel names are stored verbatim in ControleMensageria.Canal. Incoming channel strings
        /// are trimmed and upper-cased before being compared with these constants.
        /// </summary>
        private const string _CANAL_EMAIL = "EMAIL";
        private const string _CANAL_WHATSAPP = "WHATSAPP";
        /// <summary>
        /// Company-scoped parameter. When its value starts with "S", load-assembly events whose
        /// load items include a route-planner flag of 1 are rejected.
        /// </summary>
        private const string _PARAMETRO_BLOQUEAR_ROTEIRIZADOR = "BLOQUEAR_SERVICO_NOTIFICACAO_OPERACOES_COM_ROTEIRIZADOR_ENTREGAS";
        /// <summary>
        /// These five branch-scoped parameters must all be non-blank for e-mail preparation to
        /// succeed, and the port value must also parse as an int.
        /// </summary>
        private const string _PARAMETRO_EMAIL_REMETENTE = "EMAIL_RELATORIO_ENDERECO_REMETENTE";
        private const string _PARAMETRO_EMAIL_SERVIDOR = "EMAIL_RELATORIO_SERVIDOR_SMTP";
        private const string _PARAMETRO_EMAIL_PORTA = "EMAIL_RELATORIO_PORTA_COMUNICACAO_ENVIO_EMAIL";
        private const string _PARAMETRO_EMAIL_USUARIO = "EMAIL_RELATORIO_USUARIO_SMTP";
        private const string _PARAMETRO_EMAIL_SENHA = "EMAIL_RELATORIO_SENHA_REMETENTE";
        /// <summary>
        /// Exact names of the Aditivo additional-data entries read for consent. When no entry has
        /// this exact name, _DestinatarioAutorizadoPorDadoAdicional falls back to entries whose
        /// name contains "whatsapp" or "e-mail".
        /// </summary>
        private const string _DADO_ADICIONAL_RECEBER_WHATSAPP = "Receber notificação via whatsapp";
        private const string _DADO_ADICIONAL_RECEBER_EMAIL = "Receber notificação via e-mail";
        /// <summary>
        /// Matches either {{key}} or {key}; keys cannot contain braces. The double-brace
        /// alternative is tried first, so "{{Numero Pedido}}" is replaced whole. With masks Numero
        /// Pedido=123, the template "Pedido {{Numero Pedido}} {x}" becomes "Pedido 123 " because
        /// the unknown key x is removed.
        /// </summary>
        private static readonly Regex _regexMascaras = new(@"\{\{(?<mask>[^{}]+)\}\}|\{(?<mask2>[^{}]+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Branch and company data returned by _ObterDadosFilial with codes and names already
        /// trimmed. OidEmpresa scopes company parameters, and CodigoFilial selects templates and
        /// e-mail parameters.
        /// </summary>
        private class DadosFilial
        {
            public string CodigoFilial { get; set; }
            public int OidFilial { get; set; }
            public int OidEmpresa { get; set; }
            public string NomeEmpresa { get; set; }
            public string NomeFilial { get; set; }
        }

        /// <summary>
        /// Working state for one item. A resolver fills branch, recipient, document numbers,
        /// ComplNF flags, masks and attachments. The caller then sets Evento, OidUsuario and
        /// ModeloMensagem before the channel methods read it. Every setter returns this so
        /// resolvers can chain calls.
        /// </summary>
        private class ContextoEventoProcessado
        {
            public Models.EventoMensageria Evento { get; set; }
            public Enterprise.Models.ModeloMensagem ModeloMensagem { get; set; }
            public int OidUsuario { get; set; }
            /// <summary>
            /// Values above 7 make the code read the person's Comunicacoes and Aditivo records. A
            /// value of 7 or less, including 0 when no client was found, makes it fall back to the
            /// ComplNF flags and phone number below.
            /// </summary>
            public int OidPessoa { get; set; }
            public int? NumeroOrdem { get; set; }
            public int? NumeroPedido { get; set; }
            public int? NumeroCarga { get; set; }
            public string CodigoFilial { get; set; }
            public int OidFilial { get; set; }
            public int OidEmpresa { get; set; }
            /// <summary>
            /// Copied from the invoice complement. Only an explicit true authorizes the channel for
            /// recipients with OidPessoa of 7 or less; null counts as not authorized.
            /// </summary>
            public bool? ReceberNotificacaoWhatsappComplNF { get; set; }
            public bool? ReceberNotificacaoEmailComplNF { get; set; }
            public string CelularComplNF { get; set; }
            /// <summary>
            /// Keys are compared case-insensitively, so a template placeholder {numero pedido}
            /// finds the value stored under "Numero Pedido".
            /// </summary>
            public Dictionary<string, string> Mascaras { get; set; }
            public List<AnexoEmailInput> AnexosEmail { get; set; }
            public List<AnexoWhatsappInput> AnexosWhatsapp { get; set; }

            /// <summary>
            /// Contexts must be created here. This gives non-null mask and attachment collections
            /// and the case-insensitive comparer; a plain object initializer would leave them null.
            /// </summary>
            public static ContextoEventoProcessado Novo()
            {
                return new ContextoEventoProcessado
                {
                    Mascaras = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                    AnexosEmail = new List<AnexoEmailInput>(),
                    AnexosWhatsapp = new List<AnexoWhatsappInput>()
                };
            }

            /// <summary>
            /// Copies only the code and the two oids; the branch and company names reach templates
            /// through separately added masks.
            /// </summary>
            public ContextoEventoProcessado SetarFilial(DadosFilial filial)
            {
                CodigoFilial = filial.CodigoFilial;
                OidFilial = filial.OidFilial;
                OidEmpresa = filial.OidEmpresa;

                return this;
            }

            public ContextoEventoProcessado SetarDestinatario(int oidPessoa)
            {
                OidPessoa = oidPessoa;

                return this;
            }

            public ContextoEventoProcessado SetarNumeroOrdem(int numeroOrdem)
            {
                NumeroOrdem = numeroOrdem;
                return this;
            }

            public ContextoEventoProcessado SetarNumeroPedido(int numeroPedido)
            {
                NumeroPedido = numeroPedido;
                return this;
            }

            public ContextoEventoProcessado SetarNumeroCarga(int numeroCarga)
            {
                NumeroCarga = numeroCarga;
                return this;
            }

            public ContextoEventoProcessado SetarFlagsComplementoNf(bool? receberWhatsapp, bool? receberEmail, string celular)
            {
                ReceberNotificacaoWhatsappComplNF = receberWhatsapp;
                ReceberNotificacaoEmailComplNF = receberEmail;
                CelularComplNF = celular;

                return this;
            }

            /// <summary>
            /// Blank keys are ignored. A null value is stored as empty so the placeholder is
            /// removed rather than left in the text. A second call with the same key in any letter
            /// case overwrites the first.
            /// </summary>
            public ContextoEventoProcessado AdicionarMascara(string mascara, string valor)
            {
                if (!string.IsNullOrWhiteSpace(mascara))
                    Mascaras[mascara] = valor ?? string.Empty;

                return this;
            }

            /// <summary>
            /// The attachment is added only when both the file name and the content are non-blank;
            /// otherwise the call is silently a no-op.
            /// </summary>
            public ContextoEventoProcessado AdicionarAnexoEmail(string nomeArquivo, string anexoBase64)
            {
                if (!string.IsNullOrWhiteSpace(nomeArquivo) && !string.IsNullOrWhiteSpace(anexoBase64))
                    AnexosEmail.Add(new AnexoEmailInput
                    {
                        NomeArquivo = nomeArquivo,
                        Anexo = anexoBase64
                    });

                return this;
            }

            public ContextoEventoProcessado AdicionarAnexoWhatsapp(string nomeArquivo, string anexoBase64)
            {
                if (!string.IsNullOrWhiteSpace(nomeArquivo) && !string.IsNullOrWhiteSpace(anexoBase64))
                    AnexosWhatsapp.Add(new AnexoWhatsappInput
                    {
                        NomeArquivo = nomeArquivo,
                        Anexo = anexoBase64
                    });

                return this;
            }
        }

        /// <summary>
        /// Outcome of a resolver. Contexto is set only by Ok and MensagemErro only by Erro, so
        /// callers must test Sucesso before reading Contexto.
        /// </summary>
        private class ResultadoResolucaoContexto
        {
            public bool Sucesso { get; set; }
            public string MensagemErro { get; set; }
            public ContextoEventoProcessado Contexto { get; set; }

            public static ResultadoResolucaoContexto Ok(ContextoEventoProcessado contexto)
            {
                return new ResultadoResolucaoContexto
                {
                    Sucesso = true,
                    Contexto = contexto
                };
            }

            public static ResultadoResolucaoContexto Erro(string mensagem)
            {
                return new ResultadoResolucaoContexto
                {
                    Sucesso = false,
                    MensagemErro = mensagem
                };
            }
        }

        /// <summary>
        /// Outcome of preparing one channel. Erro keeps the channel name so an error row can still
        /// be written for that channel; CriarSucesso turns a null payload into an empty string.
        /// </summary>
        private class CanalPreparado
        {
            public bool Sucesso { get; set; }
            public string Canal { get; set; }
            public string PayloadEnvio { get; set; }
            public string MensagemErro { get; set; }

            public static CanalPreparado CriarSucesso(string canal, string payloadEnvio)
            {
                return new CanalPreparado
                {
                    Sucesso = true,
                    Canal = canal,
                    PayloadEnvio = payloadEnvio ?? string.Empty
                };
            }

            public static CanalPreparado Erro(string canal, string mensagemErro)
            {
                return new CanalPreparado
                {
                    Sucesso = false,
                    Canal = canal,
                    MensagemErro = mensagemErro
                };
            }
        }

        /// <summary>
        /// One item can yield several outputs, one per status group, so Resultados is a list.
        /// ItemComErro alone decides whether the item counts toward ItensComErro.
        /// </summary>
        private class ResultadoProcessamentoItem
        {
            public List<EnfileirarMensagemResultadoOutput> Resultados { get; set; }
            public bool ItemComErro { get; set; }

            /// <summary>
            /// Lets _ProcessarItem return the single output of _RegistrarErro or an ignored result
            /// directly. The item is flagged as failed when the status starts with "ERRO_" in any
            /// case, so IGNORADO and EM_FILA count as success.
            /// </summary>
            public static implicit operator ResultadoProcessamentoItem(EnfileirarMensagemResultadoOutput resultado)
            {
                return new ResultadoProcessamentoItem
                {
                    Resultados = new List<EnfileirarMensagemResultadoOutput> { resultado },
                    ItemComErro = resultado?.Status?.StartsWith("ERRO_", StringComparison.OrdinalIgnoreCase) == true
                };
            }
        }

        /// <summary>
        /// Opens a transaction, validates the whole list and processes every item. Item-level
        /// exceptions are absorbed by _ProcessarItem. Exceptions raised outside it, including while
        /// recording an item's error, land here and roll back every row written for earlier items
        /// too.
        /// </summary>
        public ResultadoOperacao<EnfileirarMensagensOutput> Executar(List<EnfileirarMensagemItemInput> dados, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Started before any database access so that every SaveChanges done while
                // processing items joins this single transaction.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(dados, usuario);

                ResultadoOperacao<EnfileirarMensagensOutput> retorno;

                if (resultadoValidacao.DadosValidos)
                {
                    retorno = _ContinuarAposValidacao(dados, usuario, dbContext);
                }
                else
                {
                    // On a validation failure nothing is written, and the pipeline message is
                    // substituted for %mensagem in error text E000A.
                    retorno = new ResultadoOperacao<EnfileirarMensagensOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
                }

                // Reached in both branches. After a validation failure the commit has no pending
                // changes to persist.
                transactionContext.Commit();
                return retorno;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();

                return Utils.ObterResultadoOperacaoParaExcecao<EnfileirarMensagensOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Runs three rules over the list in order. The user oid must be above 0, and a null
        /// usuario or null oid fails because the lifted comparison yields false. The list must not
        /// be null, and it must contain at least one item.
        /// </summary>
        public ResultadoValidacao<List<EnfileirarMensagemItemInput>> _ExecutarValidacoes(List<EnfileirarMensagemItemInput> dados, UsuarioLogado usuario)
        {
            var validacoes = new PipelineValidacoes<List<EnfileirarMensagemItemInput>>(dados)

                .Adicionar(
                    _ => usuario?.OidUsuario > 0,
                    _ => "Não foi possível obter o OidUsuario através do Token."
                )

                .Adicionar(
                    _ => dados != null,
                    _ => "Contrato de dados não foi respeitado. Informe uma lista de itens."
                )

                .Adicionar(
                    _ => dados?.Any() == true,
                    _ => "Informe pelo menos um item para enfileirar."
                );

            return validacoes.Executar();
        }

        /// <summary>
        /// Rebuilds the send payload for one existing controle row and channel from that row's
        /// stored input item JSON. It repeats the checks of _ProcessarItem but reports every
        /// failure as ErroValidacao and never writes to the database. The caller supplies the event
        /// id, user and channel instead of reading them from the item.
        /// </summary>
        public ResultadoOperacao<string> ReconstruirPayloadParaReprocessamento(int idControleMensageria, int idEvento, int oidUsuario, string canal, string payloadEntradaItem, EnterpriseDBContext dbContext)
        {
            try
            {
                if (dbContext == null)
                    return ResultadoOperacao<string>.ErroValidacao("Não foi possível obter o DBContext.");

                // A null payload becomes an empty string, for which the deserializer yields null
                // and the item check below rejects it. Malformed JSON throws a JsonException,
                // which is caught at the end of the method.
                var item = JsonConvert.DeserializeObject<EnfileirarMensagemItemInput>(payloadEntradaItem ?? string.Empty);

                if (item == null || !_ContextoOperacaoValido(item.ContextoOperacao))
                    return ResultadoOperacao<string>.ErroValidacao("Payload de entrada da mensageria inválido para reconstrução.");

                var evento = dbContext.EventosMensagerias
                    .AsNoTracking()
                    .SingleOrDefault(e => e.Id == idEvento);

                if (evento == null)
                    return ResultadoOperacao<string>.ErroValidacao("Evento de mensageria associado não encontrado.");

                if (!evento.Ativo)
                    return ResultadoOperacao<string>.ErroValidacao($"Evento [{evento.NomeInterno}] está desativado.");

                // " email " or "Email" normalizes to EMAIL. An unsupported name passes both
                // configuration checks below and is rejected by the third.
                var canalNormalizado = (canal ?? string.Empty).Trim().ToUpperInvariant();

                if (canalNormalizado == _CANAL_WHATSAPP && !evento.EnviarWhatsapp)
                    return ResultadoOperacao<string>.ErroValidacao($"Evento [{evento.NomeInterno}] não está configurado para envio por whatsapp.");

                if (canalNormalizado == _CANAL_EMAIL && !evento.EnviarEmail)
                    return ResultadoOperacao<string>.ErroValidacao($"Evento [{evento.NomeInterno}] não está configurado para envio por e-mail.");

                if (canalNormalizado != _CANAL_WHATSAPP && canalNormalizado != _CANAL_EMAIL)
                    return ResultadoOperacao<string>.ErroValidacao($"Canal [{canal}] não suportado para reconstrução do payload.");

                // The cast relies on _ContextoOperacaoValido having already confirmed that the
                // token is a non-empty JSON object.
                var resultadoContexto = _ResolverContextoEvento(
                    evento.NomeInterno,
                    (JObject)item.ContextoOperacao,
                    dbContext
                );

                if (!resultadoContexto.Sucesso)
                    return ResultadoOperacao<string>.ErroValidacao(resultadoContexto.MensagemErro);

                var contexto = resultadoContexto.Contexto;

                contexto.Evento = evento;
                contexto.OidUsuario = oidUsuario;

                // Unlike _ProcessarItem, where this case yields IGNORADO, reprocessing treats a
                // confirmed sale without a recipient above 7 as an error.
                if (_DeveIgnorarVendaConfirmadaSemDestinatario(evento.NomeInterno, contexto))
                    return ResultadoOperacao<string>.ErroValidacao($"Evento [{evento.NomeInterno}] não possui destinatário válido para mensageria.");

                // The template is matched by event id and exact branch code taken from the
                // resolved context. No ordering is applied if several rows match.
                var modelo = dbContext.ModelosMensagens
                    .AsNoTracking()
                    .Where(m => m.IdEvento == evento.Id)
                    .Where(m => m.codigoFilial == contexto.CodigoFilial)
                    .FirstOrDefault();

                if (modelo == null)
                    return ResultadoOperacao<string>.ErroValidacao($"Modelo de Mensagem [{evento.NomeInterno}] não cadastrado para a filial [{contexto.CodigoFilial}].");

                if (!modelo.Ativo)
                    return ResultadoOperacao<string>.ErroValidacao($"Modelo de Mensagem [{evento.NomeInterno}] cadastrado para a filial [{contexto.CodigoFilial}] está desativado.");

                contexto.ModeloMensagem = modelo;

                string mensagem;
                string assunto;
                CanalPreparado resultadoCanal;
                string payloadEnvio;

                // Only the requested channel is checked. For an EMAIL request the call passes
                // autorizadoEmail=false and autorizadoWhatsapp=true, so only the e-mail refusal
                // text is produced, and only when the event sends e-mail; otherwise the generic
                // no-valid-channel text is used.
                if (!_DestinatarioAutorizadoCanal(contexto, canalNormalizado, dbContext))
                {
                    var mensagemSemCanalValido = _ObterMensagemSemCanalValido(
                        evento,
                        contexto,
                        canalNormalizado != _CANAL_EMAIL,
                        canalNormalizado != _CANAL_WHATSAPP,
                        new List<string>()
                    );

                    return ResultadoOperacao<string>.ErroValidacao(mensagemSemCanalValido);
                }

                // Masks are applied before the channel is prepared. The subject uses the
                // template's Assunto when non-blank, and the event name otherwise.
                mensagem = _AplicarMascaras(modelo.TextoMensagem, contexto.Mascaras);

                assunto = _AplicarMascaras(
                    !string.IsNullOrWhiteSpace(modelo.Assunto) ? modelo.Assunto : evento.Nome ?? string.Empty,
                    contexto.Mascaras
                );

                resultadoCanal = canalNormalizado == _CANAL_WHATSAPP
                    ? _PrepararCanalWhatsapp(contexto, mensagem, dbContext)
                    : _PrepararCanalEmail(contexto, assunto, mensagem, dbContext);

                if (!resultadoCanal.Sucesso)
                    return ResultadoOperacao<string>.ErroValidacao(resultadoCanal.MensagemErro);

                payloadEnvio = resultadoCanal.PayloadEnvio;

                // The e-mail payload carries identificadorTipoEmail=0 from _PrepararCanalEmail, so
                // it is replaced with the given controle id. This makes the rebuilt payload point
                // at the same row as the first one did.
                if (canalNormalizado == _CANAL_EMAIL)
                {
                    var payloadEmailObj = JObject.Parse(payloadEnvio ?? "{}");
                    payloadEmailObj["identificadorTipoEmail"] = idControleMensageria;
                    payloadEnvio = payloadEmailObj.ToString(Formatting.None);
                }

                return ResultadoOperacao<string>.Sucesso(payloadEnvio);
            }
            catch (Newtonsoft.Json.JsonException jsonEx)
            {
                return ResultadoOperacao<string>.ErroValidacao("Payload de entrada da mensageria inválido para reconstrução: " + jsonEx.Message);       
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<string>.Obter(ex);
            }
        }

        /// <summary>
        /// Processes items in list order, sharing one database timestamp, and concatenates their
        /// outputs. Every item counts as processed, and successes are total minus failed items. For
        /// example, with one ERRO_CADASTRO, one IGNORADO and one queued item, ItensComErro is 1 and
        /// ItensComSucesso is 2. RequestId is a fresh GUID.
        /// </summary>
        public ResultadoOperacao<EnfileirarMensagensOutput> _ContinuarAposValidacao(List<EnfileirarMensagemItemInput> dados, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var resultados = new List<EnfileirarMensagemResultadoOutput>();
            // One value is read from the database clock so that all controle and history rows
            // written for this request share the same CriadoEm.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);
            // Value cannot be null here because validation already required OidUsuario to be above
            // 0.
            var oidUsuario = usuario.OidUsuario.Value;
            var itensComErro = 0;

            for (var indice = 0; indice < dados.Count; indice++)
            {
                var item = dados[indice];
                var resultadoItem = _ProcessarItem(indice, item, oidUsuario, dataHoraBD, dbContext);

                resultados.AddRange(resultadoItem.Resultados);

                if (resultadoItem.ItemComErro)
                    itensComErro = itensComErro + 1;
            }

            var itensComSucesso = dados.Count - itensComErro;

            return new ResultadoOperacao<EnfileirarMensagensOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new EnfileirarMensagensOutput
                {
                    RequestId = Guid.NewGuid().ToString(),
                    TotalItens = dados.Count,
                    ItensProcessados = dados.Count,
                    ItensComSucesso = itensComSucesso,
                    ItensComErro = itensComErro,
                    Resultados = resultados
                },
                Erro = null
            };
        }

        /// <summary>
        /// Walks a validation ladder for one item. Most failures write error rows through
        /// _RegistrarErro, one per relevant channel. An inactive event and a confirmed sale without
        /// a recipient return IGNORADO with no rows. On success it writes queued rows for prepared
        /// channels and error rows for failed ones, plus one history row each, and returns one
        /// output per status.
        /// </summary>
        private ResultadoProcessamentoItem _ProcessarItem(int indice, EnfileirarMensagemItemInput item, int oidUsuario, DateTime dataHoraBD, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null item or a null name becomes an empty string, which fails the next check.
                var nomeInternoEvento = (item?.NomeInternoEvento ?? string.Empty).Trim();

                if (string.IsNullOrWhiteSpace(nomeInternoEvento))
                    return _RegistrarErro(indice, string.Empty, _STATUS_ERRO_CADASTRO, $"O campo NomeInternoEvento [{indice}] não foi informado.", item, oidUsuario, dataHoraBD, dbContext);

                if (!_ContextoOperacaoValido(item?.ContextoOperacao))
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, $"O campo ContextoOperacao[{nomeInternoEvento}] não foi informado ou possui estrutura inválida.", item, oidUsuario, dataHoraBD, dbContext);

                // SingleOrDefault throws if two events share this internal name; the catch below
                // then records ERRO_APLICACAO.
                var evento = dbContext.EventosMensagerias
                    .AsNoTracking()
                    .SingleOrDefault(e =>
                        e.NomeInterno == nomeInternoEvento
                    );

                if (evento == null)
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, $"Evento [{nomeInternoEvento}] não cadastrado.", item, oidUsuario, dataHoraBD, dbContext);

                if (!evento.Ativo)
                    return new EnfileirarMensagemResultadoOutput
                    {
                        Indice = indice,
                        NomeInternoEvento = nomeInternoEvento,
                        Status = _STATUS_IGNORADO,
                        IdsControleMensageria = new List<EnfileirarMensagemCanalRegistroOutput>(),
                        Mensagem = $"Evento [{nomeInternoEvento}] está desativado."
                    };

                // The event id is passed along, but both flags are false, so _ObterCanaisParaErro
                // falls back to writing an error row for EMAIL and one for WHATSAPP.
                if (!evento.EnviarEmail && !evento.EnviarWhatsapp)
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, $"Evento [{nomeInternoEvento}] não possui configuração de envio de mensagem por e-mail e/ ou whatsapp.", item, oidUsuario, dataHoraBD, dbContext, evento.Id);

                var contextoOperacao = (JObject)item.ContextoOperacao;

                var resultadoContexto = _ResolverContextoEvento(
                    nomeInternoEvento,
                    contextoOperacao,
                    dbContext
                );

                // Every resolver rejection is stored as ERRO_CADASTRO. This covers absent fields,
                // unknown documents, transfer loads, route-planner loads, and invoices in the
                // wrong state.
                if (!resultadoContexto.Sucesso)
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, resultadoContexto.MensagemErro, item, oidUsuario, dataHoraBD, dbContext, evento.Id);

                var contexto = resultadoContexto.Contexto;

                contexto.Evento = evento;
                contexto.OidUsuario = oidUsuario;

                // Checked before the template lookup, so a confirmed sale without a recipient
                // above 7 never needs a template and leaves no rows.
                if (_DeveIgnorarVendaConfirmadaSemDestinatario(nomeInternoEvento, contexto))
                    return _RegistrarIgnorado(indice, nomeInternoEvento, $"Evento [{nomeInternoEvento}] não possui destinatário válido para mensageria.");

                var modelo = dbContext.ModelosMensagens
                    .AsNoTracking()
                    .Where(m => m.IdEvento == evento.Id)
                    .Where(m => m.codigoFilial == contexto.CodigoFilial)
                    .FirstOrDefault();

                if (modelo == null)
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, $"Modelo de Mensagem [{evento.NomeInterno}] não cadastrado para a filial [{contexto.CodigoFilial}].", item, oidUsuario, dataHoraBD, dbContext, evento.Id);

                // Here the template id is known, so the error rows reference both the event and
                // the template.
                if (!modelo.Ativo)
                    return _RegistrarErro(indice, nomeInternoEvento, _STATUS_ERRO_CADASTRO, $"Modelo de Mensagem [{evento.NomeInterno}] cadastrado para a filial [{contexto.CodigoFilial}] está desativado.", item, oidUsuario, dataHoraBD, dbContext, evento.Id, modelo.Id);

                contexto.ModeloMensagem = modelo;

                var mensagem = _AplicarMascaras(modelo.TextoMensagem, contexto.Mascaras);
                var assunto = _AplicarMascaras(
                    !string.IsNullOrWhiteSpace(modelo.Assunto) ? modelo.Assunto : evento.Nome ?? string.Empty,
                    contexto.Mascaras
                );

                var canaisPreparados = new List<CanalPreparado>();
                var canaisComErro = new List<CanalPreparado>();
                var errosCanais = new List<string>();

                // The && short-circuits, so consent queries run only for enabled channels. An
                // enabled but unauthorized channel ends up in neither list below. If the other
                // channel succeeds, that unauthorized channel gets no row at all.
                var autorizadoWhatsapp = evento.EnviarWhatsapp && _DestinatarioAutorizadoCanal(contexto, _CANAL_WHATSAPP, dbContext);
                var autorizadoEmail = evento.EnviarEmail && _DestinatarioAutorizadoCanal(contexto, _CANAL_EMAIL, dbContext);

                if (evento.EnviarWhatsapp && autorizadoWhatsapp)
                {
                    var resultadoCanalWhatsapp = _PrepararCanalWhatsapp(contexto, mensagem, dbContext);

                    if (resultadoCanalWhatsapp.Sucesso)
                    {
                        canaisPreparados.Add(resultadoCanalWhatsapp);
                    }
                    else
                    {
                        canaisComErro.Add(resultadoCanalWhatsapp);
                        errosCanais.Add(resultadoCanalWhatsapp.MensagemErro);
                    }
                }

                if (evento.EnviarEmail && autorizadoEmail)
                {
                    var resultadoCanalEmail = _PrepararCanalEmail(contexto, assunto, mensagem, dbContext);

                    if (resultadoCanalEmail.Sucesso)
                    {
                        canaisPreparados.Add(resultadoCanalEmail);
                    }
                    else
                    {
                        canaisComErro.Add(resultadoCanalEmail);
                        errosCanais.Add(resultadoCanalEmail.MensagemErro);
                    }
                }

                // When no channel was prepared, one error row is written per enabled channel. Its
                // message is the preparation error for that channel, or the not-authorized text
                // when the channel was never attempted.
                if (!canaisPreparados.Any())
                {
                    var canaisConfigurados = _ObterCanaisComErroPorCanalConfigurado(evento, contexto, canaisComErro);

                    return _RegistrarErroPorCanais(
                        indice,
                        nomeInternoEvento,
                        _STATUS_ERRO_CADASTRO,
                        canaisConfigurados,
                        item,
                        oidUsuario,
                        dataHoraBD,
                        dbContext,
                        evento.Id,
                        modelo.Id,
                        string.Empty
                    );
                }

                // Queued rows store the full send payload and the serialized input item; the
                // latter is what ReconstruirPayloadParaReprocessamento later deserializes.
                var controles = canaisPreparados
                    .Select(canal => new ControleMensageria
                    {
                        OidUsuario = oidUsuario,
                        CriadoEm = dataHoraBD,
                        Canal = canal.Canal,
                        PayloadEnvio = canal.PayloadEnvio,
                        RetornoRequisicao = string.Empty,
                        Status = _STATUS_EM_FILA,
                        IdEvento = evento.Id,
                        IdModeloMensagem = modelo.Id,
                        EnviadoEm = null,
                        EntregueEm = null,
                        Tentativas = 0,
                        PayloadEntradaItem = _SerializarItem(item),
                        Observacao = _STATUS_EM_FILA
                    })
                    .ToList();

                // Rows for channels whose preparation failed keep an empty payload and the
                // truncated failure message as Observacao.
                var controlesComErro = canaisComErro
                    .Select(canal => new ControleMensageria
                    {
                        OidUsuario = oidUsuario,
                        CriadoEm = dataHoraBD,
                        Canal = canal.Canal,
                        PayloadEnvio = string.Empty,
                        RetornoRequisicao = string.Empty,
                        Status = _STATUS_ERRO_CADASTRO,
                        IdEvento = evento.Id,
                        IdModeloMensagem = modelo.Id,
                        EnviadoEm = null,
                        EntregueEm = null,
                        Tentativas = 0,
                        PayloadEntradaItem = _SerializarItem(item),
                        Observacao = _LimitarObservacao(canal.MensagemErro)
                    })
                    .ToList();

                var todosControles = controles.Concat(controlesComErro).ToList();

                // This first save assigns the Ids needed below, both for the e-mail identifier and
                // for the history foreign keys.
                dbContext.ControleMensageria.AddRange(todosControles);
                dbContext.SaveChanges();

                var precisaAtualizarPayloadEmail = false;

                // Each queued e-mail payload is built with identificadorTipoEmail=0, so it is
                // patched with its own row Id. The entities are still tracked, so the second
                // SaveChanges writes the edited payloads.
                foreach (var controleEmail in controles.Where(r => String.Equals(r.Canal, _CANAL_EMAIL, StringComparison.OrdinalIgnoreCase)))
                {
                    var payloadEmailObj = JObject.Parse(controleEmail.PayloadEnvio ?? "{}");
                    payloadEmailObj["identificadorTipoEmail"] = controleEmail.Id;
                    controleEmail.PayloadEnvio = payloadEmailObj.ToString(Formatting.None);

                    precisaAtualizarPayloadEmail = true;
                }

                if (precisaAtualizarPayloadEmail)
                    dbContext.SaveChanges();

                // One history row per controle row, copying its status and observation.
                var historicos = todosControles
                    .Select(registro => new ControleMensageriaHistorico
                    {
                        IdControleMensageria = registro.Id,
                        CriadoEm = dataHoraBD,
                        Status = registro.Status,
                        RetornoRequisicao = string.Empty,
                        Observacao = registro.Observacao,
                        OidUsuario = oidUsuario
                    })
                    .ToList();

                dbContext.ControleMensageriaHistorico.AddRange(historicos);
                dbContext.SaveChanges();

                // Outputs are grouped by status. For example, a queued WhatsApp row and an e-mail
                // error row give two outputs: EM_FILA with the WhatsApp id and null Mensagem, and
                // ERRO_CADASTRO with the e-mail id and its distinct observations joined by spaces.
                var resultadosPorStatus = todosControles
                    .GroupBy(r => r.Status)
                    .Select(grupo => new EnfileirarMensagemResultadoOutput
                    {
                        Indice = indice,
                        NomeInternoEvento = nomeInternoEvento,
                        Status = grupo.Key,
                        IdsControleMensageria = grupo
                            .Select(r => new EnfileirarMensagemCanalRegistroOutput
                            {
                                Canal = r.Canal,
                                Id = r.Id
                            })
                            .ToList(),
                        Mensagem = grupo.Key.StartsWith("ERRO_", StringComparison.OrdinalIgnoreCase)
                            ? string.Join(" ", grupo.Select(r => r.Observacao).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct())
                            : null
                    })
                    .ToList();

                // The item counts as failed only when no channel was queued, so a partial success,
                // with one channel queued and one failed, is not an error item.
                return new ResultadoProcessamentoItem
                {
                    Resultados = resultadosPorStatus,
                    ItemComErro = !controles.Any()
                };
            }
            catch (Exception ex)
            {
                // Entities added before the exception are discarded so the SaveChanges inside
                // _RegistrarErro does not try to insert them again. No event id is passed, so
                // channels are looked up by event name.
                dbContext.ChangeTracker.Clear();

                return _RegistrarErro(indice, (item?.NomeInternoEvento ?? string.Empty).Trim(), _STATUS_ERRO_APLICACAO, $"Erro técnico ao processar o item [{indice}]: {ex.Message}", item, oidUsuario, dataHoraBD, dbContext);
            }
        }

        /// <summary>
        /// The phone number comes from the person's communications when OidPessoa is above 7,
        /// otherwise from ComplNF. Numbers with an explicit international prefix are formatted as
        /// they are; others are normalized. The message type is FILIAL with the branch oid when the
        /// company parameter HABILITAR_WHATSAPP_POR_FILIAL starts with "S"; otherwise it is PADRAO
        /// with 0.
        /// </summary>
        private CanalPreparado _PrepararCanalWhatsapp(ContextoEventoProcessado contexto, string mensagem, EnterpriseDBContext dbContext)
        {
            var celularDestinatario = _ObterWhatsappDestinatario(contexto, dbContext);

            // The error text names the person only when OidPessoa is above 7; otherwise it points
            // at the ComplNF phone field.
            if (string.IsNullOrWhiteSpace(celularDestinatario))
            {
                if (contexto.OidPessoa > 7)
                    return CanalPreparado.Erro(_CANAL_WHATSAPP, $"{_DescreverDestinatario(contexto)} não tem Telefone Celular ou WhatsApp cadastrado.");

                return CanalPreparado.Erro(_CANAL_WHATSAPP, "Destinatário não tem WhatsApp cadastrado (ComplNFFat.Celular).");
            }

            var telefoneDestinatarioParaEnvio = Validadores.TelefonePossuiPrefixoInternacionalExplicito(celularDestinatario)
                ? Validadores.FormatarTelefoneWhatsappParaEnvio(celularDestinatario)
                : Validadores.NormalizarTelefoneWhatsapp(celularDestinatario);

            // Validity is checked on the number as stored, not on the reformatted value placed in
            // the payload.
            if (!_TelefoneValido(celularDestinatario))
                return CanalPreparado.Erro(_CANAL_WHATSAPP, $"Número whatsapp ({celularDestinatario}) inválido.");                               

            var parametroHabilitarWhatsappFilial = _ObterParametro(_ParametrosInputEmpresa("HABILITAR_WHATSAPP_POR_FILIAL", contexto.OidEmpresa), dbContext);
            var habilitarWhatsappFilial = _ParametroAtivado(parametroHabilitarWhatsappFilial);

            // Attachments are copied into a new list, and no copy recipients are ever set.
            var payload = new EventoWhatsappInput
            {
                Telefone = telefoneDestinatarioParaEnvio, 
                ListaTelefoneCopia = new List<string>(),
                Mensagem = mensagem,
                Anexos = contexto.AnexosWhatsapp?.ToList() ?? new List<AnexoWhatsappInput>(),
                TipoMensagem = habilitarWhatsappFilial ? "FILIAL" : "PADRAO",
                IdentificadorTipoMensagem = habilitarWhatsappFilial ? contexto.OidFilial : 0
            };

            return CanalPreparado.CriarSucesso(
                _CANAL_WHATSAPP,
                JsonConvert.SerializeObject(payload)
            );
        }

        /// <summary>
        /// Needs at least one valid address (only recipients above 7 can have one), all five
        /// branch-scoped SMTP parameters and an integer port. SSL/TLS and authentication are always
        /// on. IdentificadorTipoEmail is left at 0 for the caller to replace with the controle row
        /// Id.
        /// </summary>
        private CanalPreparado _PrepararCanalEmail(ContextoEventoProcessado contexto, string assunto, string mensagem, EnterpriseDBContext dbContext)
        {
            var destinatariosEmail = _ObterEmailsDestinatario(contexto, dbContext);

            if (destinatariosEmail.Count == 0)
                return CanalPreparado.Erro(_CANAL_EMAIL, $"{_DescreverDestinatario(contexto)} não tem e-mail cadastrado (comunicação [E-mail NFe]).");

            // Each parameter is read with the context's branch code, so templates and SMTP
            // settings can differ per branch.
            var parametrosEmail = new[]
            {
                _PARAMETRO_EMAIL_REMETENTE,
                _PARAMETRO_EMAIL_SERVIDOR,
                _PARAMETRO_EMAIL_PORTA,
                _PARAMETRO_EMAIL_USUARIO,
                _PARAMETRO_EMAIL_SENHA
            }
            .Select(nome => new
            {
                Nome = nome,
                Valor = _ObterParametro(_ParametrosInputFilial(nome, contexto.CodigoFilial), dbContext).Valor
            })
            .ToList();

            // Blank parameters are listed by name in declaration order, so the message shows every
            // absent setting at once rather than only the first.
            var parametrosSemValor = parametrosEmail
                .Where(p => string.IsNullOrWhiteSpace(p.Valor))
                .Select(p => p.Nome)
                .ToList();

            if (parametrosSemValor.Any())
            {
                var mensagemParametrosNaoConfigurados = $"Existem parâmetros obrigatórios para envio de e-mail que não estão configurados. Parâmetros não configurados: {string.Join(", ", parametrosSemValor)}.";
                return CanalPreparado.Erro(_CANAL_EMAIL, mensagemParametrosNaoConfigurados);
            }

            // Single never throws here because each name occurs exactly once in the array above.
            if (!int.TryParse(
                parametrosEmail.Single(p => p.Nome == _PARAMETRO_EMAIL_PORTA).Valor,
                out int portaEmailParaEnvio))
            {
                return CanalPreparado.Erro(_CANAL_EMAIL, $"Parâmetro [EMAIL_RELATORIO_PORTA_COMUNICACAO_ENVIO_EMAIL] inválido para envio de e-mail.");
            }

            // The subject falls back to the event name and then to "Mensageria" when the masked
            // subject is blank.
            var payload = new EventoEmailInput
            {
                Remetente = parametrosEmail.Single(p => p.Nome == _PARAMETRO_EMAIL_REMETENTE).Valor,
                Assunto = !string.IsNullOrWhiteSpace(assunto) ? assunto : contexto.Evento?.Nome ?? "Mensageria",
                Destinatarios = destinatariosEmail,
                DestinatariosEmCopia = new List<string>(),
                DestinatariosEmCopiaOculta = new List<string>(),
                CorpoMensagem = mensagem,
                Anexos = contexto.AnexosEmail?.ToList() ?? new List<AnexoEmailInput>(),
                ServidorSMTP = parametrosEmail.Single(p => p.Nome == _PARAMETRO_EMAIL_SERVIDOR).Valor,
                PortaSMTP = portaEmailParaEnvio,
                Usuario = parametrosEmail.Single(p => p.Nome == _PARAMETRO_EMAIL_USUARIO).Valor,
                Senha = parametrosEmail.Single(p => p.Nome == _PARAMETRO_EMAIL_SENHA).Valor,
                SSLTLS = true,
                Autenticar = true,
                TipoEmail = TipoEmail.MENSAGERIA.ToString(),
                IdentificadorTipoEmail = 0,
                OidUsuario = contexto.OidUsuario,
                OidEmpresa = contexto.OidEmpresa
            };

            return CanalPreparado.CriarSucesso(_CANAL_EMAIL, JsonConvert.SerializeObject(payload));
        }

        /// <summary>
        /// For recipients above 7, consent is the person's Aditivo value; for the rest it is the
        /// ComplNF flag, which must be exactly true. Any channel name other than WHATSAPP or EMAIL
        /// returns false.
        /// </summary>
        private bool _DestinatarioAutorizadoCanal(ContextoEventoProcessado contexto, string canal, EnterpriseDBContext dbContext)
        {
            if (string.Equals(canal, _CANAL_WHATSAPP, StringComparison.OrdinalIgnoreCase))
            {
                if (contexto.OidPessoa > 7)
                    return _DestinatarioAutorizadoPorDadoAdicional(contexto.OidPessoa, _DADO_ADICIONAL_RECEBER_WHATSAPP, dbContext);

                return contexto.ReceberNotificacaoWhatsappComplNF == true;
            }

            if (string.Equals(canal, _CANAL_EMAIL, StringComparison.OrdinalIgnoreCase))
            {
                if (contexto.OidPessoa > 7)
                    return _DestinatarioAutorizadoPorDadoAdicional(contexto.OidPessoa, _DADO_ADICIONAL_RECEBER_EMAIL, dbContext);

                return contexto.ReceberNotificacaoEmailComplNF == true;
            }

            return false;
        }

        /// <summary>
        /// Reads the ValorTexto of the additional-data entry with the exact name. Only when that is
        /// blank does it retry with the first entry whose name contains "whatsapp" or "e-mail",
        /// without ordering. Authorization requires the trimmed value to equal "S" in any case, so
        /// "Sim" is refused here, although _ParametroAtivado would accept it.
        /// </summary>
        private bool _DestinatarioAutorizadoPorDadoAdicional(int oidPessoa, string nomeDadoAdicional, EnterpriseDBContext dbContext)
        {
            var valorAditivo = dbContext.Set<Enterprise.Models.Aditivo>()
                .AsNoTracking()
                .Where(a => a.ItemOid == oidPessoa)
                .Where(a => a.DadoAdicional != null && a.DadoAdicional.Valor == nomeDadoAdicional)
                .Select(a => a.ValorTexto)
                .FirstOrDefault();

            if (string.IsNullOrWhiteSpace(valorAditivo))
            {
                if (string.Equals(nomeDadoAdicional, _DADO_ADICIONAL_RECEBER_WHATSAPP, StringComparison.OrdinalIgnoreCase))
                {
                    valorAditivo = dbContext.Set<Enterprise.Models.Aditivo>()
                        .AsNoTracking()
                        .Where(a => a.ItemOid == oidPessoa)
                        .Where(a => a.DadoAdicional != null && a.DadoAdicional.Valor.Contains("whatsapp"))
                        .Select(a => a.ValorTexto)
                        .FirstOrDefault();
                }
                else if (string.Equals(nomeDadoAdicional, _DADO_ADICIONAL_RECEBER_EMAIL, StringComparison.OrdinalIgnoreCase))
                {
                    valorAditivo = dbContext.Set<Enterprise.Models.Aditivo>()
                        .AsNoTracking()
                        .Where(a => a.ItemOid == oidPessoa)
                        .Where(a => a.DadoAdicional != null && a.DadoAdicional.Valor.Contains("e-mail"))
                        .Select(a => a.ValorTexto)
                        .FirstOrDefault();
                }
            }

            return string.Equals(valorAditivo?.Trim(), "S", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The first channel error, when any exists, wins over everything else. Otherwise one
        /// refusal text is produced per enabled channel that is not authorized, worded by whether
        /// OidPessoa is above 7, and the texts are joined with spaces. When none applies, a generic
        /// text naming the event is returned.
        /// </summary>
        private string _ObterMensagemSemCanalValido(
            Models.EventoMensageria evento,
            ContextoEventoProcessado contexto,
            bool autorizadoEmail,
            bool autorizadoWhatsapp,
            List<string> errosCanais
        )
        {
            if (errosCanais.Any())
                return errosCanais.First();

            var erros = new List<string>();

            if (evento.EnviarEmail && !autorizadoEmail)
            {
                if (contexto.OidPessoa > 7)
                    erros.Add($"{_DescreverDestinatario(contexto)} não está configurado para receber notificação via e-mail (dado adicional [{_DADO_ADICIONAL_RECEBER_EMAIL}]).");
                else
                    erros.Add("Destinatário não está configurado para receber notificação via e-mail (ComplNFFat.ReceberNotificacaoEmail <> 1).");
            }

            if (evento.EnviarWhatsapp && !autorizadoWhatsapp)
            {
                if (contexto.OidPessoa > 7)
                    erros.Add($"{_DescreverDestinatario(contexto)} não está configurado para receber notificação via whatsapp (dado adicional [{_DADO_ADICIONAL_RECEBER_WHATSAPP}]).");
                else
                    erros.Add("Destinatário não está configurado para receber notificação via whatsapp (ComplNFFat.ReceberNotificacaoWhatsapp <> 1).");
            }

            if (!erros.Any())
                erros.Add($"Evento [{evento.NomeInterno}] não possui canal válido para envio.");

            return string.Join(" ", erros);
        }

        /// <summary>
        /// Builds one (channel, message) pair per channel enabled on the event, e-mail first. For
        /// example, with both channels enabled, e-mail failing on parameters and WhatsApp
        /// unauthorized, the result is EMAIL with the parameter message and WHATSAPP with the
        /// not-authorized text. With no channel enabled, both channels get not-authorized texts.
        /// </summary>
        private List<(string Canal, string Mensagem)> _ObterCanaisComErroPorCanalConfigurado(
            Models.EventoMensageria evento,
            ContextoEventoProcessado contexto,
            List<CanalPreparado> canaisComErro
        )
        {
            var canaisConfigurados = new List<(string Canal, string Mensagem)>();

            if (evento.EnviarEmail)
                canaisConfigurados.Add((_CANAL_EMAIL, _ObterMensagemErroCanal(contexto, canaisComErro, _CANAL_EMAIL)));

            if (evento.EnviarWhatsapp)
                canaisConfigurados.Add((_CANAL_WHATSAPP, _ObterMensagemErroCanal(contexto, canaisComErro, _CANAL_WHATSAPP)));

            if (!canaisConfigurados.Any())
            {
                canaisConfigurados.Add((_CANAL_EMAIL, _ObterMensagemCanalNaoAutorizado(contexto, _CANAL_EMAIL)));
                canaisConfigurados.Add((_CANAL_WHATSAPP, _ObterMensagemCanalNaoAutorizado(contexto, _CANAL_WHATSAPP)));
            }

            return canaisConfigurados;
        }

        /// <summary>
        /// Uses the first preparation error recorded for the channel, matched case-insensitively; a
        /// channel with no recorded error is reported as not authorized.
        /// </summary>
        private string _ObterMensagemErroCanal(ContextoEventoProcessado contexto, List<CanalPreparado> canaisComErro, string canal)
        {
            var erroCanal = canaisComErro
                .FirstOrDefault(item => string.Equals(item.Canal, canal, StringComparison.OrdinalIgnoreCase));

            if (erroCanal == null)
                return _ObterMensagemCanalNaoAutorizado(contexto, canal);

            return erroCanal.MensagemErro;
        }

        private static string _ObterMensagemCanalNaoAutorizado(ContextoEventoProcessado contexto, string canal)
        {
            var eEmail = string.Equals(canal, _CANAL_EMAIL, StringComparison.OrdinalIgnoreCase);

            if (contexto.OidPessoa > 7)
                return eEmail
                    ? $"{_DescreverDestinatario(contexto)} não está configurado para receber notificação via e-mail (dado adicional [{_DADO_ADICIONAL_RECEBER_EMAIL}])."
                    : $"{_DescreverDestinatario(contexto)} não está configurado para receber notificação via whatsapp (dado adicional [{_DADO_ADICIONAL_RECEBER_WHATSAPP}]).";

            return eEmail
                ? "Destinatário não está configurado para receber notificação via e-mail (ComplNFFat.ReceberNotificacaoEmail <> 1)."
                : "Destinatário não está configurado para receber notificação via whatsapp (ComplNFFat.ReceberNotificacaoWhatsapp <> 1).";
        }

        /// <summary>
        /// Produces "Cliente &lt;name&gt; (OID: n)" when the "Nome Cliente" mask is non-blank, and
        /// "Destinatário [n]" otherwise. A null context yields 7 as the oid shown.
        /// </summary>
        private static string _DescreverDestinatario(ContextoEventoProcessado contexto)
        {
            var oidPessoa = contexto?.OidPessoa ?? 7;

            var nomeCliente = contexto?.Mascaras != null
                && contexto.Mascaras.TryGetValue("Nome Cliente", out var valorNomeCliente)
                ? (valorNomeCliente ?? string.Empty).Trim()
                : string.Empty;

            if (!string.IsNullOrWhiteSpace(nomeCliente))
                return $"Cliente {nomeCliente} (OID: {oidPessoa})";

            return $"Destinatário [{oidPessoa}]";
        }

        /// <summary>
        /// Dispatches on the internal event name case-insensitively. The three
        /// delivery-confirmation events share one resolver, and any other name uses the generic
        /// resolver, so an event-specific resolver must be added before the final fallback.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverContextoEvento(
            string nomeInternoEvento,
            JObject contextoOperacao,
            EnterpriseDBContext dbContext
        )
        {
            if (string.Equals(nomeInternoEvento, "VENDA_CONFIRMADA", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoVendaConfirmada(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "MONTAGEM_DE_CARGA", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoMontagemDeCarga(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "NOTA_FISCAL_EM_ROTA_ENTREGA", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoNotaFiscalEmRotaEntrega(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "CONFIRMACAO_ENTREGA_TODOS_ITENS", StringComparison.OrdinalIgnoreCase)
                || string.Equals(nomeInternoEvento, "CONFIRMACAO_ENTREGA_ALGUNS_ITENS", StringComparison.OrdinalIgnoreCase)
                || string.Equals(nomeInternoEvento, "CONFIRMACAO_ENTREGA_NENHUM_ITEM", StringComparison.OrdinalIgnoreCase)
            )
                return _ResolverEventoConfirmacaoEntrega(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "NOTA_FISCAL_VENDA_EMITIDA", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoNotaFiscalVendaEmitida(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "NOTA_FISCAL_VENDA_CANCELADA", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoNotaFiscalVendaCancelada(contextoOperacao, dbContext);

            if (string.Equals(nomeInternoEvento, "ANIVERSARIO", StringComparison.OrdinalIgnoreCase))
                return _ResolverEventoAniversario(contextoOperacao, dbContext);

            return _ResolverEventoGenerico(nomeInternoEvento, contextoOperacao, dbContext);
        }

        /// <summary>
        /// Requires a positive NumeroOrdem with a matching sale, and the sale's branch must exist.
        /// The invoice complement and the outgoing invoice are optional lookups used as fallbacks
        /// for the order number, the recipient, the name, the consent flags and the phone.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoVendaConfirmada(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroOrdem não foi informado.");

            var venda = dbContext.VendasRegistradasCaixa
                .AsNoTracking()
                .Where(v => v.NumeroOrdem == numeroOrdem)
                .Select(v => new
                {
                    v.NumeroOrdem,
                    v.NumeroPedido,
                    v.CodigoFilial
                })
                .FirstOrDefault();

            if (venda == null)
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em VendassCad.NumOrd.");

            var dadosFilial = _ObterDadosFilial(venda.CodigoFilial, dbContext);

            if (dadosFilial == null)
                return ResultadoResolucaoContexto.Erro($"CodigoFilial [{venda.CodigoFilial}] não cadastrado.");

            var complementoNf = dbContext.ComplementoNotaFiscalFaturamento
                .AsNoTracking()
                .Where(c => c.NumeroDeOrdem == numeroOrdem)
                .Select(c => new
                {
                    c.RazaoSocial,
                    c.ReceberNotificacaoWhatsapp,
                    c.ReceberNotificacaoEmail,
                    c.Celular
                })
                .FirstOrDefault();

            var notaFiscal = dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Where(n => n.NumeroOrdem == numeroOrdem)
                .Select(n => new
                {
                    n.NumeroPedido,
                    n.CodigoCliente
                })
                .FirstOrDefault();

            // The sale's own order number is preferred. For example, a sale with NumeroPedido 0
            // and an invoice with NumeroPedido 55 gives 55, and with no invoice it gives 0.
            var numeroPedido = venda.NumeroPedido > 0
                ? venda.NumeroPedido
                : notaFiscal?.NumeroPedido ?? 0;

            // The order, and so its client, is read only when the sale itself has an order number;
            // an order number taken from the invoice does not trigger this lookup.
            var pedido = venda.NumeroPedido > 0
                ? dbContext.Pedidos
                    .AsNoTracking()
                    .Where(p => p.NumeroPedido == venda.NumeroPedido)
                    .Select(p => new
                    {
                        p.ClienteOid
                    })
                    .FirstOrDefault()
                : null;

            // The order's client is used when above 7, then the invoice's client when above 7,
            // else 0. A result of 0 later makes _ProcessarItem ignore the item.
            var oidPessoa = pedido?.ClienteOid > 7
                ? pedido.ClienteOid
                : notaFiscal?.CodigoCliente > 7
                    ? notaFiscal.CodigoCliente
                    : 0;

            // Without a recipient above 7, the name shown comes from the complement's company
            // name, or is empty.
            var nomePessoa = oidPessoa > 7
                ? _ObterNomePessoa(oidPessoa, dbContext)
                : complementoNf?.RazaoSocial ?? string.Empty;

            // "Numero Pedido" is set empty when the number is 0, so its placeholder disappears
            // from the text.
            var contexto = ContextoEventoProcessado.Novo()
                .SetarFilial(dadosFilial)
                .SetarNumeroOrdem(numeroOrdem)
                .SetarNumeroPedido(numeroPedido)
                .SetarDestinatario(oidPessoa)
                .SetarFlagsComplementoNf(
                    complementoNf?.ReceberNotificacaoWhatsapp,
                    complementoNf?.ReceberNotificacaoEmail,
                    complementoNf?.Celular
                )
                .AdicionarMascara("Numero Pedido", numeroPedido > 0 ? numeroPedido.ToString(CultureInfo.InvariantCulture) : string.Empty)
                .AdicionarMascara("Nome Cliente", nomePessoa)
                .AdicionarMascara("Nome Fantasia Empresa", dadosFilial.NomeEmpresa)
                .AdicionarMascara("Nome Fantasia Filial", dadosFilial.NomeFilial);

            return ResultadoResolucaoContexto.Ok(contexto);
        }

        /// <summary>
        /// Requires positive NumeroCarga and NumeroPedido, an existing load, an existing order, and
        /// at least one load item for that order. The branch comes from the first matching item.
        /// Two company parameters can then reject the load, and the recipient is the order's client
        /// without a threshold check.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoMontagemDeCarga(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroCarga", out var numeroCarga))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroCarga não foi informado.");

            if (!_CampoInteiroInformado(contextoOperacao, "NumeroPedido", out var numeroPedido))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroPedido não foi informado.");

            var cargaExiste = dbContext.ItensFaturados
                .AsNoTracking()
                .Any(i => i.NumeroCarga == numeroCarga);

            if (!cargaExiste)
                return ResultadoResolucaoContexto.Erro($"O NumeroCarga [{numeroCarga}] não existe em ItemFaturado.NumeroLista.");

            var pedido = dbContext.Pedidos
                .AsNoTracking()
                .FirstOrDefault(p => p.NumeroPedido == numeroPedido);

            if (pedido == null)
                return ResultadoResolucaoContexto.Erro($"O NumeroPedido [{numeroPedido}] não existe em PedicliCad.NumPed.");

            var itensCarga = dbContext.ItensFaturados
                .AsNoTracking()
                .Where(i => i.NumeroCarga == numeroCarga && i.NumeroPedido == numeroPedido)
                .ToList();

            if (!itensCarga.Any())
                return ResultadoResolucaoContexto.Erro($"O NumeroPedido [{numeroPedido}] não corresponde ao NumeroCarga [{numeroCarga}].");

            var dadosFilial = _ObterDadosFilial(itensCarga[0].CodigoFilial, dbContext);

            if (dadosFilial == null)
                return ResultadoResolucaoContexto.Erro($"CodigoFilial [{itensCarga[0].CodigoFilial}] não cadastrado.");

            // When the company adopts full load assembly, every load item's branch must equal the
            // billing branch resolved for the order, compared trimmed and case-insensitively;
            // otherwise the load is treated as a transfer and rejected. An empty resolved branch
            // skips the check.
            var parametroAdotarMontagemCargaCompleta = _ObterParametro(_ParametrosInputEmpresa(Enterprise.Utils.Parametros.NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA, dadosFilial.OidEmpresa), dbContext);

            if (_ParametroAtivado(parametroAdotarMontagemCargaCompleta))
            {
                var filialEmissao = _ResolverFilialEmissaoNotaPedido(numeroPedido, dbContext);

                if (!string.IsNullOrWhiteSpace(filialEmissao))
                {
                    var pertenceFilialEmissao = itensCarga.All(i =>
                        string.Equals((i.CodigoFilial ?? string.Empty).Trim(), filialEmissao.Trim(), StringComparison.OrdinalIgnoreCase)
                    );

                    if (!pertenceFilialEmissao)
                        return ResultadoResolucaoContexto.Erro($"A Carga [{numeroCarga}] gerada para o pedido [{numeroPedido}] não gera mensageria, pois é uma carga para uma operação de transferência.");
                }
            }

            var parametroBloquearRoteirizadorEntregas = _ObterParametro(_ParametrosInputEmpresa(_PARAMETRO_BLOQUEAR_ROTEIRIZADOR, dadosFilial.OidEmpresa), dbContext);

            if (_ParametroAtivado(parametroBloquearRoteirizadorEntregas))
            {
                // A single item with Roteirizador equal to 1 is enough to reject the whole load
                // while the block parameter is on.
                var possuiRoteirizador = itensCarga.Any(i => i.Roteirizador == 1);

                if (possuiRoteirizador)
                    return ResultadoResolucaoContexto.Erro($"A Carga [{numeroCarga}] gerada para o pedido [{numeroPedido}] não gera mensageria, pois possui integração com Roteirizador de Entrega.");
            }

            var nomePessoa = _ObterNomePessoa(pedido.ClienteOid, dbContext);

            var contexto = ContextoEventoProcessado.Novo()
                .SetarFilial(dadosFilial)
                .SetarNumeroPedido(numeroPedido)
                .SetarNumeroCarga(numeroCarga)
                .SetarDestinatario(pedido.ClienteOid)
                .AdicionarMascara("Numero Pedido", numeroPedido.ToString(CultureInfo.InvariantCulture))
                .AdicionarMascara("Nome Cliente", nomePessoa)
                .AdicionarMascara("Nome Fantasia Empresa", dadosFilial.NomeEmpresa)
                .AdicionarMascara("Nome Fantasia Filial", dadosFilial.NomeFilial);

            return ResultadoResolucaoContexto.Ok(contexto);
        }

        /// <summary>
        /// Requires that an expedition row still exists for the order number. The most recent
        /// history, by DataHistorico and then Id descending, must have SaiuParaEntrega true; a
        /// history with no rows also fails. The invoice is loaded with its XML for attachment.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoNotaFiscalEmRotaEntrega(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroOrdem não foi informado.");

            var existeExpedicao = dbContext.Expedicoes
                .AsNoTracking()
                .Any(e => e.NumeroOrdemNota == numeroOrdem);

            if (!existeExpedicao)
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em ExpedicCad.NordNota (nota fiscal já foi entregue).");

            var historicoMaisRecente = dbContext.HistoricosAtendimentosExpedicao
                .AsNoTracking()
                .Where(h => h.NumeroOrdem == numeroOrdem)
                .OrderByDescending(h => h.DataHistorico)
                .ThenByDescending(h => h.Id)
                .FirstOrDefault();

            if (historicoMaisRecente?.SaiuParaEntrega != true)
                return ResultadoResolucaoContexto.Erro("Nota Fiscal não está em rota de entrega;");

            var notaFiscal = dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Include(n => n.NotaEletronicaXml)
                .FirstOrDefault(n => n.NumeroOrdem == numeroOrdem);

            if (notaFiscal == null)
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em NFSaidaCad.NumOrd.");

            return _MontarContextoNotaFiscal(notaFiscal, dbContext);
        }

        /// <summary>
        /// The reverse of the en-route check: no expedition row may remain for the order number.
        /// The most recent history's TipoHistorico, trimmed, must equal "4"; otherwise the invoice
        /// is reported as not delivered.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoConfirmacaoEntrega(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroOrdem não foi informado.");

            var notaFiscal = dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Include(n => n.NotaEletronicaXml)
                .FirstOrDefault(n => n.NumeroOrdem == numeroOrdem);

            if (notaFiscal == null)
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em NFSaidaCad.NumOrd.");

            var existeExpedicao = dbContext.Expedicoes
                .AsNoTracking()
                .Any(e => e.NumeroOrdemNota == numeroOrdem);

            var historicoMaisRecente = dbContext.HistoricosAtendimentosExpedicao
                .AsNoTracking()
                .Where(h => h.NumeroOrdem == numeroOrdem)
                .OrderByDescending(h => h.DataHistorico)
                .ThenByDescending(h => h.Id)
                .FirstOrDefault();

            if (existeExpedicao || !string.Equals((historicoMaisRecente?.TipoHistorico ?? string.Empty).Trim(), "4", StringComparison.OrdinalIgnoreCase))
                return ResultadoResolucaoContexto.Erro("Nota Fiscal não entregue;");

            return _MontarContextoNotaFiscal(notaFiscal, dbContext);
        }

        /// <summary>
        /// After confirming that the invoice exists, it counts as issued only when it has no
        /// cancellation date, Atualizado is true, FlagEmissao is 1, and the complement's trimmed
        /// SituacaoNFe is "R" or "V" in any case.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoNotaFiscalVendaEmitida(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroOrdem não foi informado.");

            if (!_NotaFiscalSaidaExiste(numeroOrdem, dbContext))
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em NFSaidaCad.NumOrd.");

            var notaFiscal = dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Include(n => n.NotaEletronicaXml)
                .FirstOrDefault(n => n.NumeroOrdem == numeroOrdem);

            var complementoNotaFiscal = dbContext.ComplementosNotaFiscalSaida
                .AsNoTracking()
                .FirstOrDefault(c => c.NumeroOrdem == numeroOrdem);

            var situacaoNfe = (complementoNotaFiscal?.SituacaoNFe ?? string.Empty).Trim();

            var emitidaConfirmada = notaFiscal?.DataCancelamento == null
                                    && notaFiscal?.Atualizado == true
                                    && notaFiscal?.FlagEmissao == (byte)1
                                    && (string.Equals(situacaoNfe, "R", StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(situacaoNfe, "V", StringComparison.OrdinalIgnoreCase));

            if (!emitidaConfirmada)
                return ResultadoResolucaoContexto.Erro("Nota Fiscal não confirmada;");

            return _MontarContextoNotaFiscal(notaFiscal, dbContext);
        }

        /// <summary>
        /// The invoice counts as cancelled only when a cancellation date is set and Atualizado is
        /// false.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoNotaFiscalVendaCancelada(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.NumeroOrdem não foi informado.");

            if (!_NotaFiscalSaidaExiste(numeroOrdem, dbContext))
                return ResultadoResolucaoContexto.Erro($"O NumeroOrdem [{numeroOrdem}] não existe em NFSaidaCad.NumOrd.");

            var notaFiscal = dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Include(n => n.NotaEletronicaXml)
                .FirstOrDefault(n => n.NumeroOrdem == numeroOrdem);

            var canceladaConfirmada = notaFiscal?.DataCancelamento != null && notaFiscal?.Atualizado == false;

            if (!canceladaConfirmada)
                return ResultadoResolucaoContexto.Erro("Nota Fiscal não está cancelada;");

            return _MontarContextoNotaFiscal(notaFiscal, dbContext);
        }

        private bool _NotaFiscalSaidaExiste(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            return dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Any(n => n.NumeroOrdem == numeroOrdem);
        }

        /// <summary>
        /// Both OidPessoa (positive) and CodigoFilial are required, and both must exist. Only the
        /// name and company/branch masks are set, so order placeholders in the template become
        /// empty.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoAniversario(JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            if (!_CampoInteiroInformado(contextoOperacao, "OidPessoa", out var oidPessoa))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.OidPessoa não foi informado.");

            if (!_CampoTextoInformado(contextoOperacao, "CodigoFilial", out var codigoFilial))
                return ResultadoResolucaoContexto.Erro("O campo ContextoOperacao.CodigoFilial não foi informado.");

            var pessoa = dbContext.Pessoas
                .AsNoTracking()
                .FirstOrDefault(p => p.Oid == oidPessoa);

            if (pessoa == null)
                return ResultadoResolucaoContexto.Erro($"O ContextoOperacao.OidPessoa [{oidPessoa}] não existe em Pessoa.Oid.");

            var dadosFilial = _ObterDadosFilial(codigoFilial, dbContext);

            if (dadosFilial == null)
                return ResultadoResolucaoContexto.Erro($"O ContextoOperacao.CodigoFilial [{codigoFilial}] não existe em FilialCad.Filial.");

            var nomePessoa = (pessoa.Nome ?? string.Empty).Trim();

            var contexto = ContextoEventoProcessado.Novo()
                .SetarFilial(dadosFilial)
                .SetarDestinatario(oidPessoa)
                .AdicionarMascara("Nome Cliente", nomePessoa)
                .AdicionarMascara("Nome Fantasia Empresa", dadosFilial.NomeEmpresa)
                .AdicionarMascara("Nome Fantasia Filial", dadosFilial.NomeFilial);

            return ResultadoResolucaoContexto.Ok(contexto);
        }

        /// <summary>
        /// For any event without a dedicated resolver. The branch comes from
        /// ContextoOperacao.CodigoFilial or, if that is blank, from any template registered for the
        /// event. OidPessoa, NumeroPedido and NumeroOrdem are optional.
        /// </summary>
        private ResultadoResolucaoContexto _ResolverEventoGenerico(string nomeInternoEvento, JObject contextoOperacao, EnterpriseDBContext dbContext)
        {
            // The return value is ignored because the out value is already empty whenever the
            // field is absent or blank.
            _CampoTextoInformado(contextoOperacao, "CodigoFilial", out var codigoFilial);

            if (string.IsNullOrWhiteSpace(codigoFilial))
            {
                var idEvento = dbContext.EventosMensagerias
                    .AsNoTracking()
                    .Where(e => e.NomeInterno == nomeInternoEvento)
                    .Select(e => (int?)e.Id)
                    .FirstOrDefault();

                // When the event id is not found, the filter is false for every row, the branch
                // stays null, and the check below rejects the item.
                codigoFilial = dbContext.ModelosMensagens
                    .AsNoTracking()
                    .Where(m => idEvento != null && m.IdEvento == idEvento.Value)
                    .Select(m => m.codigoFilial)
                    .FirstOrDefault();
            }

            if (string.IsNullOrWhiteSpace(codigoFilial))
                return ResultadoResolucaoContexto.Erro($"Não foi possível resolver a filial para o Evento [{nomeInternoEvento}].");

            var dadosFilial = _ObterDadosFilial(codigoFilial, dbContext);

            if (dadosFilial == null)
                return ResultadoResolucaoContexto.Erro($"CodigoFilial [{codigoFilial}] não cadastrado.");

            // An absent, non-numeric or non-positive OidPessoa leaves 0 here, which routes consent
            // and contact lookups to the ComplNF fields, all null in this context.
            _CampoInteiroInformado(contextoOperacao, "OidPessoa", out var oidPessoa);

            var contexto = ContextoEventoProcessado.Novo()
                .SetarFilial(dadosFilial)
                .SetarDestinatario(oidPessoa)
                .AdicionarMascara("Nome Cliente", oidPessoa > 7 ? _ObterNomePessoa(oidPessoa, dbContext) : string.Empty)
                .AdicionarMascara("Nome Fantasia Empresa", dadosFilial.NomeEmpresa)
                .AdicionarMascara("Nome Fantasia Filial", dadosFilial.NomeFilial);

            if (_CampoInteiroInformado(contextoOperacao, "NumeroPedido", out var numeroPedido))
                contexto.SetarNumeroPedido(numeroPedido)
                        .AdicionarMascara("Numero Pedido", numeroPedido.ToString(CultureInfo.InvariantCulture));

            if (_CampoInteiroInformado(contextoOperacao, "NumeroOrdem", out var numeroOrdem))
                contexto.SetarNumeroOrdem(numeroOrdem);

            return ResultadoResolucaoContexto.Ok(contexto);
        }

        /// <summary>
        /// Shared by the invoice events. The recipient is the invoice's client code, the consent
        /// flags and phone come from the invoice complement, and number, series and value masks are
        /// added. The value uses invariant "0.00", so 1234.5 becomes "1234.50". When XML is stored,
        /// it is attached to both channels.
        /// </summary>
        private ResultadoResolucaoContexto _MontarContextoNotaFiscal(NotaFiscalSaida nota, EnterpriseDBContext dbContext)
        {
            var dadosFilial = _ObterDadosFilial(nota.CodigoFilial, dbContext);

            if (dadosFilial == null)
                return ResultadoResolucaoContexto.Erro($"CodigoFilial [{nota.CodigoFilial}] não cadastrado.");

            var complementoNotaFiscal = dbContext.ComplementoNotaFiscalFaturamento
                .AsNoTracking()
                .FirstOrDefault(c => c.NumeroDeOrdem == nota.NumeroOrdem);

            var nomePessoa = nota.CodigoCliente > 7
                ? _ObterNomePessoa(nota.CodigoCliente, dbContext)
                : complementoNotaFiscal?.RazaoSocial ?? string.Empty;

            var xmlNota = nota.NotaEletronicaXml?.ArquivoXml ?? string.Empty;
            var nomeArquivoXml = _GerarNomeArquivoXmlNotaFiscal(nota);
            // The XML_NotaFiscal mask holds the attachment's file name, not its content, and is
            // empty when no XML is stored.
            var anexoXml = string.IsNullOrWhiteSpace(xmlNota) ? string.Empty : nomeArquivoXml;

            var contexto = ContextoEventoProcessado.Novo()
                .SetarFilial(dadosFilial)
                .SetarNumeroOrdem(nota.NumeroOrdem)
                .SetarNumeroPedido(nota.NumeroPedido)
                .SetarDestinatario(nota.CodigoCliente)
                .SetarFlagsComplementoNf(
                    complementoNotaFiscal?.ReceberNotificacaoWhatsapp,
                    complementoNotaFiscal?.ReceberNotificacaoEmail,
                    complementoNotaFiscal?.Celular
                )
                .AdicionarMascara("Numero Pedido", nota.NumeroPedido > 0 ? nota.NumeroPedido.ToString(CultureInfo.InvariantCulture) : string.Empty)
                .AdicionarMascara("Nome Cliente", nomePessoa)
                .AdicionarMascara("Nome Fantasia Empresa", dadosFilial.NomeEmpresa)
                .AdicionarMascara("Nome Fantasia Filial", dadosFilial.NomeFilial)
                .AdicionarMascara("XML_NotaFiscal", anexoXml)
                .AdicionarMascara("Numero Nota Fiscal", (nota.NumeroNota ?? string.Empty).Trim())
                .AdicionarMascara("Serie Nota Fiscal", (nota.Serie ?? string.Empty).Trim())
                .AdicionarMascara("Valor Nota Fiscal", nota.ValorContabil.ToString("0.00", CultureInfo.InvariantCulture));

            if (!string.IsNullOrWhiteSpace(xmlNota))
            {
                // The XML is converted to base64 separately for each channel's attachment list.
                contexto.AdicionarAnexoEmail(nomeArquivoXml, _ObterBase64Anexo(xmlNota));
                contexto.AdicionarAnexoWhatsapp(nomeArquivoXml, _ObterBase64Anexo(xmlNota));
            }

            return ResultadoResolucaoContexto.Ok(contexto);
        }

        /// <summary>
        /// Returns null for a blank or unknown code. The lookup uses the trimmed code with an exact
        /// match, and the company name is read through the navigation first, then by a direct query
        /// on EmpresaOid when that is blank.
        /// </summary>
        private DadosFilial _ObterDadosFilial(string codigoFilial, EnterpriseDBContext dbContext)
        {
            if (string.IsNullOrWhiteSpace(codigoFilial))
                return null;

            var codigoFilialTratado = codigoFilial.Trim();

            var filial = dbContext.Filiais
                .AsNoTracking()
                .Include(f => f.Empresa)
                .FirstOrDefault(f => f.CodigoFilial == codigoFilialTratado);

            if (filial == null)
                return null;

            var nomeEmpresa = (filial.Empresa?.Nome ?? string.Empty).Trim();

            if (string.IsNullOrWhiteSpace(nomeEmpresa))
            {
                nomeEmpresa = dbContext.Empresa
                    .AsNoTracking()
                    .Where(e => e.Oid == filial.EmpresaOid)
                    .Select(e => e.Nome)
                    .FirstOrDefault() ?? string.Empty;
            }

            return new DadosFilial
            {
                CodigoFilial = (filial.CodigoFilial ?? string.Empty).Trim(),
                OidFilial = filial.Oid,
                OidEmpresa = filial.EmpresaOid,
                NomeFilial = (filial.Nome ?? string.Empty).Trim(),
                NomeEmpresa = nomeEmpresa.Trim()
            };
        }

        /// <summary>
        /// Returns null when the order does not exist. Otherwise it looks at the lowest-numbered
        /// order item. Without such an item, with a zero or null FaturamentoDireto, or with a blank
        /// pickup branch, it returns the order's branch. Otherwise it returns the transfer branch
        /// when set, else the pickup branch. For example, FaturamentoDireto 1, pickup "02" and an
        /// empty transfer branch give "02".
        /// </summary>
        private string _ResolverFilialEmissaoNotaPedido(int numeroPedido, EnterpriseDBContext dbContext)
        {
            var pedido = dbContext.Pedidos
                .AsNoTracking()
                .FirstOrDefault(p => p.NumeroPedido == numeroPedido);

            if (pedido == null)
                return null;

            var itemPedido = dbContext.ItensPedidos
                .AsNoTracking()
                .Where(i => i.NumeroPedido == numeroPedido)
                .OrderBy(i => i.NumeroItem)
                .FirstOrDefault();

            if (itemPedido == null)
                return (pedido.Filial ?? string.Empty).Trim();

            var faturamentoDireto = itemPedido.FaturamentoDireto ?? decimal.Zero;
            var codigoFilialRetirada = (itemPedido.CodigoFilialRetirada ?? string.Empty).Trim();
            var filialTransferencia = (itemPedido.FilialTransferencia ?? string.Empty).Trim();

            if (faturamentoDireto == decimal.Zero || string.IsNullOrWhiteSpace(codigoFilialRetirada))
                return (pedido.Filial ?? string.Empty).Trim();

            if (!string.IsNullOrWhiteSpace(filialTransferencia))
                return filialTransferencia;

            return codigoFilialRetirada;
        }

        /// <summary>
        /// Skips the query for oids of 7 or less and returns an empty string when the person or
        /// name is absent.
        /// </summary>
        private string _ObterNomePessoa(int oidPessoa, EnterpriseDBContext dbContext)
        {
            if (oidPessoa <= 7)
                return string.Empty;

            return dbContext.Pessoas
                .AsNoTracking()
                .Where(p => p.Oid == oidPessoa)
                .Select(p => p.Nome)
                .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// For recipients above 7, it reads communications in categories 1075 and 39619 ordered by
        /// Oid. The first non-blank 1075 value wins; otherwise the first non-blank 39619 value is
        /// used, possibly null. Other recipients use the ComplNF phone.
        /// </summary>
        private string _ObterWhatsappDestinatario(ContextoEventoProcessado contexto, EnterpriseDBContext dbContext)
        {
            if (contexto.OidPessoa > 7)
            {
                var valores = dbContext.Comunicacoes
                    .AsNoTracking()
                    .Where(c => c.ItemOid == contexto.OidPessoa)
                    .Where(c =>
                        c.CategoriaOid == 1075
                        || c.CategoriaOid == 39619)
                    .OrderBy(c => c.Oid)
                    .Select(c => new
                    {
                        c.CategoriaOid,
                        c.Valor
                    })
                    .ToList();

                var celular = valores
                    .Where(c => c.CategoriaOid == 1075)
                    .Select(c => c.Valor)
                    .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor));

                return celular ?? valores
                    .Where(c => c.CategoriaOid == 39619)
                    .Select(c => c.Valor)
                    .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor));
            }

            return contexto.CelularComplNF;
        }

        /// <summary>
        /// Only recipients above 7 have addresses, read from category 32979 in Oid order. Each
        /// value may hold several addresses separated by ';' or ','. Parts are trimmed, validated
        /// and de-duplicated case-insensitively, keeping first occurrences, so "x;y,X" with valid
        /// entries yields two addresses.
        /// </summary>
        private List<string> _ObterEmailsDestinatario(ContextoEventoProcessado contexto, EnterpriseDBContext dbContext)
        {
            if (contexto.OidPessoa <= 7)
                return new List<string>();

            var valores = dbContext.Comunicacoes
                .AsNoTracking()
                .Where(c => c.ItemOid == contexto.OidPessoa)
                .Where(c => c.CategoriaOid == 32979)
                .OrderBy(c => c.Oid)
                .Select(c => c.Valor)
                .ToList();

            return valores
                .SelectMany(email => (email ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(email => (email ?? string.Empty).Trim())
                .Where(email => !string.IsNullOrWhiteSpace(email))
                .Where(Validadores.ValidarEmail)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Never returns null. A failed lookup or a null result becomes an output with an empty
        /// Valor, which callers read as an unconfigured or disabled parameter.
        /// </summary>
        private ObterParametroOutput _ObterParametro(ObterParametroInput input, EnterpriseDBContext dbContext)
        {
            var resultadoParametro = new ObterParametros().Executar(input, dbContext, true);

            if (resultadoParametro.Status == StatusOperacao.SUCESSO && resultadoParametro.Resultado != null)
                return resultadoParametro.Resultado;

            return new ObterParametroOutput
            {
                NomeInterno = input.NomeInterno,
                Valor = string.Empty,
                OidItem = input.OidItem
            };
        }

        /// <summary>
        /// True when the trimmed value starts with "S" in any case, so "S", "s" and "Sim" enable
        /// the parameter, while an empty value or "N" does not.
        /// </summary>
        private static bool _ParametroAtivado(ObterParametroOutput parametro)
        {
            var valor = (parametro?.Valor ?? string.Empty).Trim();

            return valor.StartsWith("S", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Company-scoped lookups identify the company through OidItem; branch-scoped ones below
        /// use CodigoFilial instead.
        /// </summary>
        private static ObterParametroInput _ParametrosInputEmpresa(string nomeInterno, int oidEmpresa)
        {
            return new ObterParametroInput
            {
                NomeInterno = nomeInterno,
                OidItem = oidEmpresa
            };
        }

        private static ObterParametroInput _ParametrosInputFilial(string nomeInterno, string codigoFilial)
        {
            return new ObterParametroInput
            {
                NomeInterno = nomeInterno,
                CodigoFilial = codigoFilial
            };
        }

        /// <summary>
        /// An empty template returns empty. An empty mask dictionary returns the template
        /// unchanged, placeholders included. Otherwise each placeholder key is trimmed and looked
        /// up case-insensitively, and keys without a value are removed, so "{{ Numero Pedido }}"
        /// resolves like "{{Numero Pedido}}".
        /// </summary>
        private static string _AplicarMascaras(string template, Dictionary<string, string> mascaras)
        {
            if (string.IsNullOrEmpty(template))
                return string.Empty;

            if (mascaras == null || mascaras.Count == 0)
                return template;

            return _regexMascaras.Replace(template, match =>
            {
                var chave = match.Groups["mask"].Success
                    ? match.Groups["mask"].Value.Trim()
                    : match.Groups["mask2"].Value.Trim();

                if (!mascaras.TryGetValue(chave, out var valor))
                    return string.Empty;

                return valor ?? string.Empty;
            });
        }

        /// <summary>
        /// Builds "NFe_&lt;number&gt;_&lt;series&gt;.xml", using the order number when the invoice
        /// number is blank and dropping blank parts. For example, number "000123" with series "1"
        /// gives "NFe_000123_1.xml", and no number, order 987 and no series give "NFe_987.xml".
        /// </summary>
        private static string _GerarNomeArquivoXmlNotaFiscal(NotaFiscalSaida nota)
        {
            var numeroNota = (nota?.NumeroNota ?? string.Empty).Trim();
            var serie = (nota?.Serie ?? string.Empty).Trim();

            var nomeBase = new[]
            {
                "NFe",
                string.IsNullOrWhiteSpace(numeroNota) ? nota?.NumeroOrdem.ToString(CultureInfo.InvariantCulture) : numeroNota,
                serie
            };

            var nomeArquivo = string.Join(
                "_",
                nomeBase
                    .Where(parte => !string.IsNullOrWhiteSpace(parte))
                    .Select(_NormalizarParteNomeArquivo)
            );

            return $"{nomeArquivo}.xml";
        }

        /// <summary>
        /// Each run of characters outside letters, digits, '_' and '-' becomes one '_' and outer
        /// underscores are trimmed, so "1/A" becomes "1_A" and "/1/" becomes "1".
        /// </summary>
        private static string _NormalizarParteNomeArquivo(string valor)
        {
            var valorNormalizado = Regex.Replace(valor ?? string.Empty, @"[^A-Za-z0-9_\-]+", "_");
            return valorNormalizado.Trim('_');
        }

        /// <summary>
        /// Content that, after trimming, does not start with '&lt;' and decodes as base64 is
        /// returned trimmed as it is. Anything else, such as XML text, is UTF-8 encoded from the
        /// untrimmed original and converted to base64.
        /// </summary>
        private static string _ObterBase64Anexo(string conteudo)
        {
            var valor = conteudo ?? string.Empty;
            var valorNormalizado = valor.Trim();

            if (!valorNormalizado.StartsWith("<", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Convert.FromBase64String(valorNormalizado);
                    return valorNormalizado;
                }
                catch
                {
                }
            }

            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(valor));
        }

        /// <summary>
        /// Expands one message into one (channel, message) pair per channel chosen by
        /// _ObterCanaisParaErro. The default empty canal therefore means "every channel enabled on
        /// the event".
        /// </summary>
        private EnfileirarMensagemResultadoOutput _RegistrarErro(int indice, string nomeInternoEvento, string status, string mensagem, EnfileirarMensagemItemInput item, int oidUsuario, DateTime dataHoraBD, EnterpriseDBContext dbContext, int? idEvento = null, int? idModeloMensagem = null, string canal = "", string payloadEnvio = "")
        {
            var canaisComMensagem = _ObterCanaisParaErro(canal, nomeInternoEvento, idEvento, dbContext)
                .Select(canalErro => (Canal: canalErro, Mensagem: mensagem))
                .ToList();

            return _RegistrarErroPorCanais(indice, nomeInternoEvento, status, canaisComMensagem, item, oidUsuario, dataHoraBD, dbContext, idEvento, idModeloMensagem, payloadEnvio);
        }

        /// <summary>
        /// Writes one controle row per channel with the given status. Absent event and template ids
        /// are stored as 0. It then writes the matching history rows and returns a single output
        /// whose message joins the distinct non-blank channel messages with spaces.
        /// </summary>
        private EnfileirarMensagemResultadoOutput _RegistrarErroPorCanais(
            int indice,
            string nomeInternoEvento,
            string status,
            IReadOnlyList<(string Canal, string Mensagem)> canaisComMensagem,
            EnfileirarMensagemItemInput item,
            int oidUsuario,
            DateTime dataHoraBD,
            EnterpriseDBContext dbContext,
            int? idEvento,
            int? idModeloMensagem,
            string payloadEnvio
        )
        {
            var payloadEntradaItem = _SerializarItem(item);

            var registros = canaisComMensagem
                .Select(canal => new ControleMensageria
                {
                    OidUsuario = oidUsuario,
                    CriadoEm = dataHoraBD,
                    Canal = canal.Canal,
                    PayloadEnvio = payloadEnvio ?? string.Empty,
                    RetornoRequisicao = string.Empty,
                    Status = status,
                    IdEvento = idEvento ?? 0,
                    IdModeloMensagem = idModeloMensagem ?? 0,
                    EnviadoEm = null,
                    EntregueEm = null,
                    Tentativas = 0,
                    PayloadEntradaItem = payloadEntradaItem,
                    Observacao = _LimitarObservacao(canal.Mensagem)
                })
                .ToList();

            dbContext.ControleMensageria.AddRange(registros);
            // Saved before building the history rows, because registro.Id is assigned only on
            // save.
            dbContext.SaveChanges();

            var historicos = registros
                .Select(registro => new ControleMensageriaHistorico
                {
                    IdControleMensageria = registro.Id,
                    CriadoEm = dataHoraBD,
                    Status = status,
                    RetornoRequisicao = string.Empty,
                    Observacao = registro.Observacao,
                    OidUsuario = oidUsuario
                })
                .ToList();

            dbContext.ControleMensageriaHistorico.AddRange(historicos);
            dbContext.SaveChanges();

            var mensagemConsolidada = string.Join(" ", canaisComMensagem.Select(canal => canal.Mensagem).Where(mensagem => !string.IsNullOrWhiteSpace(mensagem)).Distinct());

            return new EnfileirarMensagemResultadoOutput
            {
                Indice = indice,
                NomeInternoEvento = nomeInternoEvento,
                Status = status,
                IdsControleMensageria = registros
                    .Select(registro => new EnfileirarMensagemCanalRegistroOutput
                    {
                        Canal = registro.Canal,
                        Id = registro.Id
                    })
                    .ToList(),
                Mensagem = mensagemConsolidada
            };
        }

        /// <summary>
        /// Builds an ignored result without touching the database, so no controle or history rows
        /// exist for such items.
        /// </summary>
        private static EnfileirarMensagemResultadoOutput _RegistrarIgnorado(int indice, string nomeInternoEvento, string mensagem)
        {
            return new EnfileirarMensagemResultadoOutput
            {
                Indice = indice,
                NomeInternoEvento = nomeInternoEvento,
                Status = _STATUS_IGNORADO,
                IdsControleMensageria = new List<EnfileirarMensagemCanalRegistroOutput>(),
                Mensagem = mensagem
            };
        }

        /// <summary>
        /// True only for VENDA_CONFIRMADA when the recipient is 7 or less; a null context counts as
        /// 0.
        /// </summary>
        private static bool _DeveIgnorarVendaConfirmadaSemDestinatario(string nomeInternoEvento, ContextoEventoProcessado contexto)
        {
            return string.Equals(nomeInternoEvento, "VENDA_CONFIRMADA", StringComparison.OrdinalIgnoreCase)
                && (contexto?.OidPessoa ?? 0) <= 7;
        }

        private static string _LimitarObservacao(string observacao)
        {
            return FormatarTexto.TruncarTexto(observacao ?? string.Empty, _TAMANHO_MAXIMO_OBSERVACAO);
        }

        /// <summary>
        /// An explicit EMAIL or WHATSAPP, after normalization, is used alone. Otherwise the event's
        /// enabled channels are used. When none is enabled or the event is unknown, both channels
        /// are returned, so every recorded failure leaves at least one row.
        /// </summary>
        private List<string> _ObterCanaisParaErro(string canal, string nomeInternoEvento, int? idEvento, EnterpriseDBContext dbContext)
        {
            var canalNormalizado = (canal ?? string.Empty).Trim().ToUpperInvariant();

            if (canalNormalizado == _CANAL_WHATSAPP || canalNormalizado == _CANAL_EMAIL)
                return new List<string> { canalNormalizado };

            var (enviarEmail, enviarWhatsapp) = _ObterConfiguracaoCanaisEvento(nomeInternoEvento, idEvento, dbContext);

            var canaisPadrao = new List<string>();

            if (enviarEmail)
                canaisPadrao.Add(_CANAL_EMAIL);

            if (enviarWhatsapp)
                canaisPadrao.Add(_CANAL_WHATSAPP);

            if (!canaisPadrao.Any())
            {
                canaisPadrao.Add(_CANAL_EMAIL);
                canaisPadrao.Add(_CANAL_WHATSAPP);
            }

            return canaisPadrao;
        }

        /// <summary>
        /// Looks the event up by a positive id when given, else by internal name. With neither, or
        /// when nothing matches, it reports both channels disabled.
        /// </summary>
        private (bool EnviarEmail, bool EnviarWhatsapp) _ObterConfiguracaoCanaisEvento(string nomeInternoEvento, int? idEvento, EnterpriseDBContext dbContext)
        {
            var dados = dbContext.EventosMensagerias
                .AsNoTracking();

            if (idEvento.HasValue && idEvento.Value > 0)
            {
                dados = dados.Where(item => item.Id == idEvento.Value);
            }
            else if (!string.IsNullOrWhiteSpace(nomeInternoEvento))
            {
                dados = dados.Where(item => item.NomeInterno == nomeInternoEvento);
            }
            else
            {
                dados = null;
            }

            var evento = dados == null
                ? null
                : dados
                    .Select(item => new
                    {
                        item.EnviarEmail,
                        item.EnviarWhatsapp
                    })
                    .FirstOrDefault();

            return evento == null
                ? (false, false)
                : (evento.EnviarEmail, evento.EnviarWhatsapp);
        }

        /// <summary>
        /// ContextoOperacao must be a JSON object with at least one property; {}, arrays,
        /// primitives and null are all rejected.
        /// </summary>
        private static bool _ContextoOperacaoValido(JToken contextoOperacao)
        {
            return contextoOperacao != null
                   && contextoOperacao.Type == JTokenType.Object
                   && ((JObject)contextoOperacao).Properties().Any();
        }

        /// <summary>
        /// Finds the property case-insensitively and accepts an integer token or a numeric string.
        /// It returns true only for values above 0, so " 42 " gives 42 and true, while "0" or -1
        /// give false. The out value may hold a non-positive number even when false.
        /// </summary>
        private static bool _CampoInteiroInformado(JObject contextoOperacao, string nomeCampo, out int valor)
        {
            valor = 0;

            if (contextoOperacao == null || !contextoOperacao.TryGetValue(nomeCampo, StringComparison.OrdinalIgnoreCase, out var token))
                return false;

            if (token == null || token.Type == JTokenType.Null)
                return false;

            if (token.Type == JTokenType.Integer)
            {
                valor = token.Value<int>();
                return valor > 0;
            }

            if (token.Type == JTokenType.String)
            {
                var valorString = token.Value<string>();

                if (string.IsNullOrWhiteSpace(valorString))
                    return false;

                if (int.TryParse(valorString.Trim(), out valor))
                    return valor > 0;
            }

            return false;
        }

        /// <summary>
        /// Finds the property case-insensitively and converts a scalar token to text, so
        /// CodigoFilial: 1 becomes "1". Blank values return false with an empty out value; other
        /// values are returned trimmed.
        /// </summary>
        private static bool _CampoTextoInformado(JObject contextoOperacao, string nomeCampo, out string valor)
        {
            valor = string.Empty;

            if (contextoOperacao == null || !contextoOperacao.TryGetValue(nomeCampo, StringComparison.OrdinalIgnoreCase, out var token))
                return false;

            var valorNormalizado = token?.Value<string>() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(valorNormalizado))
                return false;

            valor = valorNormalizado.Trim();

            return true;
        }

        /// <summary>
        /// A null item is serialized as a default input, so PayloadEntradaItem always holds a JSON
        /// object rather than "null".
        /// </summary>
        private static string _SerializarItem(EnfileirarMensagemItemInput item)
        {
            return JsonConvert.SerializeObject(item ?? new EnfileirarMensagemItemInput());
        }

        private static bool _TelefoneValido(string telefone)
        {
            return Validadores.ValidarTelefoneWhatsappParaEnvio(telefone);
        }
    }
}
