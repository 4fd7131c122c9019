using System.IO;
using Enterprise.Utils;

namespace Enterprise.DB.Utils
{
    /// <summary>
    /// Lê o valor de uma chave numa seção de um arquivo .ini qualquer (como o TesteUnit.ini dos testes unitários do FoxPro).
    /// Devolve null quando o arquivo, a seção ou a chave não existem.
    /// </summary>
    public static class LerArquivoIni
    {
        public static string _(string secao, string chave, string caminhoArquivo)
        {
            if (string.IsNullOrEmpty(caminhoArquivo) || !File.Exists(caminhoArquivo))
                return null;

            return RenretraIni.Ler(File.ReadAllLines(caminhoArquivo), secao, chave);
        }
    }
}
