/*
 * Builds one composed EF Core query that returns committed load weight per order, route, product,
 * branch, pickup branch, expected delivery date and freight type. Orders are filtered and joined
 * to their items and products, then left-joined to item complements and FretesPesosOuCubagens
 * rows. The rows are filtered again against registered load capacities, then grouped and summed.
 * Nothing reaches the database until ToList at the end; every step before it only composes the
 * IQueryable. numeroPedido only picks the branch whose parameter is read, so the query is not
 * limited to that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Linq.Expressions;
using System.Data.SqlClient;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {

        /// <summary>
        /// rotas and listaIdTipoFrete are comma-separated lists, and null or empty means no filter
        /// on that dimension. For example, rotas = "R1, R2" becomes ["R1", "R2"] and
        /// listaIdTipoFrete = "3,5" becomes [3, 5].
        /// </summary>
        public List<ObjetoCapacidadeComprometidaCarga> _ObterCapacidadeComprometidaDaCarga(int numeroPedido, string rotas, string listaIdTipoFrete, EnterpriseDBContext dbContext)
        {
            // This is the release type compared with ControleLiberacoes.TipoLiberacao when the
            // grouped projection counts an order's releases.
            int oidLiberaCarga = 39421;

            // Reads the parameter of the branch that owns numeroPedido, before any of the query is
            // composed.
            bool desconsiderarItensSemReserva = _ParametroCapacidadeCargaDesconsiderarItensSemReserva((_ObterOidFilial((numeroPedido, dbContext)), dbContext));

            // Each entry is trimmed, so "R1, R2" matches a CodigoRoteiro of "R2". With empty rotas
            // the list stays empty and the route checks below short-circuit on
            // string.IsNullOrEmpty(rotas).
            List<string> listaRotas = string.IsNullOrEmpty(rotas) ? new List<string>() : rotas.Split(',').Select(r => r.Trim()).ToList();
            // int.Parse throws FormatException on any entry that is not an integer, including the
            // empty entry produced by "3,,5". A malformed list therefore fails here, before any
            // query runs.
            List<int> listaTiposFrete = string.IsNullOrEmpty(listaIdTipoFrete) ? new List<int>() : listaIdTipoFrete.Split(',').Select(t => int.Parse(t.Trim())).ToList();

            // Keeps only orders whose SituacaoVenda is neither "3" nor "A" and whose TPO starts
            // with "2", optionally limited to the listed routes, then pairs each order with its
            // items.
            var joinPedidosItens = (from pedido in dbContext.Pedidos.AsNoTracking()
                                    where pedido.SituacaoVenda != "3"
                                    && pedido.SituacaoVenda != "A"
                                    && pedido.TPO.Substring(0,1) == "2"
                                    && (string.IsNullOrEmpty(rotas) || listaRotas.Contains(pedido.CodigoRoteiro))
                                    join itemPedido in dbContext.ItensPedidos
                                    on pedido.NumeroPedido equals itemPedido.NumeroPedido
                                    select new { Pedido = pedido, ItemPedido = itemPedido });

            var joinPedidoItemProduto = from joinPedidoItem in joinPedidosItens
                                        join produto in dbContext.Produtos
                                        on joinPedidoItem.ItemPedido.CodigoProduto equals produto.Codigo
                                        select new { PedidoItem = joinPedidoItem, Produto = produto };

            // into plus DefaultIfEmpty makes this a left join. When no complement matches, the row
            // is kept with ItemComplemento null instead of being dropped.
            var joinPedidoItemProdutoItemComplemento = from joinPedidoItem in joinPedidoItemProduto
                                                       join itemComplemento in dbContext.ItensPedidosComplemento
                                                       on joinPedidoItem.PedidoItem.ItemPedido.NumeroPedido equals itemComplemento.NumeroItemPedido into grupoItemComplemento
                                                       from itemComplemento in grupoItemComplemento.DefaultIfEmpty()
                                                       select new
                                                       {
                                                           PedidoItem = joinPedidoItem,
                                                           ItemComplemento = itemComplemento
                                                       };

            // Second left join, on the complement's FretePesoOuCubagemId. The (int?) cast gives
            // both join keys the same type, and rows with no freight match keep FretePesoCubagem
            // null.
            var joinPedidoItemProdujoItemComplementoFrete = from itemComplemento in joinPedidoItemProdutoItemComplemento
                                                            join frete in dbContext.FretesPesosOuCubagens
                                                            on itemComplemento.ItemComplemento.FretePesoOuCubagemId equals (int?)frete.Id into grupoFrete
                                                            from frete in grupoFrete.DefaultIfEmpty()
                                                            select new
                                                            {
                                                                ItemComplemento = itemComplemento,
                                                                FretePesoCubagem = frete
                                                            };

            // Drops items whose SituacaoFaturamento is 2. When rotas is given, it also drops any
            // row that matches a CapacidadesDeCargas entry on the order's Filial and the item's
            // DataPrevisaoEntrega. That match also requires a CapacidadesDeCargasRotas entry for
            // the order's route and, if listaIdTipoFrete is given, a CapacidadesCargasTiposFretes
            // entry in that list equal to the row's freight type. With rotas empty the capacity
            // check is skipped entirely.
            var joinPedidoItemProdutoItemComplementoFreteFiltrado = joinPedidoItemProdujoItemComplementoFrete.Where(
                                                            joinPedidoItemProdutoItemComplementoFrete =>
                                                            joinPedidoItemProdutoItemComplementoFrete.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.SituacaoFaturamento != 2
                                                            && (string.IsNullOrEmpty(rotas) || listaRotas.Contains(joinPedidoItemProdutoItemComplementoFrete.ItemComplemento.PedidoItem.PedidoItem.Pedido.CodigoRoteiro))
                                                            && (string.IsNullOrEmpty(rotas)
                                                            || !dbContext.CapacidadesDeCargas
                                                                        .Any(cc => cc.Filial == joinPedidoItemProdutoItemComplementoFrete.ItemComplemento.PedidoItem.PedidoItem.Pedido.Filial
                                                                        && cc.Data == joinPedidoItemProdutoItemComplementoFrete.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.DataPrevisaoEntrega
                                                                        && dbContext.CapacidadesDeCargasRotas
                                                                                .Any(ccr => ccr.CodigoRota == joinPedidoItemProdutoItemComplementoFrete.ItemComplemento.PedidoItem.PedidoItem.Pedido.CodigoRoteiro)
                                                                        && (string.IsNullOrEmpty(listaIdTipoFrete)
                                                                        || dbContext.CapacidadesCargasTiposFretes
                                                                                .Any(ccr_tf => listaTiposFrete.Contains(ccr_tf.IdTipoFrete) && ccr_tf.IdTipoFrete == joinPedidoItemProdutoItemComplementoFrete.FretePesoCubagem.IdTipoFrete)))
                                                            ));

            // One output row per distinct combination of the seven key fields; rows that differ
            // only in freight type fall into separate groups.
            var groupJoinPedidoItemProdutoItemComplementoFrete = from p in joinPedidoItemProdutoItemComplementoFreteFiltrado
                                    group p by new
                                    {
                                        p.ItemComplemento.PedidoItem.PedidoItem.Pedido.NumeroPedido,
                                        p.ItemComplemento.PedidoItem.PedidoItem.Pedido.CodigoRoteiro,
                                        p.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.CodigoProduto,
                                        p.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.CodigoFilial,
                                        p.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.CodigoFilialRetirada,
                                        p.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.DataPrevisaoEntrega,
                                        p.FretePesoCubagem.IdTipoFrete
                                    } into g
                                    select new
                                    {
                                        // Liberado is a count, not a flag: the number of
                                        // ControleLiberacoes rows for the order with type
                                        // oidLiberaCarga, where 0 means none. Peso sums quantity
                                        // times unit weight over the group. For example, rows with
                                        // Quantidade 2 and 3 of a product whose PesoUnitario is
                                        // 1.5 give 3 + 4.5 = 7.5.
                                        g.Key.NumeroPedido,
                                        g.Key.CodigoRoteiro,
                                        g.Key.CodigoProduto,
                                        g.Key.CodigoFilial,
                                        g.Key.CodigoFilialRetirada,
                                        g.Key.DataPrevisaoEntrega,
                                        Liberado = dbContext.ControleLiberacoes.Count(cl => cl.NumeroPedido == g.Key.NumeroPedido && cl.TipoLiberacao == oidLiberaCarga),
                                        Peso = g.Sum(x => x.ItemComplemento.PedidoItem.PedidoItem.ItemPedido.Quantidade * x.ItemComplemento.PedidoItem.Produto.PesoUnitario),
                                        IdTipoFrete = g.Key.IdTipoFrete
                                    };

            // Passes the grouped fields to the ObjetoCapacidadeComprometidaCarga constructor in
            // the order it takes them, one object per group.
            IQueryable<ObjetoCapacidadeComprometidaCarga> capacidadeComprometida = from p in groupJoinPedidoItemProdutoItemComplementoFrete
                                                                                   select new ObjetoCapacidadeComprometidaCarga
                                                                                    (p.NumeroPedido,
                                                                                    p.CodigoRoteiro,
                                                                                    p.CodigoProduto,
                                                                                    p.CodigoFilial,
                                                                                    p.CodigoFilialRetirada,
                                                                                    p.DataPrevisaoEntrega,
                                                                                    p.Liberado,
                                                                                    p.Peso,
                                                                                    p.IdTipoFrete);

            // Runs the whole composed query once; when no group survives the filters the result is
            // an empty list.
            return capacidadeComprometida.ToList();
        }
    }
}
