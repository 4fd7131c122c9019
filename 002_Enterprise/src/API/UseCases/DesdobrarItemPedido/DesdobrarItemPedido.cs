/*
 * Two private helpers of a partial class that read load-capacity data through the caller's
 * database context. One chooses which branch an order's load-capacity check should use, from the
 * order's sale branch and its first item's pickup branch, transfer branch and direct-billing flag.
 * The other lists one branch's load capacities with their routes and, optionally, freight types,
 * filtered by a forecast date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using System.Transactions;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    using Pedido = Enterprise.Models.Pedido;
    public partial class DesdobrarItemPedido
    {
        private List<ObjetoParaListadeRota> _ObterListaExisteRota(string filialASerConsiderada, int numeroPedido, DateTime? dataPrevista, bool parametroTrabalhaComFretePorFaixaPesoCubagem, bool consultarCapacidadeDeCargaPorDataOuMesEAno, EnterpriseDBContext dbContext)
        {
            // Both joins are left joins, so a capacity yields one row per route and freight-type
            // pair, and a capacity with neither still appears once with null route and freight
            // type.
            var query = dbContext.CapacidadesDeCargas.Where(cc => cc.Filial == filialASerConsiderada)
                    .GroupJoin(dbContext.CapacidadesDeCargasRotas, cc => cc.Id, ccr => ccr.CapacidadeDeCarga, (cc, ccrGroup) => new { cc, ccrGroup })
                    .SelectMany(x => x.ccrGroup.DefaultIfEmpty(), (x, ccr) => new { x.cc, ccr })
                    .GroupJoin(dbContext.CapacidadesCargasTiposFretes, x => x.cc.Id, cctf => cctf.IdCapacidadeCarga, (x, cctfGroup) => new { x.cc, x.ccr, cctfGroup })
                    .SelectMany(x => x.cctfGroup.DefaultIfEmpty(), (x, cctf) => new
                    {
                        Id = x.cc.Id,
                        Data = x.cc.Data,
                        Capacidade = x.cc.Capacidade,
                        CodRote = x.ccr.CodigoRota,
                        Encaixe = x.cc.Encaixe,
                        Bloqueado = x.cc.Bloqueado,
                        IdTipoFrete = parametroTrabalhaComFretePorFaixaPesoCubagem ? (int?)cctf.IdTipoFrete : (int?)null // Apenas quando parametroTrabalhaComFretePorFaixaPesoCubagem = true
                    });

            // With the flag set, only capacities on exactly the forecast date match; without it,
            // any capacity in the same month and year matches. With no forecast date, no date
            // filter is applied at all.
            if (consultarCapacidadeDeCargaPorDataOuMesEAno && dataPrevista.HasValue)
            {
                query = query.Where(cc => cc.Data == dataPrevista.Value);
            }
            else if (dataPrevista.HasValue)
            {
                query = query.Where(cc => cc.Data.Value.Month == dataPrevista.Value.Month && cc.Data.Value.Year == dataPrevista.Value.Year);
            }

            // Rows are sorted by date, then by route code descending, and materialized before they
            // are projected into result objects.
            var queryList = query.OrderBy(cc => cc.Data).ThenByDescending(cc => cc.CodRote).ToList().Select(cc => new { cc.Id, cc.Data, cc.Capacidade, CodigoRota = cc.CodRote, cc.Encaixe, cc.Bloqueado, cc.IdTipoFrete }).ToList();

            var listaCapacidadeDeCarga = queryList.Select(p => new ObjetoParaListadeRota(p.Id, p.Data, p.Capacidade, p.CodigoRota, p.Encaixe, p.Bloqueado, p.IdTipoFrete)).ToList();

            return listaCapacidadeDeCarga;
        }

        private string _PegarFilialParaValidarCapacidadeCarga(int numeroPedido, EnterpriseDBContext dbContext)
        {
            string filialASerUtilizada = string.Empty;

            Pedido pedido = dbContext.Pedidos.AsNoTracking().Include(p => p.ItensPedido).FirstOrDefault(p => p.NumeroPedido == numeroPedido);

            // Only the order's first item decides the branch; other items are ignored.
            var itemPedido = pedido.ItensPedido.FirstOrDefault();

            // The three conditions exclude one another, so at most one assigns. When the sale
            // branch is empty, none match and an empty string is returned.
            if (!string.IsNullOrEmpty(pedido.FilialVenda) && string.IsNullOrEmpty(itemPedido.CodigoFilialRetirada))
            {
                filialASerUtilizada = pedido.FilialVenda;
            }
            // When the item has a pickup branch, no transfer branch and a direct-billing value of
            // 1, the pickup branch is used; a value of 0 keeps the sale branch.
            if (!string.IsNullOrEmpty(pedido.FilialVenda) && !string.IsNullOrEmpty(itemPedido.CodigoFilialRetirada) && string.IsNullOrEmpty(itemPedido.FilialTransferencia))
            {
                if (itemPedido.FaturamentoDireto.Value == 0)
                {
                    filialASerUtilizada = pedido.FilialVenda;
                }
                else
                {
                    filialASerUtilizada = itemPedido.CodigoFilialRetirada;
                }
            }
            // With a transfer branch also present, any nonzero direct-billing value selects the
            // transfer branch instead of the pickup branch.
            if (!string.IsNullOrEmpty(pedido.FilialVenda) && !string.IsNullOrEmpty(itemPedido.CodigoFilialRetirada) && !string.IsNullOrEmpty(itemPedido.FilialTransferencia))
            {
                if (itemPedido.FaturamentoDireto.Value == 0)
                {
                    filialASerUtilizada = pedido.FilialVenda;
                }
                else
                {
                    filialASerUtilizada = itemPedido.FilialTransferencia;
                }
            }

            return filialASerUtilizada;
        }
    }
}
