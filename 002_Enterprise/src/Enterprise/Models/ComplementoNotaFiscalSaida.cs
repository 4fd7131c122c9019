/*
 * Exit-invoice complement identified by NumeroOrdem, with NF-e access key, receipt, protocol,
 * status, purpose, itinerary and debit note type. Unlike the entry complement, it has no
 * navigation property.
 */
using System;

namespace Enterprise.Models
{
    public class ComplementoNotaFiscalSaida
    {
        public int NumeroOrdem { get; set; }
        public string ChaveDeAcessoNFe { get; set; }
        /// <summary>
        /// DataEmissao is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        public decimal ReciboNFe { get; set; }
        public string SituacaoNFe { get; set; }
        public int? EnviadoMensagem { get; set; }
        public DateTime? DataHoraConfirmacaoNotaCustoMedio { get; set; }
        public bool PreDanfe { get; set; }
        public FinalidadeNFe? FinalidadeNFe { get; set; }
        public string Observacao { get; set; }
        public string NumeroProtocolo { get; set; }
        public FlagCriacaoNotaFiscal? FlagCriacao { get; set; }
        public int Itinerario { get; set; }
        public string TipoNotaFiscalDebito { get; set; }
        public byte? FlagPisCofins { get; set; }
    }
}
