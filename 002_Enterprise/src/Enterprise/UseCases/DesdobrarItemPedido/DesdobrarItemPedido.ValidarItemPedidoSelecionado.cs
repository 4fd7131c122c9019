/*
 * Queues, without running them, the validation rules for one order item being split into
 * quantities. For each requested quantity it walks the shared itensPedido list and adds
 * predicate/message pairs to pipelineValidacoes. These cover stock, lot or minimum-sale multiples,
 * the order block and the marked-date and delivery-forecast rules. The partial class supplies the
 * database context, the domain service and the parameter flags, and these must be set before the
 * call. The pipeline evaluates the rules later.
 */
using Enterprise.Models;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    using Enterprise.Models;

    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Adds one group of rules per quantity in QuantidadesDesdobrar, so two quantities queue
        /// every check twice, each bound to its own quantity. The input parameter is not read here.
        /// </summary>
        private void ValidarItemPedidoSelecionado(DesdobrarItemPedidoInput input, ItemADesdobrarInput itemDesdobrar, DateTime dataAtual)
        {
            foreach (var quantidadeDesdobrar in itemDesdobrar.QuantidadesDesdobrar.ToList())
            {
                itensPedido.ForEach(item =>
                {
                    // This is non-null only when the current item shares its product code with the
                    // selected item number. Items of other products add no rules.
                    var produtoSelecionado = itensPedido.FirstOrDefault(p => p.CodigoProduto == item.CodigoProduto && p.NumeroItem == itemDesdobrar.ItemPedido);

                    if (produtoSelecionado != null)
                    {
                        // A non-blank pickup branch overrides the item's own branch for every
                        // stock, lot and minimum-sale lookup below.
                        var filialVerificacao = string.IsNullOrEmpty(item.CodigoFilialRetirada.Trim()) ? item.CodigoFilial : item.CodigoFilialRetirada;
                        // With no stock row for that branch and product, the stock counts as 0, so
                        // the expedition check fails for any positive quantity.
                        var quantidadeEstoque = produtoSelecionado.Produto.ItensFiliaisEstoques.FirstOrDefault(p => p.CodigoFilial == filialVerificacao && p.CodigoProduto == item.CodigoProduto)?.Quantidade ?? 0;

                        bool utilizaVendaMinimaPorLote = _ObterParametro((_ObterOidFilialPeloCodigo((filialVerificacao, dbContext)), "UTILIZA_VENDA_MINIMA_POR_LOTE", dbContext));
                        // Lot control needs both the branch parameter and a database stock row
                        // flagged ControlaLote. A missing row counts as false.
                        bool controlaLote = utilizaVendaMinimaPorLote && dbContext.ItensFiliaisEstoque.FirstOrDefault(p => p.CodigoProduto == item.CodigoProduto && p.Filial.CodigoFilial == filialVerificacao)?.ControlaLote == true;

                        List<LoteProduto> listaLotesProduto = controlaLote ?
                            dominio._ObterLotesDoItemParaValidarVendaMinima(filialVerificacao, item.CodigoProduto, item.NumeroItem, dbContext) : null;

                        var validarVendaMinimaFilialProduto = true;

                        // The stock check is queued only for the item whose number is the one
                        // being split, not for other items of the same product.
                        if (item.NumeroItem == itemDesdobrar.ItemPedido)
                        {
                            pipelineValidacoes.Adicionar(
                                _ => dominio.VerificarSaldoNaExpedicao(quantidadeDesdobrar, itemDesdobrar, quantidadeEstoque),
                                _ => $"Quantidade desdobrada do item {itemDesdobrar.ItemPedido} maior que a quantidade em estoque na Expedição.");
                        }

                        if (controlaLote && listaLotesProduto != null && listaLotesProduto.Count > 0)
                        {
                            validarVendaMinimaFilialProduto = false;
                            listaLotesProduto.ForEach(lote =>
                            {
                                if (lote.VendaMinima > 0)
                                {
                                    // The remainder is computed now and captured by the rule. For
                                    // example, quantity 10 with lot minimum 4 leaves 2, and the
                                    // rule fails.
                                    var resto = quantidadeDesdobrar.Quantidade % lote.VendaMinima;

                                    pipelineValidacoes.Adicionar(
                                        _ => !(resto > 0),
                                        _ => $"Quantidade deve ser múltiplo de '{lote.VendaMinima}', do produto '{produtoSelecionado.Produto.DescricaoCurta.Trim()}' como informado no Lote.");
                                }
                                else
                                {
                                    validarVendaMinimaFilialProduto = true;
                                }
                            });
                        }
                        ;

                        if (validarVendaMinimaFilialProduto)
                        {
                            var vendaMinimaFilialEstoque = produtoSelecionado.Produto.ItensFiliaisEstoques
                                    .FirstOrDefault(p => p.CodigoFilial == filialVerificacao && p.CodigoProduto == item.CodigoProduto);
                            var vendaMinimaProduto = produtoSelecionado.Produto.Complemento.VendaMinima;

                            /* Validações de Venda Mínima */
                            if (vendaMinimaFilialEstoque != null && vendaMinimaFilialEstoque.VendaMinima != null && vendaMinimaFilialEstoque.VendaMinima > 0)
                            {
                                // Both rules apply only when the stock row has a positive minimum.
                                // For example, with a minimum of 6, 12 passes, while 8 passes this
                                // rule but fails the multiple check with remainder 2.
                                pipelineValidacoes.Adicionar(
                                    _ => quantidadeDesdobrar.Quantidade >= vendaMinimaFilialEstoque.VendaMinima,
                                    _ => $"Quantidade desdobrada menor que informado na tabela ITEMFILEST."
                                );

                                var resto = quantidadeDesdobrar.Quantidade % vendaMinimaFilialEstoque.VendaMinima;

                                pipelineValidacoes.Adicionar(
                                    _ => !(resto > 0),
                                    _ => $"Quantidade deve ser multiplo de '{vendaMinimaFilialEstoque.VendaMinima}', do produto '{produtoSelecionado.Produto.DescricaoCurta.Trim()}' como informado em ITEMFILEST."
                                );
                            }

                            // A missing stock row, or a null or zero minimum on it, falls back to
                            // the product complement. That value must exist, and it is enforced as
                            // a multiple only when positive.
                            if (vendaMinimaFilialEstoque?.VendaMinima == null || vendaMinimaFilialEstoque?.VendaMinima == 0)
                            {
                                pipelineValidacoes.Adicionar(
                                       _ => vendaMinimaProduto.HasValue,
                                       _ => $"Venda minima do produto '{produtoSelecionado.Produto.DescricaoCurta.Trim()}' não informada em COMPLEMENTOPRODUTO."
                                );

                                if (vendaMinimaProduto > 0)
                                {
                                    var resto = quantidadeDesdobrar.Quantidade % vendaMinimaProduto;

                                    pipelineValidacoes.Adicionar(
                                        _ => !(resto > 0),
                                        _ => $"Quantidade deve ser multiplo de '{vendaMinimaProduto}', do produto '{produtoSelecionado.Produto.DescricaoCurta.Trim()}' como informado em COMPLEMENTOPRODUTO."
                                    );
                                }
                            }
                        }

                        // Fails only when the product blocks orders and this quantity carries an
                        // Encomenda value.
                        pipelineValidacoes.Adicionar(
                            _ => !(produtoSelecionado.Produto.Complemento.BloquearEncomenda == true) || (!quantidadeDesdobrar.Encomenda.HasValue),
                            _ => $"O produto '{produtoSelecionado.Produto.DescricaoCurta.Trim()}' não pode ser encomendado."
                        );
                    }
                });

                // When both parameters are on, a marked date is required only for delivery type
                // "F".
                pipelineValidacoes.Adicionar(
                    _ => !(parametroDefinirPrevisaoEntregaPorItem && parametroDataMarcadaObrigatoriaOrcamento) || quantidadeDesdobrar.DataMarcada.HasValue || quantidadeDesdobrar.TipoEntrega != "F",
                    _ => $"Data marcada obrigatoria para este pedido"
                );
                // With both parameters on, a marked date earlier than today's date (time ignored)
                // is rejected. An absent date passes this rule.
                pipelineValidacoes.Adicionar(
                    _ => !(parametroDefinirPrevisaoEntregaPorItem && parametroDataMarcadaObrigatoriaOrcamento) || !quantidadeDesdobrar.DataMarcada.HasValue || quantidadeDesdobrar.DataMarcada >= dataAtual.Date,
                    _ => $"Data marcada nao pode ser menor que data atual"
                );

                pipelineValidacoes.Adicionar(
                    _ => !parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento || !quantidadeDesdobrar.DataMarcada.HasValue || quantidadeDesdobrar.PrevisaoEntrega.HasValue,
                    _ => $"Previsão de entrega obrigatória informar, uma vez que data marcada foi informada"
                );

                pipelineValidacoes.Adicionar(
                _ => !parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento || quantidadeDesdobrar.DataMarcada.HasValue || !quantidadeDesdobrar.PrevisaoEntrega.HasValue,
                _ => $"Data marcada obrigatória informar, uma vez que previsão de entrega foi informada"
                );
            }
        }
    }

    /// <summary>
    /// Positional record with value equality holding the seven values named in its constructor.
    /// Nothing in this method reads it.
    /// </summary>
    public record ObjetoParaListadeRota(int Id, DateTime? Data, int? Capacidade, string CodigoRota, int? Encaixe, int? Bloqueado, int? IdTipoFrete);
}
