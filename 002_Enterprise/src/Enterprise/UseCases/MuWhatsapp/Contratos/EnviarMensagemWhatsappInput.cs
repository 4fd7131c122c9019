using Enterprise.UseCases.Contratos;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.MuWhatsapp.Contratos
{
    /// <summary>
    /// Telefone must be exactly 13 characters, checked only when DataAnnotations validation runs.
    /// Mensagem is required. ListaTelefoneCopia, Anexos and TipoMensagem may be null.
    /// </summary>
    public record EnviarMensagemWhatsappInput
    {
        /// <summary>
        /// Telefone que transmitirá a mensagem
        /// </summary>
        [Required]
        [StringLength(13, MinimumLength = 13, ErrorMessage = "O telefone deve ter 13 caracteres")]
        public string Telefone { get; set; }

        /// <summary>
        /// Lista Copia que foram mencionados na mensagem
        /// </summary>
        public List<string> ListaTelefoneCopia { get; set; }

        /// <summary>
        /// Mensagem que será encaminhada
        /// </summary>
        [Required]
        public string Mensagem { get; set; }

        /// <summary>
        /// Lista de anexos que serão encaminhados
        /// </summary>
        public List<AnexoWhatsappInput> Anexos { get; set; }

        /// <summary>
        /// Tipo de mensagem que será encaminhada
        /// </summary>
        public string TipoMensagem { get; set; }

        /// <summary>
        /// Identificador do tipo de mensagem que será encaminhada
        /// </summary>
        public int IdentificadorTipoMensagem { get; set; }
    }
}
