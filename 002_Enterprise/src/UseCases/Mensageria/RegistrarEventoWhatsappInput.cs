/*
 * Payloads that the two MicroKafka registrars serialize to JSON with camel-case property names.
 * RegistrarEventoWhatsappInput goes to the bot topic and RegistrarEventoWhatsappApiInput to the
 * Api topic. ResultadoRegistroKafka is the Api registrar's outcome.
 */
using System.Collections.Generic;
using Enterprise.UseCases.Contratos;

namespace Enterprise.UseCases.Mensageria.Whatsapp
{
    /// <summary>
    /// Mensagem de WhatsApp registrada no MicroKafka (uma por celular).
    /// </summary>
    public class RegistrarEventoWhatsappInput
    {
        public string Celular { get; set; }

        public string Mensagem { get; set; }

        public List<AnexoWhatsappInput> Anexos { get; set; }

        public string TipoMensagem { get; set; }

        public int IdentificadorTipoMensagem { get; set; }
    }
}

namespace Enterprise.UseCases.Mensageria.WhatsappApi
{
    /// <summary>
    /// Mensagem registrada no MicroKafka para envio pela MuWhatsapp Api.
    /// </summary>
    public class RegistrarEventoWhatsappApiInput
    {
        /// <summary>
        /// Already starts lowercase, so camel casing keeps its JSON name as idControleMensageria.
        /// </summary>
        public int idControleMensageria { get; set; }

        public string Telefone { get; set; }

        public string Mensagem { get; set; }

        public List<AnexoWhatsappInput> Anexos { get; set; }

        public string TipoMensagem { get; set; }

        public int IdentificadorTipoMensagem { get; set; }
    }

    /// <summary>
    /// On a failed publish the Api registrar still returns this with Sucesso false and the failure
    /// text in Mensagem.
    /// </summary>
    public class ResultadoRegistroKafka
    {
        public bool Sucesso { get; set; }

        public string Mensagem { get; set; }
    }
}
