/*
 * Runs the shared entry-note search for a note number and series and repackages its outcome for
 * the Fox caller. Status and error are copied across, and on success the found items become a Fox
 * cursor of selected columns.
 */
using Enterprise.DB;
using Enterprise.UseCases.NotasFiscaisEntrada;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.NotasFiscaisEntrada;

public class PesquisarNotasFiscaisEntrada
{
    /// <summary>
    /// Each instance is one row of the returned cursor, so these properties fix the columns the
    /// caller receives.
    /// </summary>
    private record CursorNotaEntrada
    {
        public int NumeroOrdem { get; set; }
        public string Filial { get; set; }
        public string Tpo { get; set; }
        public string Fornecedor { get; set; }
        public DateTime? DataChegada { get; set; }
    }

    public ResultadoOperacaoFox Executar(string numeroNota, string serie, bool testeUnitario)
    {
        ResultadoOperacaoFox resultado;
        try
        {
            using EnterpriseDBContext dbContext = new ObterDBContext().Obter(testeUnitario);
            var useCase = new Enterprise.UseCases.NotasFiscaisEntrada.PesquisarNotasFiscaisEntrada();
            var input = new global::Enterprise.UseCases.NotasFiscaisEntrada.PesquisarNotasFiscaisEntrada.Input()
            {
                NumeroNota = numeroNota,
                Serie = serie
            };
            var resultadoUseCase = useCase.Executar(input, dbContext);
            resultado = new ResultadoOperacaoFox()
            {
                Status = resultadoUseCase.Status,
                Erro = resultadoUseCase.Erro
            };

            // On any other status, Resultado is left unset and only Status and Erro are filled.
            if (resultadoUseCase.Status == StatusOperacao.SUCESSO)
            {
                // The projection stays lazy until the converter enumerates it.
                resultado.Resultado = CursorFox.ConverterListaParaCursorFox(resultadoUseCase.Resultado.Itens.Select(p =>
                    new CursorNotaEntrada()
                    {
                        NumeroOrdem = p.NumeroOrdem,
                        Filial = p.CodigoFilial,
                        Tpo = p.Tpo,
                        Fornecedor = p.Fornecedor,
                        DataChegada = p.DataChegada
                    }));
            }
        }
        catch (Exception e)
        {
            // Exceptions, including a failure to create the context, come back as a result instead
            // of being rethrown.
            resultado = ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
        return resultado;
    }
}
