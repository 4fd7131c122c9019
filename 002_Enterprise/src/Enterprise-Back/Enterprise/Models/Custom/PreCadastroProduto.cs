/*
 * Product pre-registration row with no base class. It holds a product code, an optional
 * availability, optional ICMS and ICMS-ST bases and rates, and a value-added margin.
 */
namespace Enterprise.Models
{
    public class PreCadastroProduto
    {
        public string CodigoProduto { get; set; }

        public int? Disponibilidade { get; set; }

        public decimal? BaseICMS { get; set; }

        public decimal? AliquotaICMS { get; set; }

        public decimal? MargemValorAgregado { get; set; }

        public decimal? BaseICMSST { get; set; }

        public decimal? AliquotaICMSST { get; set; }
    }
}
