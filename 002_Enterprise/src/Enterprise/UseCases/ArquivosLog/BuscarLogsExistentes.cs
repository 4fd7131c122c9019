/*
 * Lists the files directly inside the fixed "/logs" directory, newest last-write time first, as
 * name and timestamp pairs wrapped in a success ResultadoOperacao. Any exception raised while
 * reading the directory or file times becomes a failure result through
 * ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.ArquivosLog
{
    public class BuscarLogsExistentes
    {

        public ResultadoOperacao<Output> _()
        {

            try
            {
                string diretorioLogs = "/logs";

                // Ordering runs before projection, so the list keeps descending time order; files
                // with equal times keep their GetFiles order because OrderByDescending is stable.
                Output response = new()
                {
                    ArquivosLog = Directory.GetFiles(diretorioLogs)
                    .OrderByDescending(arquivoLog => File.GetLastWriteTime(arquivoLog))
                    .Select(arquivoLog => new Output.ArquivoLog
                    {
                        Nome = Path.GetFileName(arquivoLog),
                        UltimaModificacao = File.GetLastWriteTime(arquivoLog)
                    })
                    .ToList()
                };

                return ResultadoOperacao<Output>.Sucesso(response);
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        public record Output
        {

            public List<ArquivoLog> ArquivosLog { get; set; }

            public record ArquivoLog
            {

                public string Nome { get; set; }

                public DateTime UltimaModificacao { get; set; }

            }
        }

    }
}
