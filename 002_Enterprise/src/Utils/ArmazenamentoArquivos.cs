using System;
using System.IO;
using System.Linq;
using System.Text;


namespace Enterprise.Utils
{
    /// <summary>
    /// Utilitario de armazenamento de arquivos gerados em runtime.
    /// Localizacao de saida configuravel:
    ///   1. Variavel de ambiente ENTERPRISE_STORAGE_PATH (preferida pra container/prod).
    ///   2. Default em /Enterprise/storage.
    ///
    /// Subpastas organizam tipos distintos. Para o fluxo de PIX a prazo:
    /// "pix-a-prazo/html" guarda o HTML gerado a partir do template
    /// Documentos/Pix_APrazo/SetarHeaderFooter.cshtml.
    /// </summary>
    public static class ArmazenamentoArquivos
    {
        /// <summary>Path raiz default usado quando ENTERPRISE_STORAGE_PATH nao esta definida.</summary>
        public const string RaizPadrao = "/Enterprise/storage";

        /// <summary>
        /// A value that is only whitespace counts as unset and falls back to RaizPadrao. Any other
        /// value is used with its surrounding spaces trimmed.
        /// </summary>
        public static string ObterRaiz()
        {
            // Sempre le a env var atual a cada chamada (nao cacheia).
            string env = Env._("ENTERPRISE_STORAGE_PATH");
            if (!string.IsNullOrWhiteSpace(env))
            {
                return env.Trim();
            }
            return RaizPadrao;
        }

        /// <summary>
        /// Garante que a subpasta existe e retorna o caminho completo. Aceita sub-paths
        /// com separador '/' (Path.Combine converte para o separador do SO).
        /// </summary>
        public static string ObterPasta(string subPasta)
        {
            string raiz = MontarCaminhoPasta(subPasta);
            // CreateDirectory creates every missing level of a nested sub-path such as
            // pix-a-prazo/html in one call.
            if (!Directory.Exists(raiz))
            {
                Directory.CreateDirectory(raiz);
            }
            return raiz;
        }

        /// <summary>
        /// Salva o conteudo em UTF-8 (sem BOM) e retorna o caminho completo do arquivo gerado.
        /// </summary>
        public static string Salvar(string subPasta, string nomeArquivo, string conteudo)
        {
            string caminho = ObterCaminhoArquivo(subPasta, nomeArquivo);
            // UTF8Encoding(false) keeps the BOM out of the file. An existing file with the same
            // name is overwritten.
            File.WriteAllText(caminho, conteudo, new UTF8Encoding(false));
            return caminho;
        }

        /// <summary>
        /// Retorna o caminho completo do arquivo na subpasta (sem garantir existencia).
        /// Util pra logar/exibir o path antes da escrita.
        /// </summary>
        public static string ObterCaminhoArquivo(string subPasta, string nomeArquivo)
        {
            if (string.IsNullOrWhiteSpace(nomeArquivo))
            {
                throw new ArgumentException("Nome do arquivo nao informado.", nameof(nomeArquivo));
            }
            // The name must be a single path segment. Any separator, or ".." anywhere in it (even
            // "a..b"), is rejected before ObterPasta runs, so a bad name never creates a folder.
            if (nomeArquivo.IndexOfAny(new[] { '/', '\\' }) >= 0 || nomeArquivo.Contains(".."))
            {
                throw new ArgumentException($"Nome de arquivo invalido: [{nomeArquivo}].", nameof(nomeArquivo));
            }
            string pasta = ObterPasta(subPasta);
            return Path.Combine(pasta, nomeArquivo);
        }

        /// <summary>
        /// Monta o path relativo separando os segmentos do subPasta por '/' ou '\\' para
        /// que o Path.Combine use o separador proprio do SO (Windows usa '\\', Linux '/').
        /// Rejeita segmentos contendo '..' (defesa contra path traversal).
        /// </summary>
        private static string MontarCaminhoPasta(string subPasta)
        {
            string raiz = ObterRaiz();
            if (string.IsNullOrWhiteSpace(subPasta))
            {
                return raiz;
            }
            // This checks the whole string before splitting, so "a..b" is rejected as well as a
            // real ".." segment.
            if (subPasta.Contains(".."))
            {
                throw new ArgumentException($"Subpasta invalida: [{subPasta}].", nameof(subPasta));
            }
            // RemoveEmptyEntries drops leading, trailing and doubled separators, so
            // "/pix-a-prazo//html/" gives the same path as "pix-a-prazo/html". A leading '/'
            // therefore never becomes a rooted segment that would make Path.Combine discard raiz.
            var segmentos = subPasta
                .Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .ToArray();
            // A sub-path made only of separators yields no segments and resolves to the root.
            return segmentos.Length == 0
                ? raiz
                : Path.Combine(new[] { raiz }.Concat(segmentos).ToArray());
        }

        /// <summary>Constantes de subpastas usadas no projeto. Centralizadas aqui pra evitar typo em strings literais.</summary>
        public static class Pastas
        {
            /// <summary>Onde os HTMLs de Pix a prazo gerados pelo template Documentos/Pix_APrazo/SetarHeaderFooter.cshtml sao salvos.</summary>
            public const string PixAPrazoHtml = "pix-a-prazo/html";
        }
    }
}
