using System.IO;

namespace Enterprise.Utils
{
    /// <summary>
    /// Lê o certificado (CRT) e a chave privada (KEY), em PEM, usados no mTLS da API Pix do Itaú.
    /// A pasta vem da variável CERTIFICADO_ITAU_PATH; sem ela, a subpasta "certificados/itau" do armazenamento
    /// (ENTERPRISE_STORAGE_PATH). Os nomes dos arquivos podem ser trocados por CERTIFICADO_ITAU_CRT e CERTIFICADO_ITAU_KEY.
    /// (Nomes de variáveis e arquivos definidos aqui: o código original não os traz.)
    /// </summary>
    public static class ObterCertificadoItau
    {
        private const string _NOME_CRT_PADRAO = "itau.crt";
        private const string _NOME_KEY_PADRAO = "itau.key";

        public static string ObterPastaCertificados()
        {
            var pasta = Env._("CERTIFICADO_ITAU_PATH");
            return !string.IsNullOrWhiteSpace(pasta)
                ? pasta.Trim()
                : Path.Combine(ArmazenamentoArquivos.ObterRaiz(), "certificados", "itau");
        }

        /// <summary>
        /// Conteúdo PEM do certificado; vazio se o arquivo não existir.
        /// </summary>
        public static string ObterCrt() => _LerArquivo(Env._("CERTIFICADO_ITAU_CRT"), _NOME_CRT_PADRAO);

        /// <summary>
        /// Conteúdo PEM da chave privada; vazio se o arquivo não existir.
        /// </summary>
        public static string ObterKey() => _LerArquivo(Env._("CERTIFICADO_ITAU_KEY"), _NOME_KEY_PADRAO);

        private static string _LerArquivo(string nomeInformado, string nomePadrao)
        {
            var pasta = ObterPastaCertificados();
            var nome = string.IsNullOrWhiteSpace(nomeInformado) ? nomePadrao : nomeInformado.Trim();
            var caminho = Path.IsPathRooted(nome) ? nome : Path.Combine(pasta ?? string.Empty, nome);
            return File.Exists(caminho) ? File.ReadAllText(caminho) : string.Empty;
        }
    }
}
