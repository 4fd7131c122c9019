/*
 * Output contract with one product's stock quantities and delivery settings in one branch.
 */
namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Dados do produto numa filial (tabela ItemFilEst).
    /// </summary>
    public record ItemFilialEstoqueOutput
    {
        public string CodigoFilial { get; set; }

        public string CodigoProduto { get; set; }

        public decimal QtdeEstoqueMinimo { get; set; }

        public decimal QtdeEstoqueMaximo { get; set; }

        public decimal QtdeMinimaCompra { get; set; }

        public string TipoEntrega { get; set; }

        public decimal Quantidade { get; set; }

        public decimal QuantidadePedido { get; set; }

        public decimal QuantidadeReservada { get; set; }

        /// <summary>
        /// This is the only nullable quantity. The other decimals are always present.
        /// </summary>
        public decimal? VendaMinima { get; set; }
    }
}
