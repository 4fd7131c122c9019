/*
 * Entity for an electronic invoice event, with its detail items
 * (EventoNotaFiscalEletronicaDetalhe) and processing history
 * (EventoNotaFiscalEletronicaHistorico). The children point back through
 * IdEventoNotaFiscalEletronica and their Evento navigation. Both collections start as empty lists,
 * so a new event can take children without a null check.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class EventoNotaFiscalEletronica
    {
        public int Id { get; set; }
        public int NumeroOrdem { get; set; }
        /// <summary>
        /// Holds the event type as a TipoEventoNotaFiscalEletronica value, despite the Oid name.
        /// </summary>
        public TipoEventoNotaFiscalEletronica EventoOid { get; set; }
        public DateTime? DataHoraEvento { get; set; }
        public TipoAutorEvento? TipoAutor { get; set; }
        public DateTime? DataHoraAutorizacao { get; set; }
        public string NumeroProtocoloRetorno { get; set; }
        public string CodigoStatusRetorno { get; set; }
        /// <summary>
        /// Non-nullable totals, so an event with no amounts stores 0.
        /// </summary>
        public decimal ValorTotalCBS { get; set; }
        public decimal ValorTotalIBS { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public DateTime? DataHoraCancelamento { get; set; }
        public string NumeroProtocoloCancelamento { get; set; }
        public string CodigoStatusCancelamento { get; set; }
        public int Sequencia { get; set; }
        public int UsuarioOid { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public ICollection<EventoNotaFiscalEletronicaDetalhe> Detalhes { get; set; } = new List<EventoNotaFiscalEletronicaDetalhe>();
        public ICollection<EventoNotaFiscalEletronicaHistorico> Historicos { get; set; } = new List<EventoNotaFiscalEletronicaHistorico>();
    }
}
