using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarMeiosDePagamentoOutput
    {
        public List<MeiosDePagamentoOutput> MeiosPagto { get; set; }
    }

    /// <summary>
    /// The int fields go through int.Parse, so a null or fractional column value throws and fails
    /// the whole list.
    /// </summary>
    public record MeiosDePagamentoOutput
    {
        public DateTime DataEmissaoNF { get; set; }
        public string ModeloNF { get; set; }
        public string NumNota { get; set; }
        public string Serie { get; set; }
        public string? CodigoDocumento { get; set; }
        public int OidTipoDocumento { get; set; } //Utilizar CAST to INT no SQL
        public string Documento { get; set; }
        public decimal ValorNotaFiscal { get; set; }
        public string AdministradoraCartao { get; set; }
        public string? CPFCNPJCliente { get; set; }
        public int OidCliente { get; set; }      //Utilizar CAST to INT no SQL
        /// <summary>
        /// The value is 1 when the item's CT ends in 40 or 41, otherwise 0. It is per item, not per
        /// note.
        /// </summary>
        public int NaoTributado { get; set; }    //Utilizar CAST to INT no SQL

    }
}
