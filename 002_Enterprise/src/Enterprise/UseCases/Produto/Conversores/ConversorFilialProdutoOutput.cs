/*
 * Turns a product-in-branch stock record into ItemFilialEstoqueOutput by trimming its text codes
 * and copying its quantities as they are.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto.Conversores
{
    /// <summary>
    /// Converte o registro do produto na filial (ItemFilEst) no contrato de saída.
    /// </summary>
    public class ConversorFilialProdutoOutput
    {
        public ItemFilialEstoqueOutput ConverterObjetoFilialProdutoEmFilialProdutoOutput(Enterprise.Models.ItemFilialEstoque item, EnterpriseDBContext dbContext)
        {
            // A null record gives null, not an empty output.
            if (item == null)
                return null;

            // Only the text fields are trimmed; a null text field stays null because of the ?.
            // operator.
            return new ItemFilialEstoqueOutput
            {
                CodigoFilial = item.CodigoFilial?.Trim(),
                CodigoProduto = item.CodigoProduto?.Trim(),
                QtdeEstoqueMinimo = item.QuantidadeEstoqueMinimo,
                QtdeEstoqueMaximo = item.QuantidadeEstoqueMaximo,
                QtdeMinimaCompra = item.QuantidadeMinimaCompra,
                TipoEntrega = item.TipoEntrega?.Trim(),
                Quantidade = item.Quantidade,
                QuantidadePedido = item.QuantidadePedido,
                QuantidadeReservada = item.QuantidadeReservada,
                VendaMinima = item.VendaMinima
            };
        }
    }
}
