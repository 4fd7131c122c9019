/*
 * One row of the tint-product query: the product, its formula component with tint system, type and
 * external code, and its packaging and collection codes.
 */
namespace Enterprise.UseCases.Tintometrico
{
    public record ProdutoTintometricoOutputItem
    {
        public string CodigoProduto { get; set; } = null!;

        public int CodigoComponente { get; set; } = 0;

        public int SistemaTintometrico { get; set; } = 0;

        public string TipoComponente { get; set; } = null!;

        public string CodigoComponenteExterno { get; set; } = null!;

        /// <summary>
        /// 0 and an empty external code mean that no packaging or collection matched.
        /// </summary>
        public int CodigoEmbalagem { get; set; } = 0;

        public string CodigoEmbalagemExterno { get; set; } = null!;

        public int CodigoColecao { get; set; } = 0;

        public string CodigoColecaoExterno { get; set; } = null!;

    }
}
