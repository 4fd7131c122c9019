using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;

namespace Enterprise.UseCases.Mensageria.Gerenciador
{
    /// <summary>
    /// Funções utilitárias do gerenciador de mensageria (status, payloads, conversões).
    /// </summary>
    public static class MensageriaControleUtils
    {
        /// <summary>
        /// Status da mensagem na fila.
        /// </summary>
        public const string StatusEmFila = "EM_FILA";

        /// <summary>
        /// Status da mensagem após publicação.
        /// </summary>
        public const string StatusEnfileirado = "ENFILEIRADO";

        /// <summary>
        /// Status de reprocessamento manual da mensagem.
        /// </summary>
        public const string StatusReprocessar = "REPROCESSAR";

        /// <summary>
        /// Status de erro de cadastro inválido.
        /// </summary>
        public const string StatusErroCadastro = "ERRO_CADASTRO";

        /// <summary>
        /// Status de erro de aplicação.
        /// </summary>
        public const string StatusErroAplicacao = "ERRO_APLICACAO";

        /// <summary>
        /// Status de erro para comunicação do provedor.
        /// </summary>
        public const string StatusErroEnvioMensagem = "ERRO_ENVIO_MENSAGEM";

        /// <summary>
        /// Status de sucesso: envio realizado.
        /// </summary>
        public const string StatusEnviado = "ENVIADO";

        /// <summary>
        /// Status de sucesso: entrega confirmada.
        /// </summary>
        public const string StatusEntregue = "ENTREGUE";

        /// <summary>
        /// Status de sucesso: mensagem lida/aberta.
        /// </summary>
        public const string StatusLido = "LIDO";

        /// <summary>
        /// Status de cancelamento manual.
        /// </summary>
        public const string StatusCancelado = "CANCELADO";

        /// <summary>
        /// Status do resumo para cards de interface.
        /// </summary>
        public const string StatusResumoPendente = "PENDENTE";

        /// <summary>
        /// Grupo de status do resumo para erros.
        /// </summary>
        public const string StatusResumoErro = "ERRO";

        /// <summary>
        /// Grupo de status do resumo para enviados.
        /// </summary>
        public const string StatusResumoEnviado = "ENVIADO";

        /// <summary>
        /// Grupo de status do resumo para entregues.
        /// </summary>
        public const string StatusResumoEntregue = "ENTREGUE";

        /// <summary>
        /// Grupo de status do resumo para lidos.
        /// </summary>
        public const string StatusResumoLido = "LIDO";

        /// <summary>
        /// Grupo de status do resumo para cancelados.
        /// </summary>
        public const string StatusResumoCancelado = "CANCELADO";

        /// <summary>
        /// Status permitidos no filtro resumo da interface.
        /// </summary>
        public static readonly string[] StatusResumoPermitidos = new[]
        {
            "PENDENTE",
            "ERRO",
            "ENVIADO",
            "ENTREGUE",
            "LIDO",
            "CANCELADO"
        };

        /// <summary>
        /// Status permitidos no filtro detalhado da interface.
        /// </summary>
        public static readonly string[] StatusDetalhadosPermitidos = new[]
        {
            "EM_FILA",
            "ENFILEIRADO",
            "REPROCESSAR",
            "ERRO_CADASTRO",
            "ERRO_APLICACAO",
            "ERRO_ENVIO_MENSAGEM",
            "ENVIADO",
            "ENTREGUE",
            "LIDO",
            "CANCELADO"
        };

        /// <summary>
        /// Canal de email.
        /// </summary>
        public const string CanalEmail = "EMAIL";

        /// <summary>
        /// Canal de whatsapp.
        /// </summary>
        public const string CanalWhatsapp = "WHATSAPP";

        /// <summary>
        /// Tamanho máximo da observação persistida.
        /// </summary>
        public const int TamanhoMaximoObservacao = 500;

