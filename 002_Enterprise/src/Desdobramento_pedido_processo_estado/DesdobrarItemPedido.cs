/*
 * Checks a request to split order items into several quantities against the stored order: the
 * requested totals, delivery types, tint components, production orders, invoiced items and truck
 * load capacity. Each check is a private method of the partial class that takes the order number,
 * the split input and the same EnterpriseDBContext, so all of them read the same database state.
 * Load capacity runs as a chain: the per-item loop calls _ExecutarCapacidadeCarga, which calls
 * _VerificarDisponibilidadeCarga to compare a route's capacity with the load already committed.
 * The return values do not share one meaning: some methods return true when they find a problem,
 * others return true when the check passes.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.UseCases.Estoque;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Pedido;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Oidb = Enterprise.Oids.Oid;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Returns true as soon as one requested item has no stored row in this order with that
        /// item number and a quantity equal to QuantidadeOriginal. It returns false when every item
        /// matches, including when the list is empty.
        /// </summary>
        private bool _ValidarQuantidadeOriginalParaDesdobrar(int numeroPedido, DesdobrarItemPedidoInput input, EnterpriseDBContext dbContext)
        {
            foreach (var item in input.ItensDesdobrar)
            {
                if (!dbContext.ItensPedidos
                    .AsNoTracking()
                    .Any(p => p.NumeroPedido == numeroPedido &&
                              p.NumeroItem == item.ItemPedido &&
                              p.Quantidade == item.QuantidadeOriginal))
                    return true;
            }

            return false;
        }

        private bool _ValidarQuantidadeParaDesdobrar(int numeroPedido, DesdobrarItemPedidoInput input, EnterpriseDBContext dbContext)
        {
            decimal quantidadeRecebida = 0;
            foreach (var item in input.ItensDesdobrar)
            {
                // Reset per item so that each item's splits are summed on their own. Example: an
                // original of 10 with splits of 4 and 6 sums to 10 and passes, while splits of 4
                // and 5 sum to 9 and the method returns false.
                quantidadeRecebida = 0;
                foreach (var desdobrarItem in item.QuantidadesDesdobrar)
                {
                    quantidadeRecebida += desdobrarItem.Quantidade;
                }

                if (quantidadeRecebida != item.QuantidadeOriginal)
                    return false;
            }

            // Reached only when every item balanced. An empty ItensDesdobrar gives false, so a
            // request with no items fails.
            return input.ItensDesdobrar.Any();
        }

        /// <summary>
        /// Returns false when a split asks for a delivery type that differs from the stored item's
        /// type and the item does not allow changing it. It returns true otherwise.
        /// </summary>
        private bool _ValidarEstoqueTrocaFuturaExpedicao(int numeroPedido, DesdobrarItemPedidoInput input, EnterpriseDBContext dbContext)
        {
            foreach (var itemDesdobrar in input.ItensDesdobrar)
            {
                var itemPedido = dbContext.ItensPedidos
                   .AsNoTracking()
                   .FirstOrDefault(p => (p.NumeroPedido == numeroPedido && p.NumeroItem == itemDesdobrar.ItemPedido));

                // If the stored item is not found, itemPedido?.TipoEntrega is null, so only a
                // split with a null type matches, unless PermiteMudarTipoEntrega is set.
                foreach (var quant in itemDesdobrar.QuantidadesDesdobrar)
                    if (!((itemPedido?.TipoEntrega == quant.TipoEntrega) || itemDesdobrar.PermiteMudarTipoEntrega))
                        return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when any requested item's product complement has TipoComponenteTintometrico
        /// "C" and the item's own complement has an IdTinta above zero. The order's items are
        /// loaded once with their complements, order and product, so the loop runs in memory.
        /// </summary>
        private bool _ValidarComponenteComBase(int numeroPedido, DesdobrarItemPedidoInput dados, EnterpriseDBContext dbContext)
        {
            var itemPedidoDb = dbContext.ItensPedidos.Include(p => p.Complemento).Include(p => p.Pedido).Include(p => p.Produto).ThenInclude(pc => pc.Complemento).Where(p => p.NumeroPedido == numeroPedido).ToList();

            foreach (var objetoDesdobramento in dados.ItensDesdobrar)
            {
                if (itemPedidoDb.Any(p => p.NumeroItem == objetoDesdobramento.ItemPedido && p.Produto.Complemento.TipoComponenteTintometrico == "C" && p.Complemento.IdTinta > 0))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Valida se os produtos do pedido possuem ordem de produção não cancelada.
        /// Caso possuam, só permite o desdobramento quando o parâmetro do PCP
        /// e o item permitem desdobrar com ordem de produção.
        /// </summary>
        private bool _ValidarOrdemProducao(int numeroPedido, DesdobrarItemPedidoInput dados, EnterpriseDBContext dbContext)
        {
            bool valorTrue = true;

            // Read once before the loop, and the same value applies to every item and product
            // below.
            bool PcpPermitirDesdobrarTrocarLocalRetPedidosComOp = _ParametroPcpPermitirDesdobrarTrocarLocalRetPedidosComOp(
                (_ObterOidFilial((numeroPedido, dbContext)), dbContext));

            foreach (var item in dados.ItensDesdobrar)
            {
                // Lists the product codes of the whole order, not only of the current item. Any
                // non-cancelled production order in the order is therefore tested against every
                // requested item's PermiteDesdobrarComOrdemDeProducao flag.
                List<string> codigosProdutos = dbContext.ItensPedidos
                        .AsNoTracking()
                        .Where(x => x.NumeroPedido == numeroPedido)
                        .Select(item => item.CodigoProduto)
                        .ToList();

                foreach (var codigoProduto in codigosProdutos)
                {
                    var ordensProducao = dbContext.OrdensProducao
                        .AsNoTracking()
                        .Where(op => op.CodigoProduto == codigoProduto && op.NumeroPedido == numeroPedido && op.OidSituacao != Oidb.SituacaoOrdemProducao.CANCELADA)
                        .Select(op => new
                        {
                            Id = op.Id,
                            OidSituacao = op.OidSituacao
                        })
                        .FirstOrDefault();

                    if (ordensProducao != null)
                    {
                        // Splitting with a production order needs both the parameter and the item
                        // flag. If either one is off, the whole request is rejected.
                        if (!PcpPermitirDesdobrarTrocarLocalRetPedidosComOp ||
                            !item.PermiteDesdobrarComOrdemDeProducao)
                        {
                            return false;
                        }
                    }
                }
            }


            // Always true at this point, because only a blocking production order returns false.
            return valorTrue;
        }

        /// <summary>
        /// Valida se existe algum item do pedido já faturado e não cancelado na filial de retirada
        /// </summary>
        private bool _ValidarItensJaFaturados(int numeroPedido, DesdobrarItemPedidoInput dados, EnterpriseDBContext dbContext)
        {
            // Invoice rows are joined to order items by item number and then filtered to this
            // order. A row counts only if it has an invoice date, has no cancellation date and its
            // invoicing branch equals the item's pickup branch.
            var itensFaturados = dbContext.ItensFaturados
                .AsNoTracking()
                .Join(dbContext.ItensPedidos, i => i.Item, ic => ic.NumeroItem, (x, y) => new { ItemFaturado = x, ItemPedido = y })

                .Where(x => x.ItemPedido.NumeroPedido == numeroPedido
                            && x.ItemFaturado.DataFaturamento != null
                            && x.ItemFaturado.CodigoFilial == x.ItemPedido.CodigoFilialRetirada
                            && x.ItemFaturado.DataCancelamento == null)
                .Select(x => x.ItemFaturado)
                .ToList();

            var itensPorNumeroDoItem = itensFaturados
                .GroupBy(x => x.Item)
                .Select(g => new
                {
                    NumeroItem = g.Key,

                    TotalItensFaturados = g.Count()

                })
            .ToList();

            // Grouping by item number does not change the outcome: the result is true whenever at
            // least one invoiced row was found.
            return itensPorNumeroDoItem.Any();
        }


        /// <summary>
        /// Returns true when at least one future-delivery split falls on a date whose load capacity
        /// is not available, and false otherwise. It also writes an order history entry for each
        /// split that finds capacity available.
        /// </summary>
        private bool _ValidarCapacidadeDeCargaDisponivel(int numeroPedido, DesdobrarItemPedidoInput desdobrarItemPedidoInput, int OidUsuario, EnterpriseDBContext dbContext)
        {
            var capacidadeCargaExcedida = false;
            var pedido = dbContext.Pedidos.AsNoTracking().Include(p => p.ItensPedido).Where(p => p.NumeroPedido == numeroPedido).SingleOrDefault();

            var oidFilial = _ObterOidFilial((numeroPedido, dbContext));

            bool ParametroRoteiroObrigatorioOrcamento = _ParametroRoteiroObrigatorioOrcamento(
                (oidFilial, dbContext));

            // When the route is mandatory for the branch, an order without CodigoRoteiro skips all
            // checks and returns false. When the route is not mandatory, the checks run with or
            // without a route.
            if ((ParametroRoteiroObrigatorioOrcamento && !string.IsNullOrEmpty(pedido.CodigoRoteiro)) ||
                !ParametroRoteiroObrigatorioOrcamento)
            {
                foreach (var item in desdobrarItemPedidoInput.ItensDesdobrar)
                {
                    foreach (var quant in item.QuantidadesDesdobrar)
                    {
                        // Only splits with delivery type "F" are checked against load capacity.
                        if (quant.TipoEntrega == "F")
                        {
                            var filialASerConsiderada = _PegarFilialParaValidarCapacidadeCarga(numeroPedido, dbContext);
                            // PrevisaoEntrega takes precedence over DataMarcada. When both are
                            // null, the next condition skips the split.
                            var dataPrevista = (quant.PrevisaoEntrega != null) ? quant.PrevisaoEntrega : quant.DataMarcada;

                            var houveAlteracao = _ValidarSeHouveAlteracoes(numeroPedido, quant, item.ItemPedido, dbContext);

                            // Capacity is checked only for splits that differ from what is stored,
                            // have a date and have a branch to check.
                            if (houveAlteracao && dataPrevista != null && !string.IsNullOrEmpty(filialASerConsiderada))
                            {
                                string rotaCapacidadeCarga = pedido.CodigoRoteiro;
                                // The reserve flag is read from the order's first item and applies
                                // to every split of the request.
                                bool reserva = pedido.ItensPedido.FirstOrDefault().Reserva == "S";
                                if (reserva)
                                {
                                    int statusExcedente = _ExecutarCapacidadeCarga(filialASerConsiderada, dataPrevista, rotaCapacidadeCarga, numeroPedido, item.ConsultarCapacidadeDeCargaPorDataOuMesEAno, dbContext);

                                    if (statusExcedente != (int)Constantes.StatusRotaCapacidadeCarga.Disponivel)
                                        capacidadeCargaExcedida = true;

                                    // break leaves only the loop over this item's quantities, and
                                    // the outer loop goes on with the next item.
                                    if (statusExcedente == (int)Constantes.StatusRotaCapacidadeCarga.BloqueioCarga)
                                        break;
                                    else if (statusExcedente == (int)Constantes.StatusRotaCapacidadeCarga.Disponivel)
                                    {
                                        // The history text records the branch, the order number
                                        // and the route code.
                                        var historicoPedidoEntity = new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedido().Executar(
                                                new GerarHistoricoPedidoInput()
                                                {
                                                    NumeroPedido = numeroPedido,
                                                    Historico = $"Desdobramento de pedido. Filial:{filialASerConsiderada} - Numero Pedido:{numeroPedido} - Codigo Rota:{rotaCapacidadeCarga}",
                                                    OidUsuario = OidUsuario,
                                                    DbContext = dbContext
                                                });
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return capacidadeCargaExcedida;
        }

        /// <summary>
        /// Maps the availability check to a status code: Disponivel when available, Excedente
        /// otherwise. The three fixed flags passed are false, true and true.
        /// </summary>
        private int _ExecutarCapacidadeCarga(string filialASerConsiderada, DateTime? dataPrevista, string codigoRoteiro, int numeroPedido, bool consultarCapacidadeDeCargaPorDataOuMesEAno, EnterpriseDBContext dbContext)
        {
            if (_VerificarDisponibilidadeCarga(filialASerConsiderada, dataPrevista, codigoRoteiro, numeroPedido, false, true, true, consultarCapacidadeDeCargaPorDataOuMesEAno, dbContext))
            {
                return (int)Constantes.StatusRotaCapacidadeCarga.Disponivel;
            }

            return (int)Constantes.StatusRotaCapacidadeCarga.Excedente;
        }

        private bool _VerificarDisponibilidadeCarga(string filialASerConsiderada, DateTime? dataPrevista, string codigoRoteiro, int numeroPedido, bool orcamento, bool exibirConsultaDisponibilidade, bool exibirMensagemDataIndisponivel, bool consultarCapacidadeDeCargaPorDataOuMesEAno, EnterpriseDBContext dbContext)
        {
            // Starts as available, so a request with no matching capacity row, or with a mandatory
            // route and no route code, counts as available.
            var disponivel = true;

            // Turns a comma-separated list of routes into a quoted list, so "01,02" becomes
            // "'01','02'". The result is later searched with Contains as plain text.
            string rotas = !String.IsNullOrEmpty(codigoRoteiro) ? "'" + codigoRoteiro.Replace(",", "','").Trim() + "'" : "";

            var parametroTrabalhaComFretePorFaixaPesoCubagem = _ParametroTrabalhaFretePorFaixaPesoCubagem(
                (_ObterOidFilial((numeroPedido, dbContext)), dbContext));

            // Gets the candidate capacity rows for the branch, order and date, passing through the
            // freight parameter and the date-or-month flag.
            List<ObjetoParaListadeRota> lista = _ObterListaExisteRota(filialASerConsiderada, numeroPedido, dataPrevista, parametroTrabalhaComFretePorFaixaPesoCubagem, consultarCapacidadeDeCargaPorDataOuMesEAno, dbContext);

            bool ParametroRoteiroObrigatorioOrcamento = _ParametroRoteiroObrigatorioOrcamento(
                (_ObterOidFilial((numeroPedido, dbContext)), dbContext));

            if (lista.Any())
            {
                if ((ParametroRoteiroObrigatorioOrcamento && !string.IsNullOrEmpty(rotas)) ||
                    !ParametroRoteiroObrigatorioOrcamento)
                {
                    // Picks the first row on the exact expected date whose route appears in the
                    // quoted list, or any route when there is no list. With the freight parameter
                    // on, a row also passes if it has no freight type, if the string that
                    // _ListaIdTipoFrete returns for its freight id contains that id as text, or if
                    // that string is empty.
                    var dados = lista.FirstOrDefault(x => x.Data == dataPrevista
                        && (String.IsNullOrEmpty(rotas) || rotas.Contains(x.CodigoRota))
                        && (parametroTrabalhaComFretePorFaixaPesoCubagem ?
                        (!(x.IdTipoFrete != null)
                        ||
                        _ListaIdTipoFrete(x.IdTipoFrete.Value, dbContext).Contains(x.IdTipoFrete.Value.ToString())
                        ||
                        String.IsNullOrEmpty(_ListaIdTipoFrete(x.IdTipoFrete.Value, dbContext))) : (true)));

                    if (dados != null)
                    {
                        var rotasCapacidadeCarga = _BuscarRotasCapacidadeCarga(dados.Id, dbContext);

                        // Freight types come from _ListaIdTipoFrete for the chosen row. When the
                        // freight parameter is on and that yields nothing,
                        // _BuscarTiposFreteCapacidadeCarga is called with the row's Id instead.
                        var tiposFrete = dados.IdTipoFrete == null ? string.Empty : _ListaIdTipoFrete(dados.IdTipoFrete.Value, dbContext);
                        var parametroTrabalhaComFrete = _ParametroTrabalhaFretePorFaixaPesoCubagem(
                            (_ObterOidFilial((numeroPedido, dbContext)), dbContext));
                        if (parametroTrabalhaComFrete && string.IsNullOrEmpty(tiposFrete))
                            tiposFrete = _BuscarTiposFreteCapacidadeCarga(
                                dados.Id, dbContext);

                        // Gets the load already committed for that branch, date, set of routes and
                        // freight types.
                        var capacidadeComprometida = _BuscarCapacidadeComprometidaCarga(filialASerConsiderada, dataPrevista, rotasCapacidadeCarga, numeroPedido, tiposFrete, dbContext);

                        // Example: a capacity of 1000 with 1000 committed leaves 0 and is
                        // unavailable. With 800 committed it is available, unless Bloqueado is 1.
                        var capacidadeZerada = dados.Capacidade - capacidadeComprometida <= 0 || dados.Bloqueado == 1;

                        disponivel = !capacidadeZerada;
                    }
                }
            }

            return disponivel;
        }
    }
}
