/*
 * Returns every line of one file in "/logs" whose name equals the input name ignoring case, found
 * by scanning the directory listing rather than building a path. A missing match and any thrown
 * exception both become failure results.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.ArquivosLog
{
    public class LerArquivoLog
    {
        public ResultadoOperacao<Output> _(Input input)
        {

            try
            {
                string diretorioLogs = "/logs";

                // For example, NomeArquivo "APP.LOG" matches "/logs/app.log"; when several names
                // differ only by case, the first in GetFiles order wins, and no match yields null.
                string arquivoLog = Directory.GetFiles(diretorioLogs).FirstOrDefault(file => string.Equals(Path.GetFileName(file), input.NomeArquivo, StringComparison.OrdinalIgnoreCase));

                if (arquivoLog == null)
                {
                    return ObterResultadoOperacaoParaExcecao<Output>.Obter(new Exception("Arquivo não encontrado"));
                }

                List<string> conteudoArquivo = File.ReadAllLines(arquivoLog).ToList();

                return ResultadoOperacao<Output>.Sucesso(new Output { Conteudo = conteudoArquivo });
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        public record Input
        {

            public string NomeArquivo { get; set; }

        }

        public record Output
        {

            public List<string> Conteudo { get; set; }

        }

    }
}
