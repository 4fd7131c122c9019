using System.Security.Cryptography;
using Enterprise.Utils;

namespace Enterprise.UseCases
{
    /// <summary>
    /// Cifra AES-GCM usada nos tokens de integração do PlugBoleto (TecnoSpeed) e no link da pesquisa de produto.
    /// Formato do texto cifrado: base64url( nonce[12] | texto cifrado | tag[16] ), próprio para ir em URL.
    /// Decrypt aceita também base64 comum.
    /// </summary>
    public static class AesGcmCrypto
    {
        private const int TamanhoNonce = 12;
        private const int TamanhoTag = 16;

        public static string Encrypt(byte[] dados, byte[] chave)
        {
            var nonce = RandomNumberGenerator.GetBytes(TamanhoNonce);
            var cifrado = new byte[dados.Length];
            var tag = new byte[TamanhoTag];

            using (var aes = new AesGcm(chave, TamanhoTag))
            {
                aes.Encrypt(nonce, dados, cifrado, tag);
            }

            var pacote = new byte[TamanhoNonce + cifrado.Length + TamanhoTag];
            Buffer.BlockCopy(nonce, 0, pacote, 0, TamanhoNonce);
            Buffer.BlockCopy(cifrado, 0, pacote, TamanhoNonce, cifrado.Length);
            Buffer.BlockCopy(tag, 0, pacote, TamanhoNonce + cifrado.Length, TamanhoTag);

            return Convert.ToBase64String(pacote).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Decrypt(string textoCifrado, byte[] chave)
        {
            var pacote = _DecodificarBase64(textoCifrado.Trim());

            var nonce = pacote.AsSpan(0, TamanhoNonce);
            var cifrado = pacote.AsSpan(TamanhoNonce, pacote.Length - TamanhoNonce - TamanhoTag);
            var tag = pacote.AsSpan(pacote.Length - TamanhoTag, TamanhoTag);
            var dados = new byte[cifrado.Length];

            using (var aes = new AesGcm(chave, TamanhoTag))
            {
                aes.Decrypt(nonce, cifrado, tag, dados);
            }

            return dados;
        }

        private static byte[] _DecodificarBase64(string texto)
        {
            var base64 = texto.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }

            return Convert.FromBase64String(base64);
        }
    }

    /// <summary>
    /// Chaves AES (32 bytes) das cifras acima. São segredos da instalação e não ficam no código:
    /// vêm de variáveis de ambiente, em base64 — AES_KEY (link da pesquisa de produto),
    /// AES_KEY_TOKEN_PLUGBOLETO (token do webhook do PlugBoleto) e AES_KEY_PLUGBOLETO_APIKEY
    /// (ApiKey da integração TecnoSpeed gravada pelo Atualizador de Versão).
    /// </summary>
    public static class AppKeys
    {
        public static byte[] AesKey => _Obter("AES_KEY");
        public static byte[] AesKeyTokenPlugBoleto => _Obter("AES_KEY_TOKEN_PLUGBOLETO");
        public static byte[] AesKeyPlugBoletoApiKey => _Obter("AES_KEY_PLUGBOLETO_APIKEY");

        private static byte[] _Obter(string variavel)
        {
            var valor = Env._(variavel);
            if (string.IsNullOrWhiteSpace(valor))
                throw new Exception($"A variável de ambiente '{variavel}' (chave AES de 32 bytes em base64) não foi informada.");

            return Convert.FromBase64String(valor.Trim());
        }
    }
}
