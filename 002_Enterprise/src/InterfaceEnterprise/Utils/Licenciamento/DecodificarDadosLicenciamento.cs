/*
 * Decrypts the given string with AESCryptor using a fixed key, then deserializes the JSON into
 * DadosLicenciamento; null or empty input returns null.
 */
using Newtonsoft.Json;

namespace Enterprise.Utils.Licenciamento
{
    public class DecodificarDadosLicenciamento
    {
        public static DadosLicenciamento? _(string dadosCodificados)
        {
            if (string.IsNullOrEmpty(dadosCodificados))
                return null;
            var decrypted = AESCryptor.Decrypt(dadosCodificados, "<CHAVE_LICENCIAMENTO>");

            return decrypted.Pipe(JsonConvert.DeserializeObject<DadosLicenciamento?>);
        }
    }
}
