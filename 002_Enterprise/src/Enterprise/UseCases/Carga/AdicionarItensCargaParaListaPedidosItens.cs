/*
 * Adds order items to an existing load (carga) by inserting new ItemFaturado rows, after a chain
 * of checks on the orders, their items, the load and company or branch parameters. Executar opens
 * a transaction, runs _ExecutarValidacoes and calls _ContinuarAposValidacoes only when the data is
 * valid; any exception rolls the transaction back. _ContinuarAposValidacoes marks the orders'
 * existing ItemFaturado rows as in maintenance and calls _AdicionarItemFaturado to build the rows,
 * mark conference as dispensed and write one history entry per item; a finally block then clears
 * the marks. The four delegate fields wrap the parameter, order, branch and billed-item lookups
 * that validation and insertion both use, each keyed on a value plus the dbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.HistoricoPedido;
using Microsoft.EntityFrameworkCore;
using Enterprise.Web;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.Carga
{
    using Pedido = Enterprise.Models.Pedido;
    public class AdicionarItensCargaParaListaPedidosItens
    {
        /// <summary>
        /// Reads a parameter by internal name for a given OidItem through ObterParametros, passing
        /// true as its third argument. Callers compare Resultado?.Valor with "S", so a lookup whose
        /// Resultado is null counts as the parameter being off.
        /// </summary>
        Func<(string nomeInterno, int OidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametro = new MemoizeOneArgument<(string nomeInterno, int OidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            ObterParametroInput input_ = new ObterParametroInput
            {
                NomeInterno = input.nomeInterno,
                OidItem = input.OidItem
            };
            return new ObterParametros().Executar(input_, input.dbContext, true);
        }).Memoize();

        /// <summary>
        /// Loads the order with its items, each item's Complemento, and each item's Produto with
        /// that product's Complemento, so validation and insertion can read and change them without
        /// further queries. SingleOrDefault returns null when no order has the number, which
        /// validar_pedidos reports as not found; two orders with the same number would throw.
        /// </summary>
        Func<(int numeroPedido, EnterpriseDBContext dbContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Pedido>(input =>
        {
            Pedido pedido = input.dbContext.Pedidos
                .Include(x => x.ItensPedido)
                    .ThenInclude(i => i.Complemento)
                .Include(x => x.ItensPedido)
                    .ThenInclude(i => i.Produto)
                        .ThenInclude(p => p.Complemento)
                .Where(x => x.NumeroPedido == input.numeroPedido)
                .SingleOrDefault();

            // The entity is tracked by dbContext, so the conference changes that
            // _AdicionarItemFaturado makes on it are written by the SaveChanges calls in
            // _ContinuarAposValidacoes.
            return pedido;
        }).Memoize();

        Func<(string codigoFilial, EnterpriseDBContext dbContext), int> _ObterOidFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), int>(input =>
        {
            // An unknown branch code yields 0, and that 0 then reaches the parameter lookup in
            // validar_regime_especial as the OidItem.
            int oidFilial = input.dbContext.Filiais.Where(f => f.CodigoFilial == input.codigoFilial).FirstOrDefault()?.Oid ?? 0;
            return oidFilial;
        }).Memoize();

        Func<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>> _ObterItensFaturadosPedidoCarga = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>>(input =>
        {
            // Loads every billed row of the order into one list. The per-item checks below filter
            // that list in memory by Item, NumeroCarga, CodigoFilial and SituacaoManutencao
            // instead of querying once per item.
            List<ItemFaturado> itensFaturados = input.dbContext.ItensFaturados.Where(i => i.NumeroPedido == input.numeroPedido).ToList();
            return itensFaturados;
        }).Memoize();

        /// <summary>
        /// Builds each rule as a local function over the same input, load number, user and context,
        /// then registers them in a PipelineValidacoes in a fixed order: the route parameter, the
        /// load-branch and regime checks, the load's existence and state, the presence of orders,
        /// and then the order, item, load-existing, billing-type, waiting-branch and
        /// lot-reservation checks. The string-returning rules use the empty string to mean no
        /// error.
        /// </summary>
        public ResultadoValidacao<AdicionarItensCargaParaListaPedidosItensInput> _ExecutarValidacoes(AdicionarItensCargaParaListaPedidosItensInput dados, int numeroCarga, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
        {
            #region Funcoes auxiliares

            // Reads the complete-load-assembly parameter for the user's company, using company Oid
            // 1 when the user has none. Several rules switch behaviour on this value, and
            // _AdicionarItemFaturado reads the same parameter again to choose the branch of the
            // new rows.
            bool _ModalidadeCompletaAtiva()
            {
                var parametro = _BuscarParametro((
                    Parametros.NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA,
                    usuarioLogado.OidEmpresa ?? 1,
                    dbContext
                    ));
                return parametro.Resultado?.Valor == "S";
            }

            // Lists every informed order that is missing, is marked in maintenance, or has a
            // SituacaoVenda other than "2". A missing order gets only the not-found text, because
            // the other two checks need the loaded entity.
            Func<string> validar_pedidos = new MemoizeNoArguments<string>(() =>
            {
                string erro = "";
                foreach (var pedidoCarga in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    if (_ObterPedido((pedidoCarga.NumeroPedido, dbContext)) == null)
                    {
                        erro += $"Pedido({pedidoCarga.NumeroPedido}) não encontrado, ";
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(_ObterPedido((pedidoCarga.NumeroPedido, dbContext)).SituacaoManutencao))
                        {
                            erro += $"Pedido({pedidoCarga.NumeroPedido}) está em uso no sistema, ";
                        }
                        if (_ObterPedido((pedidoCarga.NumeroPedido, dbContext))?.SituacaoVenda != "2")
                        {
                            erro += $"Pedido({pedidoCarga.NumeroPedido}) com situação de venda DIFERENTE de Faturado, ";
                        }
                    }
                }
                // Strips the trailing separator. For example, "Pedido(10) não encontrado,
                // Pedido(11) está em uso no sistema, " becomes "...Pedido(11) está em uso no
                // sistema"; the pipeline rule then adds its own prefix and final period.
                return erro.TrimEnd(',', ' ');
            }).Memoize();

            Func<string> validar_itens_pedidos = new MemoizeNoArguments<string>(() =>
            {
                string erro = "";
                string codigoFilialCarga = "";
                foreach (var pedidoCarga in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    Pedido pedidoBanco = _ObterPedido((pedidoCarga.NumeroPedido, dbContext));
                    if (pedidoBanco != null)
                    {
                        // The load's branch is taken from its first billed row, so it is null when
                        // the load has no rows. The branch comparison below assumes that all rows
                        // of one load share this branch.
                        codigoFilialCarga = dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga).FirstOrDefault()?.CodigoFilial;
                        foreach (var item in pedidoCarga.Itens ?? new List<int>())
                        {
                            // An item number that is not found in the order is reported once, and
                            // the remaining checks are skipped for it because they need the
                            // ItemPedido.
                            if (!pedidoBanco.ItensPedido.Any(i => i.NumeroItem == item))
                            {
                                erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}) não encontrado, ";
                            }
                            else
                            {
                                ItemPedido itemPedido = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                                // Outside complete mode, any billed row of the same item with
                                // NumeroCarga greater than 7 blocks it. In complete mode this
                                // check falls to validar_carga_existente_na_filial_da_carga, which
                                // applies it only to rows on the load's branch.
                                if (!_ModalidadeCompletaAtiva() && _ObterItensFaturadosPedidoCarga((pedidoCarga.NumeroPedido, dbContext)).Any(c => c.Item == item && c.NumeroCarga > 7))
                                {
                                    erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}) já possui carga, ";
                                }
                                // SituacaoManutencao "1" is the mark that _ContinuarAposValidacoes
                                // writes on an order's billed rows while it inserts, so any such
                                // row makes the item count as in use.
                                if (_ObterItensFaturadosPedidoCarga((pedidoCarga.NumeroPedido, dbContext)).Where(c => c.Item == item && c.SituacaoManutencao == "1").Count() > 0)
                                {
                                    erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}) está em uso na Montagem de Carga/Faturamento, ";
                                }
                                // A SituacaoFaturamento of 2 is reported as cancelled. The checks
                                // do not stop at the first failure, so one item can collect
                                // several messages.
                                if (itemPedido.SituacaoFaturamento == 2)
                                {
                                    erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}) cancelado, ";
                                }
                                string tipoComponenteTintometrico = itemPedido.Produto?.Complemento?.TipoComponenteTintometrico;
                                // Items whose product has no tintometric component type pass this
                                // check. Any non-blank type other than "B" is rejected.
                                if (!string.IsNullOrWhiteSpace(tipoComponenteTintometrico) && tipoComponenteTintometrico != "B")
                                {
                                    erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}) do tipo componente tintométrico deve ser BASE, ";
                                }
                                // Outside complete mode, the item's pickup branch must equal the
                                // load's branch, falling back to the order's branch when the
                                // pickup branch is blank. For example, a blank retirada with order
                                // branch "03" on a load with branch "05" reports
                                // FilialRetirada(03) and FilialCarga(05). In complete mode the new
                                // rows take FilialDaCarga instead, so this comparison is skipped.
                                if (!_ModalidadeCompletaAtiva())
                                {
                                    string filialRetirada = itemPedido.CodigoFilialRetirada;
                                    string filialPedido = pedidoBanco.Filial;
                                    string filialItemFaturado = !string.IsNullOrWhiteSpace(filialRetirada) ? filialRetirada : filialPedido;
                                    if (codigoFilialCarga != filialItemFaturado)
                                    {
                                        erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}).FilialRetirada({filialItemFaturado}) possui filial de retirada diferente da carga FilialCarga({codigoFilialCarga}), o(s) pedido(s)/item(ns) não pode(m) ser incluído(s) nesta carga. ";
                                    }
                                }
                            }
                        }
                    }
                }
                return erro.TrimEnd(',', ' ');
            }).Memoize();

            // When complete mode is on, FilialDaCarga is required and must pass
            // ValidarFilialDaCargaExiste. When it is off, FilialDaCarga must be blank. The nested
            // conditional returns the missing, unknown or forbidden message, or an empty string
            // when the rule is met.
            Func<string> validar_filial_da_carga = new MemoizeNoArguments<string>(() =>
            {
                if (_ModalidadeCompletaAtiva())
                {
                    return !string.IsNullOrWhiteSpace(dados.FilialDaCarga) ? (!ValidacoesCargaModalidadeCompleta.ValidarFilialDaCargaExiste(dados.FilialDaCarga, dbContext) ? $"FilialDaCarga [{dados.FilialDaCarga}] não cadastrada." : "") : "FilialDaCarga não foi informada.";
                }
                else
                {
                    return !string.IsNullOrWhiteSpace(dados.FilialDaCarga) ? "FilialDaCarga não deve ser informada quando o parâmetro [Adotar modalidade completa do processo de montagem de carga] estiver desativado." : "";
                }
            }).Memoize();

            // Applies only in complete mode with a load branch given. The request is rejected when
            // the branch's own automatic sales-invoice parameter is "S", the branch counts as a
            // distribution centre, and an informed item already has a billed row with NumeroCarga
            // above 7; every such item is listed.
            Func<string> validar_regime_especial = new MemoizeNoArguments<string>(() =>
            {
                if (!_ModalidadeCompletaAtiva() || string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                {
                    return "";
                }

                // From here the parameter is looked up with the branch Oid instead of the company
                // Oid used by the other lookups.
                int oidFilialCarga = _ObterOidFilial((dados.FilialDaCarga, dbContext));
                bool utilizaEmissaoAutomaticaNFVenda = _BuscarParametro((
                        "UTILIZA_EMISSAO_AUTOMATICA_NF_VENDA_APOS_TRANSFERENCIA_CD",
                        oidFilialCarga,
                        dbContext
                    )).Resultado?.Valor == "S";
                if (!utilizaEmissaoAutomaticaNFVenda || !ValidacoesCargaModalidadeCompleta.FilialEhCentroDeDistribuicao(oidFilialCarga, dbContext))
                {
                    return "";
                }

                string erro = "";
                foreach (var pedidoCarga in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    foreach (var item in pedidoCarga.Itens ?? new List<int>())
                    {
                        // This loop does not check that the order or item exists; it looks only at
                        // billed rows for the numbers given.
                        if (_ObterItensFaturadosPedidoCarga((pedidoCarga.NumeroPedido, dbContext)).Any(c => c.Item == item && c.NumeroCarga > 7))
                        {
                            erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}), ";
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(erro))
                {
                    return $"Não é permitido utilizar esta rota quando os parâmetros [Adotar modalidade completa do processo de montagem de carga], [Utiliza emissão automática de nota fiscal de venda após a transferência do CD] estão ligados e existe carga para o pedido. {erro.TrimEnd(',', ' ')}.";
                }

                return "";
            }).Memoize();

            // Runs only when FilialDaCarga is informed, which validar_filial_da_carga accepts only
            // in complete mode. It lists items already billed on that same branch in a load
            // numbered above 7; rows of the item on other branches do not block it here.
            Func<string> validar_carga_existente_na_filial_da_carga = new MemoizeNoArguments<string>(() =>
            {
                if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                {
                    return "";
                }

                string erro = "";
                foreach (var pedidoCarga in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    foreach (var item in pedidoCarga.Itens ?? new List<int>())
                    {
                        if (_ObterItensFaturadosPedidoCarga((pedidoCarga.NumeroPedido, dbContext)).Any(c =>
                            c.Item == item &&
                            c.CodigoFilial == dados.FilialDaCarga &&
                            c.NumeroCarga > 7))
                        {
                            erro += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}), ";
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(erro))
                {
                    return $"Existem itens que já possuem carga na filial [{dados.FilialDaCarga}]. {erro.TrimEnd(',', ' ')}.";
                }

                return "";
            }).Memoize();

            // Requires every informed item to share one billing type, as given by
            // ObterTipoFaturamentoItem, and that type to match an item already on the load. The
            // first item found sets the reference, so with items typed X, Y and X only the Y item
            // is listed.
            Func<string> validar_tipo_faturamento_compatibilidade_carga = new MemoizeNoArguments<string>(() =>
            {
                if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                {
                    return "";
                }

                string tipoFaturamentoInformado = "";
                string detalhesItensForaDaCarga = "";
                foreach (var pedidoCarga in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    Pedido pedidoBanco = _ObterPedido((pedidoCarga.NumeroPedido, dbContext));
                    if (pedidoBanco != null)
                    {
                        foreach (var item in pedidoCarga.Itens ?? new List<int>())
                        {
                            ItemPedido itemPedidoBanco = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                            if (itemPedidoBanco != null)
                            {
                                string tipoFaturamentoItem = ValidacoesCargaModalidadeCompleta.ObterTipoFaturamentoItem(itemPedidoBanco);
                                // An empty string means no reference has been chosen yet. An item
                                // whose own type is empty therefore leaves the reference unset,
                                // and the next item becomes the reference.
                                if (tipoFaturamentoInformado == "")
                                {
                                    tipoFaturamentoInformado = tipoFaturamentoItem;
                                }
                                else if (tipoFaturamentoInformado != tipoFaturamentoItem)
                                {
                                    detalhesItensForaDaCarga += $"Pedido({pedidoCarga.NumeroPedido}).Item({item}).TipoFaturamento({tipoFaturamentoItem}), ";
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(detalhesItensForaDaCarga))
                {
                    return $"Existem itens para faturamento direto e transferência juntos. Eles não podem fazer parte da mesma carga. {detalhesItensForaDaCarga.TrimEnd(',', ' ')}.";
                }

                // No informed item was found, so there is nothing to compare with the load.
                if (string.IsNullOrWhiteSpace(tipoFaturamentoInformado))
                {
                    return "";
                }

                // The load's billing type is read from a single existing row, the first one
                // returned. When that row's order or item can't be found, the check passes.
                ItemFaturado itemExistenteNaCarga = dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga).FirstOrDefault();
                Pedido pedidoBancoCarga = itemExistenteNaCarga != null ? _ObterPedido((itemExistenteNaCarga.NumeroPedido, dbContext)) : null;
                ItemPedido itemPedidoBancoCarga = pedidoBancoCarga != null ? pedidoBancoCarga.ItensPedido.FirstOrDefault(i => i.NumeroItem == itemExistenteNaCarga.Item) : null;
                if (itemPedidoBancoCarga == null)
                {
                    return "";
                }

                string tipoFaturamentoItemCarga = ValidacoesCargaModalidadeCompleta.ObterTipoFaturamentoItem(itemPedidoBancoCarga);
                if (tipoFaturamentoItemCarga == tipoFaturamentoInformado)
                {
                    return "";
                }

                return $"Na carga [{numeroCarga}] podem ser incluídos apenas itens com tipo de faturamento [{tipoFaturamentoItemCarga}].";
            }).Memoize();

            // Runs only when ValidarReservaLote is true; null counts as false. For each found item
            // whose product is lot- or expiry-controlled at the branch the item is picked up from,
            // the reserved lot quantities for that order and item must cover the ordered quantity.
            Func<string> validar_reserva_lote = new MemoizeNoArguments<string>(() =>
            {
                if (!(dados.ValidarReservaLote ?? false))
                {
                    return "";
                }

                string erro = "";
                foreach (var pedido in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    Pedido pedidoBanco = _ObterPedido((pedido.NumeroPedido, dbContext));
                    if (pedidoBanco != null)
                    {
                        foreach (var item in pedido.Itens ?? new List<int>())
                        {
                            ItemPedido itemPedidoBanco = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                            if (itemPedidoBanco != null)
                            {
                                // The pickup branch is CodigoFilialRetirada, falling back to the
                                // order's branch when it is blank; the same fallback is used when
                                // the rows are created without complete mode.
                                string filialParaReserva = !string.IsNullOrWhiteSpace(itemPedidoBanco.CodigoFilialRetirada) ? itemPedidoBanco.CodigoFilialRetirada : pedidoBanco.Filial;
                                ItemFilialEstoque itemFilialEstoque = dbContext.ItensFiliaisEstoque.Where(f => f.CodigoFilial == filialParaReserva && f.CodigoProduto == itemPedidoBanco.CodigoProduto).FirstOrDefault();
                                if (itemFilialEstoque != null && (itemFilialEstoque.ControlaLote == true || itemFilialEstoque.ControlaValidade == true))
                                {
                                    // Null reservation quantities count as 0. For example, an item
                                    // of quantity 10 with reservations of 4, 5 and null sums to 9,
                                    // so it is listed as lacking a reservation.
                                    decimal quantidadeReserva = dbContext.ReservasLotesProdutos.Where(r =>
                                        r.CodigoFilial == filialParaReserva
                                        && r.CodigoProduto == itemPedidoBanco.CodigoProduto
                                        && r.NumeroPedido == pedido.NumeroPedido
                                        && r.Item == item
                                    ).Sum(r => r.Quantidade ?? 0);

                                    if (quantidadeReserva < itemPedidoBanco.Quantidade)
                                    {
                                        erro += $"Pedido({pedido.NumeroPedido}).Item({item}), ";
                                    }
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(erro))
                {
                    return $"Existem itens sem reserva de lote. {erro.TrimEnd(',', ' ')}.";
                }

                return "";
            }).Memoize();

            // With a load branch given, each found item's waiting branch from
            // ObterFilialAguardandoCarga must equal both FilialDaCarga and the branch of the
            // load's first billed row. A mismatch with FilialDaCarga is reported first; the
            // load-branch message is returned only when there is no such mismatch.
            Func<string> validar_aguardando_carga_na_filial_da_carga = new MemoizeNoArguments<string>(() =>
            {
                if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                {
                    return "";
                }

                // This value is null when the load has no billed rows, and then every item whose
                // waiting branch is not null goes into the second list.
                string codigoFilialCarga = dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga).FirstOrDefault()?.CodigoFilial;

                string erroItensForaDaCarga = "";
                string erro = "";
                foreach (var pedido in dados.Pedidos ?? new List<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>())
                {
                    Pedido pedidoBanco = _ObterPedido((pedido.NumeroPedido, dbContext));
                    if (pedidoBanco != null)
                    {
                        foreach (var item in pedido.Itens ?? new List<int>())
                        {
                            ItemPedido itemPedidoBanco = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                            if (itemPedidoBanco != null)
                            {
                                string codigoFilialAguardandoCarga = ValidacoesCargaModalidadeCompleta.ObterFilialAguardandoCarga(
                                    itemPedidoBanco, pedidoBanco, _ObterItensFaturadosPedidoCarga((pedido.NumeroPedido, dbContext)), dbContext);
                                if (codigoFilialAguardandoCarga != dados.FilialDaCarga)
                                {
                                    erroItensForaDaCarga += $"Pedido({pedido.NumeroPedido}).Item({item}), ";
                                }
                                if (codigoFilialAguardandoCarga != codigoFilialCarga)
                                {
                                    erro += $"Pedido({pedido.NumeroPedido}).Item({item}), ";
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(erroItensForaDaCarga))
                {
                    return $"Existem itens que não estão aguardando montagem de carga na filial [{dados.FilialDaCarga}]. {erroItensForaDaCarga.TrimEnd(',', ' ')}.";
                }

                if (string.IsNullOrWhiteSpace(erro))
                {
                    return "";
                }

                return $"Existem itens que não estão aguardando montagem de carga na filial [{codigoFilialCarga}] da carga [{numeroCarga}]. {erro.TrimEnd(',', ' ')}.";
            }).Memoize();

            #endregion

            // A load counts as existing only when at least one ItemFaturado row carries its
            // number. Each boolean rule states the valid condition and is paired with the message
            // for when it is false. The order and item rules call their delegate once to test it
            // and once more to place the text inside a prefixed message.
            return new PipelineValidacoes<AdicionarItensCargaParaListaPedidosItensInput>(dados)
                .Adicionar(a => _BuscarParametro((Parametros.SistemaVendas.Empresa.PERMITE_VENDA_RETIRADA_LOCAL_TRANSFERENCIA, usuarioLogado.OidEmpresa ?? 1, dbContext)).Resultado?.Valor != "S", "Não é permitido utilizar esta rota quando o parâmetro [Permite venda com retirada local e transferência] está ligado.")
                .Adicionar(a => validar_filial_da_carga())
                .Adicionar(a => validar_regime_especial())
                .Adicionar(a => dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga).FirstOrDefault() != null, $"Carga [{numeroCarga}] não encontrada.")
                .Adicionar(a => dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga && (i.ViagemIniciada ?? false)).FirstOrDefault() == null, $"Carga [{numeroCarga}] possui viagem iniciada. O(s) pedido(s)/ item(ns) não pode(m) ser incluído(s) nesta carga.")
                .Adicionar(a => !dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga && i.Roteirizador == 1).Any(), $"Carga [{numeroCarga}] referente a integração com o Fusion. O(s) pedido(s)/ item(ns) não pode(m) ser incluído(s) nesta carga.")
                .Adicionar(a => dados.Pedidos?.Count() > 0, $"Obrigatório informar pelo menos um pedido.")
                .Adicionar(a => string.IsNullOrWhiteSpace(validar_pedidos()) ? "" : "Existe(m) Pedidos inválidos: " + validar_pedidos() + ".")
                .Adicionar(a => string.IsNullOrWhiteSpace(validar_itens_pedidos()) ? "" : "Existe(m) item(ns) inválido(s) para o(s) pedido(s) informado: " + validar_itens_pedidos() + ".")
                .Adicionar(a => validar_carga_existente_na_filial_da_carga())
                .Adicionar(a => validar_tipo_faturamento_compatibilidade_carga())
                .Adicionar(a => validar_aguardando_carga_na_filial_da_carga())
                .Adicionar(a => validar_reserva_lote())
                .Executar();
        }

        /// <summary>
        /// Starts a transaction on dbContext and commits it whether validation passed or failed. It
        /// returns either the inserted rows or an ERRO result with code E000A that carries the
        /// pipeline's message. Any exception, including one rethrown from _ContinuarAposValidacoes,
        /// rolls the transaction back and is turned into a result by
        /// ObterResultadoOperacaoParaExcecao instead of being thrown on.
        /// </summary>
        public ResultadoOperacao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>> Executar(AdicionarItensCargaParaListaPedidosItensInput dados, int numeroCarga, string enderecoIpApiEnterprise, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null body is replaced by an empty input so the rules, such as the
                // required-order check, run against an object instead of dereferencing null.
                if (dados == null)
                {
                    dados = new AdicionarItensCargaParaListaPedidosItensInput();
                }

                // The transaction starts before validation, so the rules' reads and all the saves
                // that follow run inside it.
                transactionContext.BeginTransaction(dbContext);

                var validacoes = _ExecutarValidacoes(dados, numeroCarga, usuarioLogado, dbContext);
                var result = validacoes.DadosValidos
                    ? _ContinuarAposValidacoes(
                        dados, numeroCarga, enderecoIpApiEnterprise, usuarioLogado, dbContext, transactionContext)
                    : new ResultadoOperacao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>>
                    {
                        Resultado = null,

                        Status = StatusOperacao.ERRO,

                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar(
                                "E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                        }
                    };

                transactionContext.Commit();

                return result;
            }
            catch (Exception exception)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>>.Obter(exception);
            }
        }

        /// <summary>
        /// Wraps the insertion between setting and clearing SituacaoManutencao on every billed row
        /// of the informed orders. The rows are marked "1" and saved, then the insertion runs and
        /// is saved. The finally block resets the rows to "" and saves again, also after a failure,
        /// before the exception reaches Executar's rollback.
        /// </summary>
        public ResultadoOperacao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>>
            _ContinuarAposValidacoes(
                AdicionarItensCargaParaListaPedidosItensInput dados,
                int numeroCarga,
                string enderecoIpApiEnterprise,
                UsuarioLogado usuarioLogado,
                EnterpriseDBContext dbContext,
                ITransactionContext transactionContext)
        {
            // dados.Pedidos is used here without a null guard. This method is reached only after
            // the rule requiring at least one order has passed.
            foreach (var pedido in dados.Pedidos)
            {
                dbContext.ItensFaturados
                    .Where(i => i.NumeroPedido == pedido.NumeroPedido)
                    .ToList()
                    .ForEach(i => { i.SituacaoManutencao = "1"; }); // Trava de carga para que o(s) item(ns) não possa(m) ser adicionado(s) em mais de uma carga
            }
            dbContext.SaveChanges(); // Para evitar exceptions sobre itens em uso

            try
            {
                // _AdicionarItemFaturado only adds the rows to dbContext. This SaveChanges writes
                // them together with the conference changes on the order and its items.
                var output = _AdicionarItemFaturado(dados, numeroCarga, enderecoIpApiEnterprise, usuarioLogado, dbContext);
                dbContext.SaveChanges();
                // Maps each new ItemFaturado to the output type in insertion order, giving one
                // entry per informed item.
                ResultadoOperacao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>> RetornoApi = new ResultadoOperacao<List<ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput>>
                {
                    Resultado = output.Select(item => new ItemFaturadoAdicionarItensCargaParaListaPedidosItensOutput
                    {
                        Item = item.Item,
                        NumeroPedido = item.NumeroPedido,
                        CodigoFilial = item.CodigoFilial,
                        CodigoProduto = item.CodigoProduto,
                        Usuario = item.Usuario,
                        Estacao = item.Estacao,
                        SituacaoManutencao = item.SituacaoManutencao,
                        NumeroCarga = item.NumeroCarga,
                        Quantidade = item.Quantidade,
                        OrdemEntrega = item.OrdemEntrega,
                        DataReserva = item.DataReserva,
                        DataFaturamento = item.DataFaturamento,
                        DataCancelamento = item.DataCancelamento,
                        UsuarioAlterouSitucaoManutencao = item.UsuarioAlterouSitucaoManutencao,
                        EstacaoAlterouSitucaoManutencao = item.EstacaoAlterouSitucaoManutencao,
                        ProgramaAlterouSitucaoManutencao = item.ProgramaAlterouSitucaoManutencao,
                        DataAlterouSitucaoManutencao = item.DataAlterouSitucaoManutencao,
                        Roteirizador = item.Roteirizador,
                        CargaRoteirizador = item.CargaRoteirizador,
                        ViagemIniciada = item.ViagemIniciada
                    }).ToList(),
                    Status = StatusOperacao.SUCESSO
                };
                return RetornoApi;
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged, so the finally block clears the marks and
                // Executar's catch then rolls the transaction back.
                throw;
            }
            finally
            {
                // Queries the database again, so when the earlier SaveChanges succeeded, the rows
                // inserted above are included too. Those rows were already created with an empty
                // SituacaoManutencao.
                foreach (var pedido in dados.Pedidos)
                {
                    dbContext.ItensFaturados
                        .Where(i => i.NumeroPedido == pedido.NumeroPedido)
                        .ToList()
                        .ForEach(i => { i.SituacaoManutencao = ""; });
                }
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Creates one ItemFaturado per informed item on load numeroLista and marks the order and
        /// each item as dispensed from conference; for base tintometric items, every item with the
        /// same IdTinta is marked as well. It also writes one history entry per item. It relies on
        /// validation having found every order and item, because pedidoBanco and itemPedidoBanco
        /// are used without null checks.
        /// </summary>
        public List<ItemFaturado> _AdicionarItemFaturado(
            AdicionarItensCargaParaListaPedidosItensInput dados, int numeroLista, string enderecoIpApiEnterprise, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
        {
            // Uses the same parameter and company fallback as _ModalidadeCompletaAtiva. The value
            // decides the branch written on each new row.
            bool montagemCargaCompleta = _BuscarParametro((
                    Parametros.NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA,
                    usuarioLogado.OidEmpresa ?? 1,
                    dbContext
                )).Resultado?.Valor == "S";

            List<ItemFaturado> itensFaturados = new List<ItemFaturado>();

            foreach (var pedido in dados.Pedidos)
            {
                Pedido pedidoBanco = _ObterPedido((pedido.NumeroPedido, dbContext));
                // The order-level conference status stores the numeric form of the same constant
                // that is stored as text on each item's Complemento below.
                pedidoBanco.SituacaoConferencia = int.Parse(Constantes.SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA);
                foreach (var item in pedido.Itens ?? new List<int>())
                {
                    ItemPedido itemPedidoBanco = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                    ItemFaturado itemFaturado = new ItemFaturado();
                    itemFaturado.CodigoProduto = itemPedidoBanco.CodigoProduto;
                    // In complete mode every row goes to FilialDaCarga. Otherwise a row goes to
                    // the item's pickup branch, or to the order's branch when that is blank; for
                    // example, a blank retirada with order branch "03" gives "03".
                    itemFaturado.CodigoFilial = montagemCargaCompleta ? dados.FilialDaCarga : (!string.IsNullOrWhiteSpace(itemPedidoBanco.CodigoFilialRetirada) ? itemPedidoBanco.CodigoFilialRetirada : pedidoBanco.Filial);
                    // DataReserva and DataAlterouSitucaoManutencao come from two separate
                    // ObterDataHoraBD calls, each given dbContext.
                    itemFaturado.DataReserva = new ObterDataHoraBD().Executar(dbContext);
                    itemFaturado.Item = itemPedidoBanco.NumeroItem;
                    itemFaturado.NumeroPedido = pedidoBanco.NumeroPedido;
                    itemFaturado.Quantidade = itemPedidoBanco.Quantidade;
                    itemFaturado.SituacaoManutencao = "";
                    itemFaturado.UsuarioAlterouSitucaoManutencao = usuarioLogado.Nome;
                    itemFaturado.EstacaoAlterouSitucaoManutencao = enderecoIpApiEnterprise;
                    itemFaturado.ProgramaAlterouSitucaoManutencao = "API Enterprise - POST api/Carga/AdicionarItensCargaParaListaPedidosItens";
                    itemFaturado.DataAlterouSitucaoManutencao = new ObterDataHoraBD().Executar(dbContext);
                    itemFaturado.Usuario = usuarioLogado.Nome;
                    itemFaturado.Estacao = enderecoIpApiEnterprise;
                    itemFaturado.NumeroCarga = numeroLista;
                    // OrdemEntrega comes from the order's entry in the request and is 0 when not
                    // given, so all items of one order share it.
                    itemFaturado.OrdemEntrega = pedido.OrdemEntrega ?? 0;
                    // Copies CargaRoteirizador from an existing row of the load. The query goes to
                    // the database, so rows added in this loop but not yet saved are never the
                    // source.
                    itemFaturado.CargaRoteirizador = dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroLista).FirstOrDefault()?.CargaRoteirizador;

                    // The row is added to both the context and the returned list; nothing is saved
                    // in this method.
                    dbContext.ItensFaturados.Add(itemFaturado);
                    itensFaturados.Add(itemFaturado);

                    itemPedidoBanco.Complemento.SituacaoConferencia = Constantes.SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA;
                    // For a base tintometric item, the items of the order that share its
                    // Complemento.IdTinta are also dispensed, including items that were not
                    // informed in the request.
                    if (itemPedidoBanco.Produto?.Complemento?.TipoComponenteTintometrico == "B")
                    {
                        // Todos os items não pode entrar em conferência, pois é um componente tintométrico de KIT
                        pedidoBanco.ItensPedido.Where(i => i.Complemento.IdTinta == itemPedidoBanco.Complemento.IdTinta).ToList().ForEach(i => { i.Complemento.SituacaoConferencia = Constantes.SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA; });
                    }

                    // Roteirizador is never assigned above, so the history records the value a new
                    // ItemFaturado starts with.
                    _GerarHistoricoPedido(
                        pedidoBanco.NumeroPedido,
                        numeroLista,
                        itemFaturado.Item,
                        pedidoBanco.Filial,
                        itemPedidoBanco.CodigoFilialRetirada,
                        itemFaturado.Roteirizador,
                        usuarioLogado.OidUsuario ?? 0,
                        dbContext
                    );
                }
            }
            return itensFaturados;
        }

        /// <summary>
        /// Builds the history text with the previous load fixed at 0, the new load, the item, the
        /// order and pickup branches and the routing value, then creates the entry through
        /// GerarHistoricoPedido with the same dbContext.
        /// </summary>
        private void _GerarHistoricoPedido(int numeroPedido, int numeroCarga, int item, string filialPedido, string filialRetirada, int roteirizador, int usuarioOid, EnterpriseDBContext dbContext)
        {
            GerarHistoricoPedidoInput input = new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"MONTAGEM DE CARGA: Carga anterior: 0 - Carga: {numeroCarga} / Item: {item}. Filial Ped:{filialPedido}. Filial Ret:{filialRetirada} Roteirizador: {roteirizador} - Versão: {ObterVersao._()}-[POST - api/Carga/AdicionarItensCargaParaListaPedidosItens]",
                OidUsuario = usuarioOid,
                DbContext = dbContext
            };

            var resultado = new GerarHistoricoPedido().Executar(input);

            resultado.RBang();
        }
    }
}
