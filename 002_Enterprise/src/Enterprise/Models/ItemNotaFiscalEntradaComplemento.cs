/*
 * Holds the per-item complement data of an incoming invoice line: NumeroOrdem and Item, PIS and
 * COFINS groups (base, rate, amount, CST), and optional ICMS, average-cost, freight, insurance,
 * expense, discount, asset-quantity and ISS values. Defaults are filled through the BaseTabela
 * hook, which this class extends.
 */
using Enterprise.Web;

namespace Enterprise.Models
{
    public class ItemNotaFiscalEntradaComplemento : BaseTabela
    {
        public int NumeroOrdem { get; set; }
        public string? Item { get; set; }
        public decimal PisBaseCalculo { get; set; }
        public decimal Pis { get; set; }
        public decimal PisValor { get; set; }
        public string? PisCst { get; set; }

        public decimal CofinsBaseCalculo { get; set; }
        public decimal Cofins { get; set; }
        public decimal CofinsValor { get; set; }
        public string? CofinsCst { get; set; }

        public decimal? RegimeEspecialEstornoICMS { get; set; }

        public decimal? ValorICMS { get; set; }
        public decimal? ValorCustoMedioAtualizado { get; set; }
        public decimal? ValorICMSCustoMedioAtualizado { get; set; }

        public decimal? ValorFrete { get; set; }
        public decimal? ValorSeguro { get; set; }
        public decimal? ValorDespesasInclusas { get; set; }
        public decimal? ValorDesconto { get; set; }

        public decimal? QuantidadePatrimonio { get; set; }

        public decimal? ValorISS { get; set; }
        public decimal? AliquotaISS { get; set; }

        /// <summary>
        /// Runs the base defaults first. It then replaces a null PisCst or CofinsCst with an empty
        /// string. A value that is already set, even one with trailing spaces, is kept as it is,
        /// and every nullable decimal stays null.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, Enterprise.DB.EnterpriseDBContext? dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);

            this.PisCst = this.PisCst == null ? "" : this.PisCst;
            this.CofinsCst = this.CofinsCst == null ? "" : this.CofinsCst;
        }
    }
}
