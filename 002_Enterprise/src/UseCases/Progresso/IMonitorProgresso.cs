/*
 * Progress sink that takes a total to process and the processed counts, each with an optional
 * message.
 */
namespace Enterprise.UseCases.Progresso;

public interface IMonitorProgresso
{
    void ReportarProgresso(int totalProcessado, string? mensagem = null);
    void Iniciar(int totalProcessar, string? mensagem = null);
}
