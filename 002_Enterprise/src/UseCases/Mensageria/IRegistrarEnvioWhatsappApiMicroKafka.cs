/*
 * Asynchronously registers a WhatsApp API send and returns a ResultadoRegistroKafka rather than a
 * bool.
 */
using Enterprise.UseCases.Mensageria.WhatsappApi;

namespace Enterprise.UseCases.Mensageria;

public interface IRegistrarEnvioWhatsappApiMicroKafka
{
    Task<ResultadoOperacao<ResultadoRegistroKafka>> Registrar(RegistrarEventoWhatsappApiInput dados);
}
