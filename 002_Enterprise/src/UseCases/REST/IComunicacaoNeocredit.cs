/*
 * Generic contract that sends T data for processing and returns R wrapped in ResultadoOperacao.
 */
namespace Enterprise.UseCases.REST;

public interface IComunicacaoNeocredit<T, R>
{
    ResultadoOperacao<R> EnviarProcessamento(T dados);
}
