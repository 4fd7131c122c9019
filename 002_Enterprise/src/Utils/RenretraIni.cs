using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Fox;

namespace Enterprise.Utils
{
    /// <summary>
    /// Leitura do Renretra.ini, o arquivo de configuração do sistema FoxPro usado quando o Enterprise roda como DLL.
    /// Procura o arquivo no diretório base do programa FoxPro, no diretório atual, no diretório do Enterprise e no do Windows.
    /// </summary>
    public static class RenretraIni
    {
        public const string NomeArquivo = "Renretra.ini";

        /// <summary>
        /// Pastas onde o arquivo é procurado, nesta ordem; por último a do Windows, onde a estação FoxPro o guarda.
        /// </summary>
        public static string[] ObterDiretorios() => new[]
        {
            new ControleDadosFox().ObterDiretorioBase(),
            Environment.CurrentDirectory,
            AppContext.BaseDirectory,
            Environment.GetFolderPath(Environment.SpecialFolder.Windows)
        };

        public static string ObterCaminho()
        {
            return ObterDiretorios()
                .Where(d => !string.IsNullOrEmpty(d))
                .Select(d => Path.Combine(d, NomeArquivo))
                .FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Valor de <paramref name="chave"/> na seção <paramref name="secao"/> (sem diferenciar maiúsculas), ou null.
        /// </summary>
        public static string Ler(string secao, string chave)
        {
            var caminho = ObterCaminho();

            if (caminho == null)
                return null;

            return Ler(File.ReadAllLines(caminho), secao, chave);
        }

        public static string Ler(IEnumerable<string> linhas, string secao, string chave)
        {
            string secaoAtual = null;

            foreach (var linhaOriginal in linhas)
            {
                var linha = linhaOriginal.Trim();

                if (linha.Length == 0 || linha.StartsWith(";") || linha.StartsWith("#"))
                    continue;

                if (linha.StartsWith("[") && linha.EndsWith("]"))
                {
                    secaoAtual = linha.Substring(1, linha.Length - 2).Trim();
                    continue;
                }

                var indiceIgual = linha.IndexOf('=');

                if (indiceIgual <= 0 || !string.Equals(secaoAtual, secao, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (string.Equals(linha.Substring(0, indiceIgual).Trim(), chave, StringComparison.OrdinalIgnoreCase))
                    return linha.Substring(indiceIgual + 1).Trim();
            }

            return null;
        }
    }
}
