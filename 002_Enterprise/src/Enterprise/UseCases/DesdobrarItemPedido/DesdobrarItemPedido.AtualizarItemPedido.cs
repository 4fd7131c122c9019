/*
 * Splits one order item into another during an order split, or updates it in place, and keeps the
 * delivery mode, commitment ("empenho") and complement rows in step with it.
 * _AtualizaOuInsereItemPedidoEItemPedidoComplemento is the main step. It copies the split values
 * onto the item, then either saves the item and its complement in place or inserts a new item
 * through InserirItemPedidoVendaManual plus a cloned complement, and returns the item number.
 * _AtualizaEmpenho and _AtualizarOidModalidadeEntrega take an order number and an item number and
 * adjust the commitment row and the delivery mode. Each step calls SaveChanges on the shared
 * dbContext right away, so later queries see the rows written before them.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Pedido;
using Enterprise.UseCases.Parametro;
using System.Runtime.CompilerServices;
using static Enterprise.UseCases.Pedido.InserirItemPedidoVendaManual;
using System.Text.Json;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Atualiza o campo OidModalidadeEntrega do item pedido.
        /// </summary>
        /// <param name="numeroPedido">Número do pedido.</param>
        /// <param name="objetoDesdobrado">Item a ser desdobrado e que originou a desdobra do pedido.</param>
        /// <param name="numeroItemNovo">Número do item.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>void.</returns>
        private void _AtualizarOidModalidadeEntrega(int numeroPedido, ObjetoDesdobramento objetoDesdobrado, int numeroItemNovo, EnterpriseDBContext dbContext)
        {
            // The branch's parameter is read once, before any branching. Its Resultado.Valor picks
            // one of four fixed delivery categories further down.
            var parametroOrcamentoModalidadeEntrega =
                _ParametroModalidadeEntregaPadraoOrcamento((_ObterOidFilial((numeroPedido, dbContext)), dbContext));

            // The current delivery mode is read from the complement of the source item
            // (objetoDesdobrado.Item), not from the new item. It is an int?, and a lifted
            // comparison such as null <= 7 is false, so a null mode skips both blocks below and
            // nothing is written.
            int? OidModalidadeEntrega = dbContext.ItensPedidosComplemento.Where(p => p.NumeroItemPedido == objetoDesdobrado.Item).FirstOrDefault().OidModalidadeEntrega;

            // When the split names a branch and the stored mode is 7 or less, the mode is replaced
            // by the 39666 lookup. If that category exists, the new value is 39666, which is not
            // <= 7, so the next block is skipped. If it does not exist, the lookup returns 0,
            // which still satisfies <= 7 and lets the block run.
            if (!String.IsNullOrEmpty(objetoDesdobrado.Filial) && OidModalidadeEntrega <= 7)
            {
                OidModalidadeEntrega = _ObterModalidadeDeEntrega(39666, dbContext);
            }

            // The mode is rewritten only while it is still 7 or less and the branch parameter has
            // a value. Otherwise nothing is saved.
            if (OidModalidadeEntrega <= 7 && !String.IsNullOrEmpty(parametroOrcamentoModalidadeEntrega.Resultado.Valor))
            {
                var modalidadeNova = 0;
                // Maps the parameter text to a category id: "1"→39666, "2"→39667, "3"→39668,
                // "4"→39669. Any other text leaves modalidadeNova at 0, and the existing mode is
                // saved unchanged.
                switch (parametroOrcamentoModalidadeEntrega.Resultado.Valor)
                {
                    case "1":
                        modalidadeNova = 39666;
                        break;
                    case "2":
                        modalidadeNova = 39667;
                        break;
                    case "3":
                        modalidadeNova = 39668;
                        break;
                    case "4":
                        modalidadeNova = 39669;
                        break;
                }

                if (modalidadeNova > 0)
                {
                    // The lookup can return 0 if the chosen id is not a child of category 39665,
                    // and that 0 is what gets stored.
                    OidModalidadeEntrega = _ObterModalidadeDeEntrega(modalidadeNova, dbContext);
                }

                // The target row is the highest item number in the order, not numeroItemNovo. Max
                // over an empty set of int throws, so the order needs at least one item here.
                int numeroItemSalvo = dbContext.ItensPedidos.Where(p => p.NumeroPedido == objetoDesdobrado.NumeroPedido).Max(p => p.NumeroItem);

                var itensPedidosComplemento = dbContext.ItensPedidosComplemento.Where(p => p.NumeroItemPedido == numeroItemSalvo).FirstOrDefault();
                // In this block the mode is never null, because it passed <= 7 or was set from an
                // int. GetValueOrDefault only unwraps it.
                itensPedidosComplemento.OidModalidadeEntrega = OidModalidadeEntrega.GetValueOrDefault();
                dbContext.Update(itensPedidosComplemento);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Checks that an id is a child of category 39665. It returns that same id when such a
        /// category exists, and 0 otherwise.
        /// </summary>
        private int _ObterModalidadeDeEntrega(int modalidadeEntregaAoCliente, EnterpriseDBContext dbContext)
        {
            var oid = dbContext.Categorias.Where(p => p.CategoriaPaiOid == 39665 && p.Oid == modalidadeEntregaAoCliente).FirstOrDefault();

            if (oid == null)
            {
                return 0;
            }
            else
            {
                return oid.Oid;
            }
        }

        /// <summary>
        /// Atualiza ou insere os itens de empenho.
        /// </summary>
        /// <param name="numeroPedido">Número do pedido.</param>
        /// <param name="numeroItemNovo">Número do item a ser atualizado.</param>
        /// <param name="objetoDesdobrado">>Item a ser desdobrado e que originou a desdobra do pedido.</param>
        /// <param name="itemPedidoAtualiza">Item do pedido de acordo com o número do pedido e do item.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Void</returns>
        public void _AtualizaEmpenho(int numeroPedido, int numeroItemNovo, ObjetoDesdobramento objetoDesdobrado, ItemPedido itemPedidoAtualiza, EnterpriseDBContext dbContext)
        {
            //Atualiza Empenho
            bool empenho = dbContext.Pedidos.Where(p => p.NumeroPedido == numeroPedido && p.Empenho != null).Any();
            // Only orders whose Empenho column is set have commitment rows to maintain. Any other
            // order leaves this method with no change.
            if (empenho)
            {
                // The row is looked up by the source item number. If the source item has no
                // commitment row, nothing is updated or added.
                var empenhoItemPedido = dbContext.ItensPedidosEmpenho.Where(p => p.NumeroPedido == numeroPedido && p.NumeroItem == objetoDesdobrado.Item).FirstOrDefault();

                if (empenhoItemPedido != null)
                {
                    // If the split kept the source item's number, the existing commitment row is
                    // moved to itemPedidoAtualiza.NumeroItem and its invoice quantity becomes the
                    // split quantity.
                    if (numeroItemNovo == objetoDesdobrado.Item)
                    {

                        //Atualiza
                        empenhoItemPedido.NumeroItem = itemPedidoAtualiza.NumeroItem;
                        // Only the split's share is kept. For example, splitting 10 units into 4 +
                        // 6 leaves this row with the split object's Quantidade.
                        empenhoItemPedido.QuantidadeNotaFiscal = objetoDesdobrado.Quantidade;

                        dbContext.Update(empenhoItemPedido);
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        // If the item number changed, a new commitment row is added for
                        // numeroItemNovo. It copies the invoice data of the source row but takes
                        // the split quantity. The source row is left as it was.
                        var itemPedidoEmpenho = new ItemPedidoEmpenho()
                        {
                            NumeroPedido = empenhoItemPedido.NumeroPedido,
                            NumeroItem = numeroItemNovo,
                            CotacaoPerdida = empenhoItemPedido.CotacaoPerdida,
                            OrdemImpressao = empenhoItemPedido.OrdemImpressao,
                            PrecoUnitarioNotaFiscal = empenhoItemPedido.PrecoUnitarioNotaFiscal,
                            QuantidadeNotaFiscal = objetoDesdobrado.Quantidade,
                            TextoTecnico = empenhoItemPedido.TextoTecnico,
                            UnidadeNotaFiscal = empenhoItemPedido.UnidadeNotaFiscal
                        };

                        dbContext.Add(itemPedidoEmpenho);
                        dbContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Atualiza os campos de Itens Pedidos e Itens Pedido Complemento
        /// ou insere itens quando o item desdobrado ainda não existe no pedido.
        /// </summary>
        /// <param name="numeroItemNovo">Número do item a ser inserido.</param>
        /// <param name="objetoDesdobrado">>Item a ser desdobrado e que originou a desdobra do pedido.</param>
        /// <param name="itemPedidoAtualiza">Item do pedido de acordo com o número do pedido e do item.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <param name="transactionContext">Contexto de desfazer transação.</param>
        /// <returns>Número do item.</returns>
        public int _AtualizaOuInsereItemPedidoEItemPedidoComplemento(int numeroItemNovo, ObjetoDesdobramento objetoDesdobrado, ItemPedido itemPedidoAtualiza, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            //Itens Pedidos
            AtualizarColunasItemPedido(objetoDesdobrado, itemPedidoAtualiza);

            // Caso as condicoes abaixo sejam verdadeiras, ele atualiza, pois o item pedidos ja esta criado,
            //não tendo nenhuma necessidade de cria-lo
            if ((objetoDesdobrado.Item != numeroItemNovo && objetoDesdobrado.AtualizarTipoComponente) || objetoDesdobrado.ItemPai)
            {
                // Update branch. It is chosen when the split targets a different item number and
                // AtualizarTipoComponente is set, or when the item is a parent. For example,
                // Item=3, numeroItemNovo=5 with AtualizarTipoComponente saves item 3 in place and
                // returns 3. Item=3, numeroItemNovo=3 with ItemPai false falls to the insert
                // branch.
                dbContext.Update(itemPedidoAtualiza);
                dbContext.SaveChanges();

                // Itens Pedidos Complemento
                numeroItemNovo = _AtualizaItensEComplemento(objetoDesdobrado, dbContext);
            }
            else // Ele insere itens pedidos e item pedido complemento, pois esse item nao existia no incialmente
            {
                //Inserir novo item pedido de venda manual
                numeroItemNovo = _InserirItensEComplemento(objetoDesdobrado, itemPedidoAtualiza, dbContext, transactionContext);
            }

            // In the update branch this is the source item number returned by
            // _AtualizaItensEComplemento. In the insert branch it is the number created by the
            // manual-sale insert.
            return numeroItemNovo;
        }

        // Atualiza o item pedido
        private static void AtualizarColunasItemPedido(ObjetoDesdobramento objetoDesdobrado, ItemPedido itemPedidoAtualiza)
        {
            // The split values are copied onto the entity in memory only. Saving happens in the
            // caller's update branch, or on a clone in the insert branch.
            itemPedidoAtualiza.Preco = objetoDesdobrado.Preco;
            itemPedidoAtualiza.Reserva = objetoDesdobrado.Reserva;
            itemPedidoAtualiza.ValorIPI = objetoDesdobrado.ValorIPI;
            itemPedidoAtualiza.CodigoFilial = objetoDesdobrado.Filial;
            itemPedidoAtualiza.Quantidade = objetoDesdobrado.Quantidade;
            itemPedidoAtualiza.TipoEntrega = objetoDesdobrado.TipoEntrega;
            itemPedidoAtualiza.Valentrada = objetoDesdobrado.ValorEntrada;
            itemPedidoAtualiza.DataPrevisaoEntrega = objetoDesdobrado.PrevisaoEntrega;
            itemPedidoAtualiza.CodigoCarga = objetoDesdobrado.CodigoCarga;
            // A parent item always gets DigitoVerificador "0", whatever digit the split object
            // carries.
            itemPedidoAtualiza.DigitoVerificador = objetoDesdobrado.ItemPai ? "0" : objetoDesdobrado.DigitoVerificador;
            // ValorIcms comes from the split, with null turned into 0. The lines after it only
            // fill nulls in the item's own nullable columns with 0 or an empty string. Values
            // already present are kept.
            itemPedidoAtualiza.ValorIcms = objetoDesdobrado.ValorIcms ?? 0.00m;
            itemPedidoAtualiza.Precocomis = itemPedidoAtualiza.Precocomis ?? 0.00m;
            itemPedidoAtualiza.Planosemjuros = itemPedidoAtualiza.Planosemjuros ?? 0.00m;
            itemPedidoAtualiza.Lotenf = itemPedidoAtualiza.Lotenf ?? string.Empty;
            itemPedidoAtualiza.GarantiaVenda = itemPedidoAtualiza.GarantiaVenda ?? 0.00m;
            itemPedidoAtualiza.Cmipi = itemPedidoAtualiza.Cmipi ?? string.Empty;
            itemPedidoAtualiza.PrecoSemTaxaFinanceira = itemPedidoAtualiza.PrecoSemTaxaFinanceira ?? 0.00m;
            itemPedidoAtualiza.PrecoOferta = itemPedidoAtualiza.PrecoOferta ?? 0.00m;
            itemPedidoAtualiza.Valoripitx = itemPedidoAtualiza.Valoripitx ?? 0.00m;
            return;
        }

        // Prepara para inserir o ItemPedido e o ItemPedidoComplemento
        private static int _InserirItensEComplemento(ObjetoDesdobramento objetoDesdobrado, ItemPedido itemPedidoAtualiza, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            //Inserir novo item pedido de venda manual
           
            var inserirItemPedidoVendaManual = new InserirItemPedidoVendaManual();
            // The item is cloned before it is detached, so the clone carries the split values set
            // by AtualizarColunasItemPedido. Detaching stops later SaveChanges calls from writing
            // those changes back to the source item's row.
            var itemPedidoInput = (ItemPedido)itemPedidoAtualiza.Clone();
            dbContext.Entry(itemPedidoAtualiza).State = EntityState.Detached;
            // The number is reset to 0 before the insert. The item number actually used afterwards
            // is the one returned by the manual-sale insert's result.
            itemPedidoInput.NumeroItem = 0;
            int numeroItemNovo = inserirItemPedidoVendaManual.Executar(new Input { ItemPedido = itemPedidoInput }, dbContext, transactionContext).RBang().NumeroItem;
            // Persists the new item before its complement is read and cloned, so the complement
            // can point at numeroItemNovo.
            dbContext.SaveChanges();
            // Itens Pedidos Complemento
            // Sempre deverá trazer apenas um retorno
            var itemPedidoComplementoAtualiza = dbContext.ItensPedidosComplemento.Where(p => p.NumeroItemPedido == objetoDesdobrado.Item).FirstOrDefault();
            //Valores de frete,frete especial = 0 e entre localizador e substituicao tributaria 
            if (_ParametroTrabalhaFretePorFaixaPesoCubagem((_ObterOidFilial((objetoDesdobrado.NumeroPedido, dbContext)), dbContext)) && objetoDesdobrado.TipoEntrega != "F")
            {
                itemPedidoComplementoAtualiza.FretePesoOuCubagemId = 0;
                itemPedidoComplementoAtualiza.IdFreteEspecial = 0; //Caso seja descabido o campo id freteespecial ao inves de registro na tabela, gravara 0 na tabela fretepesoordenadoitempedido apagando os registros e colocaremos o numero 0 no campo ID freteespecial da tabela S385151
            }

            // Same clone-then-detach order as for the item. The detached source complement is not
            // saved again, and the clone is added as a new row with a different NumeroItemPedido.
            var itemPedidoComplementoInput = (ItemPedidoComplemento)itemPedidoComplementoAtualiza.Clone();
            dbContext.Entry(itemPedidoComplementoAtualiza).State = EntityState.Detached;

            itemPedidoComplementoInput.NumeroItemPedido = numeroItemNovo;
            itemPedidoComplementoInput.DescontoGeral = objetoDesdobrado.DescontoGeral;
            // On insert, the scheduled date and shift are always copied from the split. The update
            // path copies them only when the per-item delivery forecast parameter is on.
            itemPedidoComplementoInput.DataMarcada = objetoDesdobrado.DataMarcada;
            itemPedidoComplementoInput.Turno = objetoDesdobrado.Turno;
            itemPedidoComplementoInput.ValorCashbackTotal = objetoDesdobrado.ValorCashbackTotal;
            itemPedidoComplementoInput.IdTinta = objetoDesdobrado.IdTinta;
            // ValorDescontoMaximo is null-filled only on this insert path. The shared column
            // helper below does not touch it.
            itemPedidoComplementoInput.ValorDescontoMaximo = itemPedidoComplementoInput.ValorDescontoMaximo ?? 0.00m;
            AtulizaColunasItemPedidoComplemento(objetoDesdobrado, itemPedidoComplementoInput);

            // Add, not Update: the clone is untracked and carries the new item number, so it is
            // inserted as a separate complement row.
            dbContext.Add(itemPedidoComplementoInput);
            dbContext.SaveChanges();

            return numeroItemNovo;
        }
            
        // Atualiza o itemPedidoComplemento
        private static int _AtualizaItensEComplemento(ObjetoDesdobramento objetoDesdobrado, EnterpriseDBContext dbContext)
        {
            // Itens Pedidos Complemento
            // Sempre deverá trazer apenas um retorno
            var numero = objetoDesdobrado.Item;
            // Unlike the insert path, the source item's complement stays tracked and is changed in
            // place. Its item number is not altered.
            var itemPedidoComplementoAtualiza = dbContext.ItensPedidosComplemento.Where(p => p.NumeroItemPedido == objetoDesdobrado.Item).FirstOrDefault();

            itemPedidoComplementoAtualiza.DescontoGeral = objetoDesdobrado.DescontoGeral;
            itemPedidoComplementoAtualiza.IdTinta = objetoDesdobrado.IdTinta;
            AtulizaColunasItemPedidoComplemento(objetoDesdobrado, itemPedidoComplementoAtualiza);

            // Scheduled date and shift follow the split only when the per-item delivery forecast
            // parameter is enabled. Otherwise the stored values stay.
            if (_ParametroDefinirPrevisaoEntregaPorItem(dbContext))
            {
                itemPedidoComplementoAtualiza.DataMarcada = objetoDesdobrado.DataMarcada;
                itemPedidoComplementoAtualiza.Turno = objetoDesdobrado.Turno;
            }

            //Valores de frete,frete especial = 0 e entre localizador e substituicao tributaria 
            if (_ParametroTrabalhaFretePorFaixaPesoCubagem((_ObterOidFilial((objetoDesdobrado.NumeroPedido, dbContext)), dbContext)) && objetoDesdobrado.TipoEntrega != "F")
            {
                itemPedidoComplementoAtualiza.FretePesoOuCubagemId = 0;
                itemPedidoComplementoAtualiza.IdFreteEspecial = 0; //Caso seja descabido o campo id freteespecial ao inves de registro na tabela, gravara 0 na tabela fretepesoordenadoitempedido apagando os registros e colocaremos o numero 0 no campo ID freteespecial da tabela S385151
            }

            dbContext.Update(itemPedidoComplementoAtualiza);
            dbContext.SaveChanges();

            // Returns the source item number, read before any change, as the number of the item
            // that now holds the split.
            return numero;
        }

        //Prepara para atualizar as novas colunas do item pedido complemento por ordem alfabetica
        private static void AtulizaColunasItemPedidoComplemento(ObjetoDesdobramento objetoDesdobrado, ItemPedidoComplemento itemPedidoComplemento)
        {
            // Substitution tax and ICMS always come from the split object, with a null ICMS
            // becoming 0. Every other assignment here only replaces null with 0 or an empty
            // string, so existing values survive. Nothing is saved here, so the caller's
            // SaveChanges persists these changes.
            itemPedidoComplemento.ValorSubstituicaoTributaria = objetoDesdobrado.ValorSubstituicaoTributaria;
            itemPedidoComplemento.ValorIcms = objetoDesdobrado.ValorIcms ?? 0.00m;
            itemPedidoComplemento.Montagem = itemPedidoComplemento.Montagem ?? 0.00m;
            itemPedidoComplemento.NumeroNotaAvulso = itemPedidoComplemento.NumeroNotaAvulso ?? string.Empty;
            itemPedidoComplemento.NumeroOrdemAvulso = itemPedidoComplemento.NumeroOrdemAvulso ?? 0;
            itemPedidoComplemento.OidFuncionario = itemPedidoComplemento.OidFuncionario ?? 0;
            itemPedidoComplemento.PercentualComissao = itemPedidoComplemento.PercentualComissao ?? 0.00m;
            itemPedidoComplemento.PesoFinal = itemPedidoComplemento.PesoFinal ?? 0.00m;
            itemPedidoComplemento.PesoInicial = itemPedidoComplemento.PesoInicial ?? 0.00m;
            itemPedidoComplemento.PrecoBase = itemPedidoComplemento.PrecoBase ?? 0.00m;
            itemPedidoComplemento.OidConcorrente = itemPedidoComplemento.OidConcorrente ?? 0;
            itemPedidoComplemento.SerieAvulso = itemPedidoComplemento.SerieAvulso ?? string.Empty;
            itemPedidoComplemento.TpaSemDesconto = itemPedidoComplemento.TpaSemDesconto ?? string.Empty;
            itemPedidoComplemento.ValorNfAvulso = itemPedidoComplemento.ValorNfAvulso ?? 0.00m;
            itemPedidoComplemento.OidPesquisaDePreco = itemPedidoComplemento.OidPesquisaDePreco ?? 0;
            itemPedidoComplemento.PercentualBonificacao = itemPedidoComplemento.PercentualBonificacao ?? 0.00m;
            itemPedidoComplemento.PercentualComissaoVendedorExterno = itemPedidoComplemento.PercentualComissaoVendedorExterno ?? 0.00m;
            itemPedidoComplemento.PercentualComissaoOriginalVendedorExterno = itemPedidoComplemento.PercentualComissaoOriginalVendedorExterno ?? 0.00m;
            itemPedidoComplemento.PercentualCustoFinanceiro = itemPedidoComplemento.PercentualCustoFinanceiro ?? 0.00m;
            itemPedidoComplemento.PrecoVendaMinimo = itemPedidoComplemento.PrecoVendaMinimo ?? 0.00m;
            itemPedidoComplemento.ValorCustoFrete = itemPedidoComplemento.ValorCustoFrete ?? 0.00m;
            itemPedidoComplemento.ValorCustoReal = itemPedidoComplemento.ValorCustoReal ?? 0.00m;            
            itemPedidoComplemento.LiberacaoBonificacao = itemPedidoComplemento.LiberacaoBonificacao ?? string.Empty;
            itemPedidoComplemento.PercentualDescontoUnitario = itemPedidoComplemento.PercentualDescontoUnitario ?? 0.00m;
            itemPedidoComplemento.CodigoLista = itemPedidoComplemento.CodigoLista ?? 0.00m;
            itemPedidoComplemento.ItemNf = itemPedidoComplemento.ItemNf ?? string.Empty;
            itemPedidoComplemento.ValorCustoReal = itemPedidoComplemento.ValorCustoReal ?? 0.00m;
            itemPedidoComplemento.CodVend = itemPedidoComplemento.CodVend ?? string.Empty;
            itemPedidoComplemento.ConjuntoRelacionado = itemPedidoComplemento.ConjuntoRelacionado ?? string.Empty;
            itemPedidoComplemento.Contrato = itemPedidoComplemento.Contrato ?? 0;
            itemPedidoComplemento.CustoMedioGerencial = itemPedidoComplemento.CustoMedioGerencial ?? 0.00m;
            itemPedidoComplemento.DescricaoProdutoEmissaoNf = itemPedidoComplemento.DescricaoProdutoEmissaoNf ?? string.Empty;
            itemPedidoComplemento.DataLiberacaoMaxEntrega = itemPedidoComplemento.DataLiberacaoMaxEntrega ?? string.Empty;
            itemPedidoComplemento.NumeroCupom = itemPedidoComplemento.NumeroCupom ?? string.Empty;
            itemPedidoComplemento.NumeroOrdentracoLigada = itemPedidoComplemento.NumeroOrdentracoLigada ?? 0;
            itemPedidoComplemento.NumeroSaidaColigada = itemPedidoComplemento.NumeroSaidaColigada ?? 0;
            itemPedidoComplemento.PedidoCompra = itemPedidoComplemento.PedidoCompra ?? 0;
            itemPedidoComplemento.PercDesctoAdicionalOferta = itemPedidoComplemento.PercDesctoAdicionalOferta ?? 0.00m;
            itemPedidoComplemento.PrecoCustoUnitarioAreaVenda = itemPedidoComplemento.PrecoCustoUnitarioAreaVenda ?? 0.00m;
            itemPedidoComplemento.PrecoNftx = itemPedidoComplemento.PrecoNftx ?? 0.00m;
            itemPedidoComplemento.PrecoVendaMk = itemPedidoComplemento.PrecoVendaMk ?? 0.00m;
            itemPedidoComplemento.Profexterno = itemPedidoComplemento.Profexterno ?? 0;
            itemPedidoComplemento.Profinterno = itemPedidoComplemento.Profinterno ?? 0;
            itemPedidoComplemento.QuantidadeRecebidaContrato = itemPedidoComplemento.QuantidadeRecebidaContrato ?? 0.00m;
            itemPedidoComplemento.Reenvio = itemPedidoComplemento.Reenvio ?? string.Empty;
            itemPedidoComplemento.Ritemclasse = itemPedidoComplemento.Ritemclasse ?? 0;
            itemPedidoComplemento.StatusConferenciaWms = itemPedidoComplemento.StatusConferenciaWms ?? 0.00m;
            itemPedidoComplemento.Usulibaltprecomargem = itemPedidoComplemento.Usulibaltprecomargem ?? string.Empty;
            itemPedidoComplemento.DescricaoTemporaria = itemPedidoComplemento.DescricaoTemporaria ?? string.Empty;
            itemPedidoComplemento.Sitmon = itemPedidoComplemento.Sitmon ?? string.Empty;
            itemPedidoComplemento.Perdescunitdestacado = itemPedidoComplemento.Perdescunitdestacado ?? 0.00m;
            itemPedidoComplemento.Nfci = itemPedidoComplemento.Nfci ?? string.Empty;
            itemPedidoComplemento.FciNumordOrigem = itemPedidoComplemento.FciNumordOrigem ?? 0;
            itemPedidoComplemento.FciRitemorigem = itemPedidoComplemento.FciRitemorigem ?? string.Empty;
            itemPedidoComplemento.PrioridadeMontagem = itemPedidoComplemento.PrioridadeMontagem ?? 0.00m;
            itemPedidoComplemento.OrdemItem = itemPedidoComplemento.OrdemItem ?? 0;
            itemPedidoComplemento.ReferenciaItem = itemPedidoComplemento.ReferenciaItem ?? string.Empty;
            itemPedidoComplemento.FretePesoOuCubagemId = itemPedidoComplemento.FretePesoOuCubagemId ?? 0;
            itemPedidoComplemento.IdFreteEspecial = itemPedidoComplemento.IdFreteEspecial ?? 0;
            itemPedidoComplemento.ValorFreteUnitario = itemPedidoComplemento.ValorFreteUnitario ?? 0.00m;
            itemPedidoComplemento.Rseparador = itemPedidoComplemento.Rseparador ?? 0;
            itemPedidoComplemento.Rconferente = itemPedidoComplemento.Rconferente ?? 0;
            itemPedidoComplemento.CodigoMotivoDesconto = itemPedidoComplemento.CodigoMotivoDesconto ?? 0;
            itemPedidoComplemento.IdPedidoOrigem = itemPedidoComplemento.IdPedidoOrigem ?? string.Empty;
            itemPedidoComplemento.CodigoFranquiaEcommerce = itemPedidoComplemento.CodigoFranquiaEcommerce ?? string.Empty;

            return;
        }
    }
}
