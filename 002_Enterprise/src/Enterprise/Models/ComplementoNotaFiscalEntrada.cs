/*
 * Entry-invoice complement carrying NumeroOrdem and a NotaFiscalEntrada navigation. It holds the
 * NF-e access key and status, conference and creation flags, PIS/COFINS and emission flags, import
 * declaration and supplied value.
 */
using System;

namespace Enterprise.Models
{
    public class ComplementoNotaFiscalEntrada
    {
        public int NumeroOrdem { get; set; }
        public string SaidaAutomatica { get; set; }
        public ConferenciaFinalizada ConferenciaFinalizada { get; set; }
        public DateTime? DataHoraConfirmacaoNotaCustoMedio { get; set; }
        public string ChaveDeAcessoNFe { get; set; }
        public int SaidaCrossDocking { get; set; }
        public string AtualizaLocalFisico { get; set; }
        /// <summary>
        /// FlagCriacao is not nullable here, unlike in ComplementoNotaFiscalSaida, so every
        /// instance holds a value, the enum's default when unset.
        /// </summary>
        public FlagCriacaoNotaFiscal FlagCriacao { get; set; }
        public string SituacaoNFe { get; set; }
        public FinalidadeNFe? FinalidadeNFe { get; set; }
        public byte? FlagPisCofins { get; set; }
        public string DeclaracaoImportacao { get; set; }
        public string TipoNotaFiscalCredito { get; set; }
        public decimal ValorFornecido { get; set; }
        public byte? FlagEmissao { get; set; }
        public NotaFiscalEntrada NotaFiscalEntrada { get; set; }
    }
}
