/*
 * Builds a purchase-order output from a supplier order, its items each paired with a composition
 * list, and its installments each paired with a cash-flow forecast. The order header is mapped
 * first, then each item and installment is mapped with the same mapping profile, and the paired
 * value is mapped into a child property. The collected items and installments are attached as
 * immutable lists at the end, replacing whatever the header mapping set for those properties.
 */
using System.Collections.Immutable;
using Enterprise.Models;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.PedidoDeCompra.Contratos.Mapeamentos;

namespace Enterprise.UseCases.PedidoDeCompra.Conversores
{
    public class ConversorPedidoDeComprasOutput
    {
        public PedidoDeCompraOutput ConverterPedidoDeCompraEmPedidoDeComprasOutput(
            PedidoFornecedor pedidoFornecedor, 
            List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensPedidoFornecedor,
            List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>> previsoesFornecedor)
        {
            PedidoDeCompraMappingProfile mappingProfile = new();
            PedidoDeCompraOutput pedidoDeCompra = mappingProfile.ObterPedidoDeCompraProfile()
                .Map<PedidoDeCompraOutput>(pedidoFornecedor);

            List<ItemPedidoFornecedorOutput> itens = new();
            // Output items keep the input order; an empty list gives an empty ItensPedido, and a
            // null list throws.
            foreach (var itemPedido in itensPedidoFornecedor)
            {
                var item = mappingProfile.ObterPedidoDeCompraProfile()
                    .Map<ItemPedidoFornecedorOutput>(itemPedido.Item1);
                // A null composition list leaves Composicoes null rather than empty, so readers of
                // the output must check for null.
                item.Composicoes = itemPedido.Item2 != null
                    ? mappingProfile.ObterPedidoDeCompraProfile().Map<List<ComposicaoOutput>>(itemPedido.Item2).ToImmutableList()
                    : null;
                itens.Add(item);
            }
            
            List<ParcelasFornecedorOutput> parcelas = new();
            foreach (var parcela in previsoesFornecedor)
            {
                var p = mappingProfile.ObterPedidoDeCompraProfile()
                    .Map<ParcelasFornecedorOutput>(parcela.Item1);
                
                // Adiciona Previsões de Fluxo para cada uma das Parcelas.
                p.PrevisaoFluxo = parcela.Item2 != null
                    ? mappingProfile.ObterPedidoDeCompraProfile().Map<PrevisaoFluxoOutput>(parcela.Item2)
                    : null;
                
                parcelas.Add(p);
            }

            pedidoDeCompra.ItensPedido = itens.ToImmutableList();
            pedidoDeCompra.Parcelas = parcelas.ToImmutableList();
            return pedidoDeCompra;
        }
    }
}
