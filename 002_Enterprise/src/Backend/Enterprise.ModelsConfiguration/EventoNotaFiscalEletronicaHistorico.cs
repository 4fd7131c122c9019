/*
 * One processing record of an invoice event: status code, inconsistency message code, text and the
 * operation performed. It belongs to its event through IdEventoNotaFiscalEletronica and Evento.
 */
using System;

namespace Enterprise.Models
{
    public class EventoNotaFiscalEletronicaHistorico
    {
        public int Id { get; set; }
        public int IdEventoNotaFiscalEletronica { get; set; }
        public int NumeroOrdem { get; set; }
        public DateTime? DataHoraProcessamento { get; set; }
        public string CodigoStatus { get; set; }
        public string CodigoMensagemInconsistencia { get; set; }
        public string Historico { get; set; }
        /// <summary>
        /// Nullable, so a record can exist without an operation set.
        /// </summary>
        public OperacaoEventoNFe? Operacao { get; set; }
        public int UsuarioOid { get; set; }
        public EventoNotaFiscalEletronica Evento { get; set; }
    }
}