        /// <summary>
        /// Normaliza status para comparação em banco.
        /// </summary>
        public static string NormalizarStatusBanco(string? status)
        {
            // Null becomes an empty string, so every status check below treats null as an unknown
            // status instead of throwing. Trimming and invariant upper-casing make " erro_x "
            // match "ERRO_X".
            return (status ?? string.Empty).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Normaliza status de entrada/filtro da interface para os status válidos do banco.
        /// </summary>
        public static string NormalizarStatusEntrada(string? status)
        {
            var statusNormalizado = NormalizarStatusBanco(status);
            // "CANCELAR" is accepted as an alias for the stored "CANCELADO". Any other value is
            // returned normalized but is not checked against the permitted lists.
            return statusNormalizado == "CANCELAR" ? StatusCancelado : statusNormalizado;
        }

        /// <summary>
        /// Valida se status representa erro.
        /// </summary>
        public static bool StatusEhErro(string? status)
        {
            // Any status with the "ERRO_" prefix counts as an error, so a new ERRO_* status is
            // picked up by the summary mapping and the cancel and reprocess rules with no change
            // here.
            return NormalizarStatusBanco(status).StartsWith("ERRO_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mapeia status detalhado para status de interface.
        /// </summary>
        public static string MapearStatusParaInterface(string? status)
        {
            var statusNormalizado = NormalizarStatusBanco(status);

            // The pending group is tested before the error prefix. ENVIADO has no branch because
            // its summary value is the same string.
            if (statusNormalizado == StatusEmFila ||
                statusNormalizado == StatusEnfileirado ||
                statusNormalizado == StatusReprocessar)
            {
                return StatusResumoPendente;
            }

            if (StatusEhErro(statusNormalizado))
            {
                return StatusResumoErro;
            }

            if (statusNormalizado == StatusLido)
            {
                return StatusResumoLido;
            }

            if (statusNormalizado == StatusEntregue)
            {
                return StatusResumoEntregue;
            }

            if (statusNormalizado == StatusCancelado)
            {
                return StatusResumoCancelado;
            }

            // Statuses with no group come back normalized but unmapped. For example, "enviado"
            // becomes "ENVIADO" and null becomes an empty string.
            return statusNormalizado;
        }

        /// <summary>
        /// Define se o item pode ser cancelado.
        /// </summary>
        public static bool PodeCancelar(string? status)
        {
            var statusNormalizado = NormalizarStatusBanco(status);
            // REPROCESSAR is not an error, so an item in that status can be cancelled but not
            // reprocessed again.
            return StatusEhErro(statusNormalizado) || statusNormalizado == StatusReprocessar;
        }

        /// <summary>
        /// Define se o item pode ser reprocessado.
        /// </summary>
        public static bool PodeReprocessar(string? status)
        {
            return StatusEhErro(status);
        }

        /// <summary>
        /// Define se o item pode ser reprocessado para o canal informado.
        /// </summary>
        public static bool PodeReprocessar(string? status, string? canal)
        {
            // Both conditions must hold, so an ERRO_* item on a channel other than EMAIL or
            // WHATSAPP cannot be reprocessed.
            return PodeReprocessar(status) && CanalSuportado(canal);
        }

        /// <summary>
        /// Define se o canal informado possui processamento suportado.
        /// </summary>
        public static bool CanalSuportado(string? canal)
        {
            var canalNormalizado = (canal ?? string.Empty).Trim().ToUpperInvariant();
            return canalNormalizado == CanalEmail || canalNormalizado == CanalWhatsapp;
        }

        /// <summary>
        /// Extrai campos principais do payload JSON da mensagem.
        /// </summary>
        public static MensageriaPayloadDetalhe ExtrairDetalhesPayload(string? canal, string? payload)
        {
            var detalhe = new MensageriaPayloadDetalhe
            {
                PayloadOriginal = payload ?? string.Empty,
                Destinatario = string.Empty,
                Mensagem = string.Empty,
                Assunto = string.Empty
            };

            // For null or blank input, all four fields are empty strings, including
            // PayloadOriginal, and never null.
            if (string.IsNullOrWhiteSpace(payload))
            {
                return detalhe;
            }

            try
            {
                // Invalid JSON, or JSON whose root is not an object, throws and lands in the
                // catch. Any exception while reading the fields below does the same. The catch
                // shows the raw payload as the message.
                var json = JObject.Parse(payload);
                var canalNormalizado = (canal ?? string.Empty).Trim().ToUpperInvariant();

                if (canalNormalizado == CanalEmail)
                {
                    detalhe.Destinatario = _ExtrairLista(json, "destinatarios");
                    detalhe.Mensagem = json.Value<string>("corpoMensagem") ?? string.Empty;
                    detalhe.Assunto = json.Value<string>("assunto") ?? string.Empty;
                    return detalhe;
                }

                if (canalNormalizado == CanalWhatsapp)
                {
                    detalhe.Destinatario = json.Value<string>("telefone") ?? string.Empty;
                    detalhe.Mensagem = json.Value<string>("mensagem") ?? string.Empty;
                    return detalhe;
                }

                // For any other channel, the whole payload becomes the message and Destinatario
                // and Assunto stay empty.
                detalhe.Mensagem = payload;
                return detalhe;
            }
            catch
            {
                detalhe.Mensagem = payload;
                return detalhe;
            }
        }

        /// <summary>
        /// Gera resumo do payload para exibição em cards/lista.
        /// </summary>
        public static string ResumirPayloadParaExibicao(string? canal, string? payload)
        {
            var detalhe = ExtrairDetalhesPayload(canal, payload);

            // The subject is prefixed only when both parts are non-blank, as in "Assunto | Corpo".
            // WhatsApp never fills Assunto, so it shows the message alone.
            if (!string.IsNullOrWhiteSpace(detalhe.Assunto) && !string.IsNullOrWhiteSpace(detalhe.Mensagem))
            {
                return detalhe.Assunto + " | " + detalhe.Mensagem;
            }

            if (!string.IsNullOrWhiteSpace(detalhe.Mensagem))
            {
                return detalhe.Mensagem;
            }

            // Reached only when the message is blank, for example email JSON without
            // "corpoMensagem". The payload itself is then shown, and it may be empty.
            return detalhe.PayloadOriginal;
        }

        /// <summary>
        /// Converte string para DateTime com parsing resiliente.
        /// </summary>
        public static DateTime? TentarConverterParaData(string? valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
            {
                return null;
            }

            // The exact formats are tried first with the invariant culture, so a slash date is
            // always read day-first regardless of the server culture.
            var formatos = new[]
            {
                "dd/MM/yyyy",
                "d/M/yyyy",
                "yyyy-MM-dd",
                "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-ddTHH:mm:ss.fff",
                "yyyy-MM-dd HH:mm:ss"
            };

            if (DateTime.TryParseExact(valor.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dataExata))
            {
                // Both branches drop the time of day, so callers always get midnight of the parsed
                // date.
                return dataExata.Date;
            }

            // The fallback parser with the pt-BR culture accepts further shapes. Anything still
            // unparsable yields null rather than throwing.
            if (DateTime.TryParse(valor.Trim(), new CultureInfo("pt-BR"), DateTimeStyles.AssumeLocal, out var dataFlexivel))
            {
                return dataFlexivel.Date;
            }

            return null;
        }

        /// <summary>
        /// Converte lista JSON em texto separado por ponto e vírgula.
        /// </summary>
        private static string _ExtrairLista(JObject json, string nomeCampo)
        {
            var token = json[nomeCampo];
            // A missing field or a non-array value, such as a single string, yields an empty
            // recipient instead of that value.
            if (token is not JArray itens)
            {
                return string.Empty;
            }

            // Blank entries are dropped and the rest are trimmed. For example, [" a@x ", "",
            // "b@y"] becomes "a@x; b@y".
            var valores = itens
                .Values<string>()
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item!.Trim());

            return string.Join("; ", valores);
        }
    }

    /// <summary>
    /// Representa os campos extraídos do payload técnico para exibição.
    /// </summary>
    public class MensageriaPayloadDetalhe
    {
        /// <summary>
        /// Destinatário principal da mensagem.
        /// </summary>
        public string Destinatario { get; set; }

        /// <summary>
        /// Assunto da mensagem (email).
        /// </summary>
        public string Assunto { get; set; }

        /// <summary>
        /// Mensagem principal para exibição.
        /// </summary>
        public string Mensagem { get; set; }

        /// <summary>
        /// Payload original sem formatação.
        /// </summary>
        public string PayloadOriginal { get; set; }
    }
}
