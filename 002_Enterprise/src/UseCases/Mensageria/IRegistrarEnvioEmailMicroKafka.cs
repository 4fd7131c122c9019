/*
 * Asynchronously registers an email event from EventoEmailInput and reports a bool result in
 * ResultadoOperacao.
 */
using Enterprise.UseCases.Contratos;

namespace Enterprise.UseCases.Mensageria;

public interface IRegistrarEnvioEmailMicroKafka
{
    Task<ResultadoOperacao<bool>> Registrar(EventoEmailInput dados);
}
