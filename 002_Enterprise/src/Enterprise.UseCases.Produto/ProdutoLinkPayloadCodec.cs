/*
 * Turns a product link payload into an encrypted string and back. Encode serializes to JSON and
 * encrypts the UTF-8 bytes with AesGcmCrypto under AppKeys.AesKey, and Decode reverses both steps
 * with the same key.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Produto
{
    public class ProdutoLinkPayload
    {
        /// <summary>
        /// The attributes fix the JSON keys codpro, filial and areavenda, so renaming these
        /// properties does not change the encoded format.
        /// </summary>
        [JsonPropertyName("codpro")] public string CodigoProduto { get; set; } = default!;
        [JsonPropertyName("filial")] public string Filial { get; set; } = default!;
        [JsonPropertyName("areavenda")] public string? AreaVenda { get; set; } = default!;
    }

    public static class ProdutoLinkPayloadCodec
    {
        /// <summary>
        /// With no naming policy, the attribute names are used exactly as written. A null AreaVenda
        /// is left out of the JSON when encoding.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpt = new()
        {
            PropertyNamingPolicy = null,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public static string Encode(ProdutoLinkPayload payload)
        {
            string json = JsonSerializer.Serialize(payload, JsonOpt);
            byte[] plain = Encoding.UTF8.GetBytes(json);
            string enc = AesGcmCrypto.Encrypt(plain, AppKeys.AesKey);
            return enc;
        }

        public static ProdutoLinkPayload? Decode(string data)
        {
            byte[] plain = AesGcmCrypto.Decrypt(data, AppKeys.AesKey);
            ProdutoLinkPayload? obj = JsonSerializer.Deserialize<ProdutoLinkPayload>(plain, JsonOpt);
            return obj;
        }
    }
}
