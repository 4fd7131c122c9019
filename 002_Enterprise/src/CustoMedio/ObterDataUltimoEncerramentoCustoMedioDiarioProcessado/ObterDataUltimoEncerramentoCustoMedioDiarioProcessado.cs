using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;

namespace Enterprise.UseCases.CustoMedio;

/// <summary>
/// Obtém a última data que foi processado o encerramento do custo médio diário.
/// </summary>
public class ObterDataUltimoEncerramentoCustoMedioDiarioProcessado : IObterDataUltimoEncerramentoCustoMedioDiarioProcessado
{
    /// <summary>
    /// Obtém a última data que foi processado o encerramento do custo médio diário.
    /// </summary>
    /// <param name="dbContext">EnterpriseDBContext</param>
    /// <returns>ResultadoOperacao<Output></returns>
    public ResultadoOperacao<Output> Executar(
        EnterpriseDBContext dbContext
    )
    {
        try
        {
            // There are no validations. Any exception, including a database failure, is returned
            // as an error result.
            return ResultadoOperacao<Output>.Sucesso(
                _ContinuarAposValidacoes(
                    dbContext
                )
            );
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Busca a máxima DataEncerramento na tabela EncerramentoCustoMedioDiario.
    /// </summary>
    /// <param name="dbContext">EnterpriseDBContext</param>
    /// <returns>Output</returns>
    private static Output _ContinuarAposValidacoes(
        EnterpriseDBContext dbContext)
    {
        // Takes the latest date across all rows, with no filter.
        DateTime? dataEncerramento = dbContext.EncerramentosCustoMedioDiario.Max(e => e.DataEncerramento);

        return new Output
        {
            DataEncerramento = dataEncerramento
        };
    }

    public record Output
    {
        public DateTime? DataEncerramento { get; set; }
    }
}
