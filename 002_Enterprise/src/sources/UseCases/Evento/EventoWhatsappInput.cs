using System.Collections.Generic;

namespace Enterprise.UseCases.Contratos
{
    /// <summary>
    /// Dados de uma mensagem de WhatsApp (POST api/Eventos/whatsapp e payload de CONTROLEMENSAGERIA).
    /// </summary>
    public class EventoWhatsappInput
    {
        public string Telefone { get; set; }

        public List<string> ListaTelefoneCopia { get; set; }

        public string Mensagem { get; set; }

        public List<AnexoWhatsappInput> Anexos { get; set; }

        public string TipoMensagem { get; set; }

        public int IdentificadorTipoMensagem { get; set; }
    }

    public class AnexoWhatsappInput
    {
        public string NomeArquivo { get; set; }

        /// <summary>
        /// Conteúdo do anexo em Base64.
        /// </summary>
        public string Anexo { get; set; }
    }
}
