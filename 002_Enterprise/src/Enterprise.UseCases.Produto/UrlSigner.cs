/*
 * Signs and checks the A parameter of product search links by computing a URL-safe HMAC-SHA256 of
 * the D parameter. The key is read again from the environment on every call. ValidateSig
 * recomputes the signature and compares it with the received one.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Assinatura (parâmetro A) do link da pesquisa de produto: HMAC-SHA256 do parâmetro D em base64url.
    /// A chave é segredo da instalação e vem da variável de ambiente URL_SIGNER_KEY (texto ou base64).
    /// </summary>
    public static class UrlSigner
    {
        public const string VariavelChave = "URL_SIGNER_KEY";

        /// <summary>
        /// A 32-byte hash is 44 base64 characters ending in one '='. After trimming that and
        /// swapping '+' and '/' for '-' and '_', the result is 43 characters. A null input is
        /// signed as the empty string.
        /// </summary>
        public static string ComputeSig(string dados)
        {
            using var hmac = new HMACSHA256(_ObterChave());
            var assinatura = hmac.ComputeHash(Encoding.UTF8.GetBytes(dados ?? string.Empty));

            return Convert.ToBase64String(assinatura).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The received value gets the same trimming and character swaps, so standard and URL-safe
        /// base64 forms of one signature both match. FixedTimeEquals returns false when the lengths
        /// differ.
        /// </summary>
        public static bool ValidateSig(string dados, string assinatura)
        {
            if (string.IsNullOrWhiteSpace(dados) || string.IsNullOrWhiteSpace(assinatura))
                return false;

            var esperada = Encoding.ASCII.GetBytes(ComputeSig(dados));
            var recebida = Encoding.ASCII.GetBytes(assinatura.Trim().TrimEnd('=').Replace('+', '-').Replace('/', '_'));

            return CryptographicOperations.FixedTimeEquals(esperada, recebida);
        }

        /// <summary>
        /// Throws when the variable is missing or blank, so ComputeSig and ValidateSig throw too. A
        /// value that parses as base64 is used decoded. Only one that fails to parse is used as
        /// UTF-8 text.
        /// </summary>
        private static byte[] _ObterChave()
        {
            var valor = Env._(VariavelChave);
            if (string.IsNullOrWhiteSpace(valor))
                throw new Exception($"A variável de ambiente '{VariavelChave}' (chave da assinatura do link de produto) não foi informada.");

            valor = valor.Trim();
            try
            {
                return Convert.FromBase64String(valor);
            }
            catch (FormatException)
            {
                return Encoding.UTF8.GetBytes(valor);
            }
        }
    }
}
