/*
 * Message template owned by OidUsuario, with creation and update timestamps, branch code, an
 * optional IdEvento link, subject, body text and an Ativo switch; no logic runs here.
 */
using System;

namespace Enterprise.Models
{
    public class ModeloMensagem
    {
        public int Id { get; set; }
        public int OidUsuario { get; set; }
        public DateTime DataCriacao { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public string codigoFilial { get; set; }
        public int? IdEvento { get; set; }
        public string Assunto { get; set; }
        public string TextoMensagem { get; set; }
        public bool Ativo { get; set;  }
    }
}
