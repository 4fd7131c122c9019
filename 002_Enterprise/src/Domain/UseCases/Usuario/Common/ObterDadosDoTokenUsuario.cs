/*
 * Decrypts a user token with AES under a fixed key and splits the plaintext on '§' into user,
 * password and IP, in that order. Executar turns any failure into null.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.Usuario.Common
{
    public class ObterDadosDoTokenUsuario
    {
        public TokenUsuarioDados Executar(string token)
        {
            try
            {
                return ObterDadosDoToken(token);
            }
            catch
            {
                return null;
            }
        }

        public TokenUsuarioDados ObterDadosDoToken(string token)
        {
            var dados = Criptografia.DescriptografarAES(token, "CHAVE_TOKEN_PLACEHOLDER");
            // Fewer than three parts makes the indexing below throw, which Executar turns into
            // null; any parts past the third are ignored.
            string[] listaValores = dados.Split('§');
            var tokenDados = new TokenUsuarioDados
            {
                Usuario = listaValores[0],
                Senha = listaValores[1],
                Ip = listaValores[2]
            };
            return tokenDados;
        }
    }
}
