/*
 * Fetches the rejection history for one order number through the matching use case and returns it
 * as a ResultadoOperacaoFox. On SUCESSO, Resultado holds CursorHistorico rows (date, text, user)
 * built by ConverterListaParaCursorFox.
 */
using Enterprise.DB;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio;

public class ObterHistoricosRejeicaoCustoMedio
{
    private record CursorHistorico
    {
        public DateTime? Data { get; set; }

        public string? Historico { get; set; }

        public string? Usuario { get; set; }
    }

    public ResultadoOperacaoFox Executar(int numeroOrdem, bool testeUnitario)
    {
        try
        {
            using var db = new ObterDBContext().Obter(testeUnitario);

            var useCase = new Enterprise.UseCases.CustoMedio.ObterHistoricosRejeicaoCustoMedio();
            // The order number is not checked here; zero or negative values reach the use case as
            // they are.
            var input = new Enterprise.UseCases.CustoMedio.ObterHistoricosRejeicaoCustoMedio.Input()
            {
                NumeroOrdem = numeroOrdem
            };
            var resultado = useCase.Executar(input, db);

            var resultadoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // Each history entry keeps only these three fields. On failure, Resultado is left
                // unset and only Status and Erro carry the outcome.
                resultadoFox.Resultado = resultado.Resultado.Historico.Select(p => new CursorHistorico()
                {
                    Data = p.Data,
                    Historico = p.Historico,
                    Usuario = p.Usuario
                }).ConverterListaParaCursorFox();
            }

            return resultadoFox;
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }
}
