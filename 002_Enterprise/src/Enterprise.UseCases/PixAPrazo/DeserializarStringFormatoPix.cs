/*
 * Turns a PIX payload string into a ResultadoPix. Success carries the PixTransacao. Every failure
 * comes back as ErroValidacao with a message instead of an exception. Only a JSON object with a
 * non-blank txid counts as a transaction.
 */
using System.Text.Json;
using Enterprise.UseCases.PixAPrazo.Contratos;

namespace Enterprise.UseCases.PixAPrazo.Common
{
    /// <summary>
    /// Lê a transação PIX gravada no histórico da cobrança (CobrancaPixAPrazoHistorico.PayloadWebhook).
    /// RealizarBaixaDeContaAReceber grava ali a transação serializada; o webhook do banco manda as transações
    /// num envelope {"pix": [...]}, do qual vale a primeira.
    /// </summary>
    public class DeserializarStringFormatoPix
    {
        /// <summary>
        /// Built once and shared. Case-insensitive, so a "txid" key binds to Txid.
        /// </summary>
        private static readonly JsonSerializerOptions _opcoes = new() { PropertyNameCaseInsensitive = true };

        public ResultadoPix<object> Executar(string payload)
        {
            // Blank input is rejected before parsing, because JsonDocument.Parse would throw on
            // it.
            if (string.IsNullOrWhiteSpace(payload))
                return new ResultadoPix<object> { TipoRetorno = TipoRetornoPix.ErroValidacao, MensagemErro = "Payload do PIX não informado." };

            try
            {
                using var documento = JsonDocument.Parse(payload);
                var raiz = documento.RootElement;

                // For {"pix":[a,b]} the code takes a. For {"pix":[]} raiz becomes default, whose
                // ValueKind is Undefined, so it ends in the txid error below. An object without
                // "pix" is read as the transaction itself.
                if (raiz.ValueKind == JsonValueKind.Object && raiz.TryGetProperty("pix", out var lista) && lista.ValueKind == JsonValueKind.Array)
                    raiz = lista.GetArrayLength() > 0 ? lista[0] : default;

                // An array, string or number at the root gives null here instead of a
                // deserialization exception.
                var transacao = raiz.ValueKind == JsonValueKind.Object ? raiz.Deserialize<PixTransacao>(_opcoes) : null;

                // An object without a txid is rejected the same way as no object at all.
                if (transacao == null || string.IsNullOrWhiteSpace(transacao.Txid))
                    return new ResultadoPix<object> { TipoRetorno = TipoRetornoPix.ErroValidacao, MensagemErro = "Payload do PIX sem transação (txid)." };

                return new ResultadoPix<object> { TipoRetorno = TipoRetornoPix.Sucesso, Dados = transacao };
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught. This covers malformed text and values of the wrong
                // type.
                return new ResultadoPix<object> { TipoRetorno = TipoRetornoPix.ErroValidacao, MensagemErro = "Payload do PIX inválido: " + ex.Message };
            }
        }
    }
}
