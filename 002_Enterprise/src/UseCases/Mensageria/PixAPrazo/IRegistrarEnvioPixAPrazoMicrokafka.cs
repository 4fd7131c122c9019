/*
 * Asynchronously registers a deferred-Pix event from PixAPrazoInput and returns a bool in
 * ResultadoOperacao.
 */
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;

namespace Enterprise.UseCases.Mensageria.PixAPrazo;

public interface IRegistrarEnvioPixAPrazoMicrokafka
{
    Task<ResultadoOperacao<bool>> Registrar(PixAPrazoInput dados);
}
