/*
 * Splits a sale among sellers: each row links a source document and a seller, with the seller type
 * and an optional percentage.
 */
namespace Enterprise.Models
{
    public class DivisaoVenda
    {
        public int Oid { get; set; }
        public int OidDocumentoOrigem { get; set; }
        public int OidVendedor { get; set; }
        public TipoVendedor TipoVendedor { get; set; }
        public decimal? Percentual { get; set; }
        public ContaAReceber ContaAReceber { get; set; }
        public Vendedor Vendedor { get; set; }
    }
}
