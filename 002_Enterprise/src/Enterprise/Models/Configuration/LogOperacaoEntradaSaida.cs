/*
 * Log record with no logic. Besides the numbering key it keeps three filial codes, the nota state
 * and type strings, a nullable DataHora and an optional OidUsuario.
 */
using System;

namespace Enterprise.Models
{
    public class LogOperacaoEntradaSaida
    {
        // NumOperacao: identidade no banco (gerada ao gravar; ordena os logs da nota)
        public int NumeroOperacao { get; set; }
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
