using System;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Representa o resultado tecnico de um envio realizado por um canal especifico.
    /// </summary>
    public class DispararMensageriaCanalResultado
    {
        public bool Sucesso { get; set; }

        public bool Reprocessavel { get; set; }

        public string StatusSucesso { get; set; }

        public string RetornoRequisicao { get; set; }

        public string Observacao { get; set; }

        public DateTime? EnviadoEm { get; set; }

        public string IdMensagemWhatsapp { get; set; }
    }
}
