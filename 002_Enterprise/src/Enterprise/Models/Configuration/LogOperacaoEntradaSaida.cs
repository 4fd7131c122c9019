using System;

namespace Enterprise.Models
{
    public class LogOperacaoEntradaSaida
    {
        public string NumeroOperacao { get; set; }
        public DateTime? DataHora { get; set; }
        public string EstNota { get; set; }
        public string FilialAdicional { get; set; }
        public string FilialAtualizada { get; set; }
        public string FilialNotaFiscal { get; set; }
        public int NumeroOrdem { get; set; }
        public string SituacaoNota { get; set; }
        public string TipoNotaFiscal { get; set; }
        public int? OidUsuario { get; set; }
    }
}
