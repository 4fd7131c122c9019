/*
 * Flat shipping record joining invoice, sale order, freight, delivery place and load data. It
 * declares no Id property. Flags such as FlagNotaEmitida and ConferiuSerial are stored as strings.
 */
using System;

namespace Enterprise.Models
{
    public class Expedicao
    {
        public int NumeroOrdemNota { get; set; }
        public int NumeroOrdemVenda { get; set; }
        public string TipoEntrega { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DataEntrega { get; set; }
        public string TipoHistorico { get; set; }
        public string CodigoFilial { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public string NumeroOrdemFrete { get; set; }
        public string FlagNotaEmitida { get; set; }
        public string BairroEntrega { get; set; }
        public string CidadeEntrega { get; set; }
        public decimal ValorFrete { get; set; }
        public string NumeroCarga { get; set; }
        public string ConferiuSerial { get; set; }
    }
}
