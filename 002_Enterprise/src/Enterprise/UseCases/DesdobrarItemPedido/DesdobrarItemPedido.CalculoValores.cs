/*
 * Splits an order line into several quantity lines and gives each piece a share of the line's
 * money amounts in proportion to its quantity. _RatearDescontoGeral builds the ObjetoDesdobramento
 * list from the input: each piece gets its share of the general discount and cashback, the first
 * piece of each item is marked ItemPai, and load codes come from GerarCodigoCarga.
 * _CalcularValoresSubstituicaoTributaria takes such a list and shares out the tax-substitution
 * amount, while the entry, IPI and ICMS helpers compute the same proportional share for single
 * values. Shares are rounded to two places, and any rounding gap against the original goes to the
 * piece with the largest quantity. _GravarRelacionaPedidoCompraOrcamento writes to the database,
 * relinking a sales item to a purchase order and logging a purchase-order history entry.
 */
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using GalraRo.Core;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    using HistoricoPedidoCompra = Enterprise.Models.HistoricoPedidoCompra;
    public partial class DesdobrarItemPedido
    {


        /// <summary>
        /// Replaces the purchase-order link of sales item `item` with a new link carrying the split
        /// quantity, and records a history line for it. Nothing is written when the parameter check
        /// fails or when the order has no links at all.
        /// </summary>
        public void _GravarRelacionaPedidoCompraOrcamento(int numeroPedido, int item, decimal quantidade, string codigoProduto, string filial, EnterpriseDBContext dbContext)
        {
            // The whole method is skipped unless
            // _ParametroRelacionaPedidoCompraOrcamentoSobEncomenda returns true for the value
            // _ObterOidFilial gives for this order.
            if (_ParametroRelacionaPedidoCompraOrcamentoSobEncomenda((_ObterOidFilial((numeroPedido, dbContext)), dbContext)))
            {
                // Collects the existing links of this order by matching each link's sales item to
                // the order's item numbers; the list is materialised so it can still be read after
                // rows are removed below.
                var relacionaPedidoCompraComVenda = (from rpco in dbContext.RelacionaPedidosCompraOrcamentos
                                                     join i in dbContext.ItensPedidos on rpco.ItemVenda equals i.NumeroItem
                                                     where i.NumeroPedido == numeroPedido
                                                     select new
                                                     {
                                                         rpco.NumeroPedidoCompra,
                                                         rpco.ItemCompra,
                                                         rpco.ItemVenda,
                                                         rpco.NumeroOrdemNota
                                                     }).ToList();

                if (relacionaPedidoCompraComVenda.Any())
                {
                    var registroRelacao = relacionaPedidoCompraComVenda.FirstOrDefault(p => p.ItemVenda == item);
                    // When the item already has a link, that row is deleted and saved before the
                    // new one is added, so the item ends up with one link built from this call.
                    if (registroRelacao != null)
                    {
                        //Apaga o antigo
                        var historPoRelacao = dbContext.RelacionaPedidosCompraOrcamentos.FirstOrDefault(p => p.ItemVenda == registroRelacao.ItemVenda);

                        dbContext.Remove(historPoRelacao);
                        dbContext.SaveChanges();
                    }

                    RelacionaPedidoCompraOrcamento newRelacionaPedidoCompraOrcamento = new RelacionaPedidoCompraOrcamento();
                    // Purchase order, purchase item and NumeroOrdemNota are copied from the first
                    // link in the in-memory list, which may be the row just deleted; only the
                    // sales item and quantity come from the arguments.
                    newRelacionaPedidoCompraOrcamento.NumeroPedidoCompra = relacionaPedidoCompraComVenda.FirstOrDefault().NumeroPedidoCompra;
                    newRelacionaPedidoCompraOrcamento.ItemCompra = relacionaPedidoCompraComVenda.FirstOrDefault().ItemCompra;
                    newRelacionaPedidoCompraOrcamento.ItemVenda = item;
                    newRelacionaPedidoCompraOrcamento.Quantidade = quantidade;
                    newRelacionaPedidoCompraOrcamento.NumeroOrdemNota = relacionaPedidoCompraComVenda.FirstOrDefault().NumeroOrdemNota;

                    dbContext.RelacionaPedidosCompraOrcamentos.Add(newRelacionaPedidoCompraOrcamento);

                    HistoricoPedidoCompra newHistoricoPedidoCompra = new HistoricoPedidoCompra();
                    // The history text names the trimmed product code and the order number, so
                    // codigoProduto must not be null.
                    newHistoricoPedidoCompra.Historico = $"Realizado nova vinculação do produto: {codigoProduto.Trim()} pela rotina de desdobramento de item do pedido para o pedido {numeroPedido}.";
                    newHistoricoPedidoCompra.NumeroPedido = numeroPedido;
                    newHistoricoPedidoCompra.CodigoFilial = filial;
                    // The timestamp comes from ObterDataHoraBD over the same context rather than
                    // the local clock.
                    newHistoricoPedidoCompra.Data = new ObterDataHoraBD().Executar(dbContext);
                    newHistoricoPedidoCompra.OidUsuario = 1;


                    dbContext.HistoricosPedidosCompras.Add(newHistoricoPedidoCompra);
                    // One SaveChanges persists both the new link and the history row together.
                    dbContext.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Returns the entry amount's share for `quantidade` out of `quantidadeOriginal`, e.g.
        /// 100.00 over 3 units for 1 unit gives 33.333… rounded to 33.33.
        /// </summary>
        public decimal _CalcularValorEntrada(decimal quantidadeOriginal, decimal quantidade, decimal? valorEntrada)
        {
            // A null, zero or negative amount makes the lifted comparison false, so the method
            // returns zero before dividing.
            if(!(valorEntrada > 0))
            {
                return decimal.Zero;
            }

            // Division comes before multiplication, so the per-unit value is computed first; a
            // zero quantidadeOriginal makes decimal division throw.
            return MathHelper.Arredondar((decimal)(valorEntrada / quantidadeOriginal) * quantidade, 2);
        }

        /// <summary>
        /// Same proportional rule for IPI: 9.00 over 4 units for 3 units gives 2.25 × 3 = 6.75.
        /// </summary>
        public decimal _CalcularIPIItemDesdobrado(decimal quantidadeOriginal, decimal quantidade, decimal? valorIpi)
        {
            if (!(valorIpi > 0))
            {
                return decimal.Zero;
            }

            return MathHelper.Arredondar((decimal)(valorIpi / quantidadeOriginal) * quantidade, 2);

        }

        /// <summary>
        /// Same proportional rule for ICMS; null or non-positive values return zero.
        /// </summary>
        public decimal _CalcularICMSItemDesdobrado(decimal quantidadeOriginal, decimal quantidade, decimal? valorICMS)
        {
            if (!(valorICMS > 0))
            {
                return decimal.Zero;
            }

            return MathHelper.Arredondar((decimal)(valorICMS / quantidadeOriginal) * quantidade, 2);
        }

        /// <summary>
        /// Fills ValorSubstituicaoTributaria on every entry of the list and renumbers Sequencia
        /// from 1 across the whole list, replacing the per-item numbering _RatearDescontoGeral
        /// assigns.
        /// </summary>
        public List<ObjetoDesdobramento> _CalcularValoresSubstituicaoTributaria(int numeroPedido, List<ObjetoDesdobramento> objetoListaDesdobramento, EnterpriseDBContext dbContext)
        {
            int sequenciaDesdobramentoItemMaiorQuantidade = 0;
            int sequencia = 0;
            decimal maiorQuantidadeItemDesdobrado = 0;
            decimal valorSubstituicaoTributariaItemOriginal = 0;
            decimal valorSubstituicaoTributariaItensPorQuantidade = 0;
            // Tracks which original items have already had their full amount counted, since
            // several pieces of one item share the same Item value.
            var itensSubstituicaoContabilizados = new HashSet<int>();
                                                   

            foreach (var objetoDesdobramento in objetoListaDesdobramento)
            {
                sequencia += 1;

                // Loads the original line with its complement only when it has a positive
                // tax-substitution amount; otherwise the piece gets zero.
                var itemPedido = (from it in dbContext.ItensPedidos
                                  join ic in dbContext.ItensPedidosComplemento on it.NumeroItem equals ic.NumeroItemPedido
                                  where it.NumeroPedido == numeroPedido && it.CodigoProduto == objetoDesdobramento.CodigoProduto
                                  && it.NumeroItem == objetoDesdobramento.Item && ic.ValorSubstituicaoTributaria > 0
                                  select new
                                  {
                                      it, ic
                                  }).FirstOrDefault();

                // Share = quantity × original amount ÷ original quantity, rounded to 2; 10.00
                // split 1/1/1 out of 3 gives 3.33 each.
                decimal valorSubstituicaoTributariaItemDesmembrandoAAA = itemPedido == null ? 0 : MathHelper.Arredondar((objetoDesdobramento.Quantidade * itemPedido.ic.ValorSubstituicaoTributaria) / objetoDesdobramento.QuantidadeOriginal, 2);

                objetoDesdobramento.ValorSubstituicaoTributaria = valorSubstituicaoTributariaItemDesmembrandoAAA;
                objetoDesdobramento.Sequencia = sequencia;
                valorSubstituicaoTributariaItensPorQuantidade += valorSubstituicaoTributariaItemDesmembrandoAAA;

                // The original amount is added once per distinct Item: HashSet.Add returns false
                // on repeats, so later pieces add zero.
                valorSubstituicaoTributariaItemOriginal += itemPedido == null || !itensSubstituicaoContabilizados.Add(objetoDesdobramento.Item) ? 0 : itemPedido.ic.ValorSubstituicaoTributaria;

                // Strict greater-than keeps the first piece among equal quantities as the one that
                // absorbs rounding.
                if (objetoDesdobramento.Quantidade > maiorQuantidadeItemDesdobrado)
                {
                    maiorQuantidadeItemDesdobrado = objetoDesdobramento.Quantidade;
                    sequenciaDesdobramentoItemMaiorQuantidade = sequencia;
                }
            }

            // In the 1/1/1 example the pieces total 9.99 against 10.00, so the 0.01 gap goes to
            // sequence 1, making it 3.34; the gap is computed over all items in the list together.
            if(valorSubstituicaoTributariaItensPorQuantidade != valorSubstituicaoTributariaItemOriginal)
            {
                foreach(var objetoDesdobramento in objetoListaDesdobramento)
                {
                    if(objetoDesdobramento.Sequencia == sequenciaDesdobramentoItemMaiorQuantidade)
                    {
                        objetoDesdobramento.ValorSubstituicaoTributaria += valorSubstituicaoTributariaItemOriginal - valorSubstituicaoTributariaItensPorQuantidade;
                    }
                }
            }

            return objetoListaDesdobramento;
        }

        /// <summary>
        /// Appends one ObjetoDesdobramento per requested quantity of each item to be split, sharing
        /// the general discount and cashback by quantity ratio and returning the same list it was
        /// given.
        /// </summary>
        public List<ObjetoDesdobramento> _RatearDescontoGeral(int numeroPedido, List<ObjetoDesdobramento> objetoListaDesdobramento, DesdobrarItemPedidoInput desdobrarItemPedidoInput, EnterpriseDBContext dbContext)
        {

            foreach(var itemDesdobrar in desdobrarItemPedidoInput.ItensDesdobrar)
            {
                int sequenciaDesdobramentoItemMaiorQuantidade = 0;
                int sequencia = 0;
                decimal maiorQuantidadeItemDesdobrado = 0;
                decimal descontoTotalItensPorQuantidade = 0;
                decimal novaQtdeItemOriginal = 0;
                string descricaoItemOriginal = string.Empty;
                string codigoRastreioOriginal = string.Empty;

                // The complement is eagerly loaded because discount, cashback, paint id and later
                // delivery are read from it.
                var itemPedido = dbContext.ItensPedidos.Include(p => p.Complemento).Where(p => p.NumeroPedido == numeroPedido && p.NumeroItem == itemDesdobrar.ItemPedido).FirstOrDefault();

                foreach(var itemQuantidadeDesdobrar in itemDesdobrar.QuantidadesDesdobrar)
                {
                    sequencia++;

                    // Ratio of this piece to the original quantity, e.g. 2 of 3 gives 0.666…
                    var novaQtdeItemDesmembrado = itemQuantidadeDesdobrar.Quantidade / itemDesdobrar.QuantidadeOriginal;

                    // Discount share rounded to 2: 10.00 × 2/3 → 6.67 and 10.00 × 1/3 → 3.33.
                    decimal descontoGeralItemDesmembradoA = MathHelper.Arredondar((decimal)(itemPedido.Complemento.DescontoGeral * novaQtdeItemDesmembrado), 2);
                    // Cashback is shared by the same ratio but not rounded and stays null when the
                    // total is null.
                    decimal? valorCashbackTotal = itemQuantidadeDesdobrar.Quantidade / itemDesdobrar.QuantidadeOriginal * itemPedido.Complemento.ValorCashbackTotal;

                    descontoTotalItensPorQuantidade += descontoGeralItemDesmembradoA;

                    // Largest quantity is tracked per item, since sequencia restarts at 1 for
                    // every item.
                    if (itemQuantidadeDesdobrar.Quantidade > maiorQuantidadeItemDesdobrado)
                    {
                        maiorQuantidadeItemDesdobrado = itemQuantidadeDesdobrar.Quantidade;
                        sequenciaDesdobramentoItemMaiorQuantidade = sequencia;
                    }

                    // ItemPai is true only for the first piece, while codigoRastreioOriginal is
                    // still empty; CodigoCarga is the line's own code for the first piece and a
                    // derived letter for later ones; FilialVerificacao uses the pickup branch when
                    // it is not blank, else the line's branch.
                    objetoListaDesdobramento.Add(new ObjetoDesdobramento()
                    {
                        Item = itemDesdobrar.ItemPedido,
                        CodigoProduto = itemPedido.CodigoProduto,
                        Quantidade = itemQuantidadeDesdobrar.Quantidade,
                        Preco = itemPedido.Preco,
                        DescontoGeral = descontoGeralItemDesmembradoA,
                        Reserva = itemPedido.Reserva,
                        QuantidadeOriginal = itemDesdobrar.QuantidadeOriginal,
                        TipoEntrega = itemQuantidadeDesdobrar.TipoEntrega,
                        Sequencia = sequencia,
                        ValorIPI = itemPedido.ValorIPI,
                        ValorIcms = itemPedido.ValorIcms,
                        ValorEntrada = itemPedido.Valentrada,
                        ValorSaldoEntrada = itemPedido.Valentrada,
                        Filial = itemPedido.CodigoFilial,
                        DataMarcada = itemQuantidadeDesdobrar.DataMarcada,
                        Turno = itemQuantidadeDesdobrar.Turno,
                        ValorCashbackTotal = valorCashbackTotal,
                        Encomenda = itemQuantidadeDesdobrar.Encomenda,
                        NumeroPedido = numeroPedido,
                        IdTinta = itemPedido.Complemento.IdTinta,
                        PrevisaoEntrega = itemQuantidadeDesdobrar.PrevisaoEntrega,
                        AtualizarTipoComponente = false,
                        ItemPai = itemPedido.CodigoProduto != codigoRastreioOriginal ? true : false,
                        CodigoCarga = GerarCodigoCarga(itemDesdobrar.ItemPedido, descricaoItemOriginal, itemPedido.CodigoCarga, dbContext),
                        DigitoVerificador = itemPedido.DigitoVerificador,
                        EntregaPosterior = itemPedido.Complemento.EntregaPosterior,
                        ReservaDeLoteLista = new List<ReservaLoteProduto>(),
                        FilialVerificacao = string.IsNullOrEmpty(itemPedido.CodigoFilialRetirada.Trim()) ? itemPedido.CodigoFilial : itemPedido.CodigoFilialRetirada
                    });

                    // Updated after the add so the next piece compares against this product and
                    // derives its load code from this piece's code.
                    codigoRastreioOriginal = itemPedido.CodigoProduto;
                    descricaoItemOriginal = objetoListaDesdobramento[objetoListaDesdobramento.Count - 1].CodigoCarga;
                }

                // If rounded shares miss the line's discount, the difference is added to the
                // largest-quantity piece; e.g. 1/1/1 of 10.00 gives 3.33 × 3 = 9.99, so sequence 1
                // becomes 3.34.
                if(descontoTotalItensPorQuantidade != itemPedido.Complemento.DescontoGeral && sequenciaDesdobramentoItemMaiorQuantidade > 0)
                {
                    foreach(var objetoDesdobrar in objetoListaDesdobramento)
                    {
                        // Both Sequencia and Item must match because earlier items in the list
                        // reuse the same sequence numbers.
                        if(objetoDesdobrar.Sequencia == sequenciaDesdobramentoItemMaiorQuantidade && objetoDesdobrar.Item == itemDesdobrar.ItemPedido)
                        {
                            decimal? novoDescontoGeral = objetoDesdobrar.DescontoGeral + (itemPedido.Complemento.DescontoGeral - descontoTotalItensPorQuantidade);
                            objetoDesdobrar.DescontoGeral = novoDescontoGeral;
                        }
                    }                    
                }

            }


            return objetoListaDesdobramento;
        }


        /// <summary>
        /// Returns the line's load code when there is no previous piece code; otherwise returns one
        /// character derived from the first character of the previous piece's code.
        /// </summary>
        private string GerarCodigoCarga(int itemPedido, string ultimoCodigoCarga, string codigoCarga, EnterpriseDBContext dbContext)
        {
            if (string.IsNullOrEmpty(ultimoCodigoCarga))
            {
                return codigoCarga;
            }

            // Only the first character is used, so "B7" leads to "C" and any further characters
            // are dropped.
            var base26Char = ultimoCodigoCarga[0];

            if (base26Char >= 'A' && base26Char <= 'Z')
            {
                // Uppercase letters advance by one, with 'Z' wrapping to 'A'; any other character
                // is returned unchanged, so a code starting with '5' repeats "5" for every later
                // piece.
                base26Char = base26Char != 'Z' ? (char)(base26Char + 1) : (char)65;
            }
                        
            return base26Char.ToString();
        }

    }
}
