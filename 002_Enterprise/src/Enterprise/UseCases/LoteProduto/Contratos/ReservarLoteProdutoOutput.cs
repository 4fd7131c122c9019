/*
 * Output record for a lot reservation, filled by the AutoMapper profile that maps
 * ReservaLoteProduto onto it; only properties whose names match get values, the rest keep their
 * defaults.
 */
using System;

namespace Enterprise.UseCases.LoteProduto.Contratos
{
    public record ReservarLoteProdutoOutput
    {
        public string CodigoFilial { get; set; }

        public int NumeroPedido { get; set; }

        public string CodigoProduto { get; set; }

        public string Lote { get; set; }

        public string LoteInterno { get; set; }

        /// <summary>
        /// Nullable, so a missing quantity stays null rather than becoming zero.
        /// </summary>
        public decimal? Quantidade { get; set; }

        public string ReservadoPor { get; set; }

        public int Item { get; set; }

        public int NumeroOrdem { get; set; }

        public decimal? QuantidadeConferido { get; set; }

        public string LoteInternoAnterior { get; set; }

        public bool ReservaAutomatica { get; set; }

        /// <summary>
        /// Nullable; a reservation with no recorded date yields null.
        /// </summary>
        public DateTime? DataReserva { get; set; }

        public short ReservouSaldoFinal { get; set; }

        public string CodigoDeposito { get; set; }

        public string DescricaoBitola { get; set; }

        public string DescricaoTonalidade { get; set; }

    }
}
