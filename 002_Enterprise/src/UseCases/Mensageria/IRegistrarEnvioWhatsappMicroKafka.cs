/*
 * Asynchronously registers a WhatsApp send event and returns only a bool success flag in
 * ResultadoOperacao.
 */
using Enterprise.UseCases.Mensageria.Whatsapp;

namespace Enterprise.UseCases.Mensageria;

public interface IRegistrarEnvioWhatsappMicroKafka
{
    Task<ResultadoOperacao<bool>> Registrar(RegistrarEventoWhatsappInput dados);
}
