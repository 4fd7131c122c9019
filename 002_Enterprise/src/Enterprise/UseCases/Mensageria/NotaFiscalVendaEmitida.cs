/*
 * Holds a flat view of an issued sales invoice as built by BuscarNotaFiscalVendaEmitida. Dates and
 * trimmed codes are kept as strings, and XML_NFe holds the linked XML file content or an empty
 * string.
 */
namespace Enterprise.UseCases.Mensageria
{
    public record NotaFiscalVendaEmitida
    {

        public int NumeroOrdem { get; set; }

        public int NumeroPedido { get; set; }

        public string DataEmissao { get; set; }

        public string CodigoTransportadora { get; set; }

        public bool TransportadoraEmiteEtiquetaFreteRapido { get; set; }

        public string ChaveDeAcessoNFe { get; set; }

        public decimal ReciboNFe { get; set; }

        public string SituacaoNFe { get; set; }

        public string Cfop { get; set; }

        public string Serie { get; set; }

        /// <summary>
        /// Set to 1 when the source Atualizado is true, otherwise 0.
        /// </summary>
        public decimal Atualiz { get; set; }

        public string NumeroNota { get; set; }

        public string XML_NFe { get; set; }
    }
}
