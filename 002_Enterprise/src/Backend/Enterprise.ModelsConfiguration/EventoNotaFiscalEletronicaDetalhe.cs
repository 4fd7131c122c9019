/*
 * One item line of an invoice event: quantity, unit and CBS/IBS amounts. It can also point to an
 * item of a referenced invoice by access key. It belongs to its event through
 * IdEventoNotaFiscalEletronica and Evento.
 */
using System;

namespace Enterprise.Models
{
    public class EventoNotaFiscalEletronicaDetalhe
    {
        public int Id { get; set; }
        public int IdEventoNotaFiscalEletronica { get; set; }
        public int NumeroOrdem { get; set; }
        public string Item { get; set; }
        public decimal Quantidade { get; set; }
        public string Unidade { get; set; }
        public decimal ValorCBS { get; set; }
        public decimal ValorIBS { get; set; }
        public string ChaveAcessoNotaReferenciada { get; set; }
        public string ItemNotaReferenciada { get; set; }
        public EventoNotaFiscalEletronica Evento { get; set; }
    }
}
