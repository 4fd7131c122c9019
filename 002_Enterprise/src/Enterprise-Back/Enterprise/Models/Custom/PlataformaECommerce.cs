/*
 * Category subtype that configures one e-commerce platform. It has optional switches for product
 * integration, cancellation and deactivation, and optional default payment forms, TPO, branch,
 * seller and customer classification or segment. It also has required integer settings.
 */
namespace Enterprise.Models
{
    public class PlataformaECommerce : Categoria
    {
        public bool? IntegraProdutos { get; set; }

        public string ChaveReferenciaProduto { get; set; }

        public bool? CancelaPedidos { get; set; }

        public int? FormaPagarAVistaOid { get; set; }

        public int? FormaPagarAPrazoOid { get; set; }

        public int? TpoOid { get; set; }

        public int? FilialOid { get; set; }

        public string CodigoVendedor { get; set; }

        public int? ClassificacaoClienteOid { get; set; }

        public int? SegmentoClienteOid { get; set; }

        public bool? Desativado { get; set; }

        /// <summary>
        /// Unlike the nullable options above, these ints cannot be null and read 0 when not set.
        /// </summary>
        public int RegraAtualizacaoPreco { get; set; }

        public int AreaVendaOid { get; set; }

        public int OpcaoConfirmacaoEntrega { get; set; }

        public int FilialRetiradaOid { get; set; }

        public int FilialTransferenciaOid { get; set; }

        public int TipoFaturamento { get; set; }

        /// <summary>
        /// ClasseOid 18 is a fixed value for this class, not computed from any field.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = 18;
        }
    }
}
