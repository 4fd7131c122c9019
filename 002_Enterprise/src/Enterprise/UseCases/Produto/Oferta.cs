/*
 * Plain data shapes for a product offer: description, date range, prices, offered quantity and the
 * payment methods it accepts, each with a name and document type name.
 */
namespace Enterprise.UseCases.Produto
{
    public record Oferta
    {
        public string Descricao { get; set; }
        /// <summary>
        /// The start and end dates are kept as strings, so nothing here checks their format or
        /// order.
        /// </summary>
        public string DataInicial { get; set; }
        public string DataFinal { get; set; }
        public decimal PrecoProduto { get; set; }
        public decimal Preco { get; set; }
        public decimal QuantidadeOfertada { get; set; }
        public FormaPagamento[] FormasPagamento { get; set; }
        public string DescricaoCurta { get; set; }
    }
    public class FormaPagamento
    {
        public string Nome { get; set; }
        public string NomeTipoDocumento { get; set; }
    }
}
