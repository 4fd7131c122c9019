/*
 * Helpers for splitting an order item. One compares a split request with the stored item. Another
 * measures how much load capacity other orders already commit. Two turn capacity rows into
 * comma-separated strings, which _BuscarCapacidadeComprometidaCarga then uses as filters over the
 * commitment rows before it returns a count of committed orders. The queries written here use
 * AsNoTracking, so nothing they read is tracked for saving through the passed context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using System.Data;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
         /// <summary>
         /// Returns true when at least one requested value differs from the stored item. The order
         /// and item are expected to exist, because both results are dereferenced without a check.
         /// For delivery type, only a request for "F" counts: input "F" with stored "E" gives true,
         /// but input "E" with stored "F" gives false.
         /// </summary>
         private bool _ValidarSeHouveAlteracoes(int numeroPedido, DesdobramentoItemInput desdobramentoItemInput, int numeroItem, EnterpriseDBContext dbContext)
        {
            bool retorno = false;
            // Complemento is included because the scheduled-date comparison below reads
            // itemPedido.Complemento.
            var pedido = dbContext.Pedidos.AsNoTracking().Include(p => p.ItensPedido).ThenInclude(p => p.Complemento).Where(p => p.NumeroPedido == numeroPedido).SingleOrDefault();
            var itemPedido = pedido.ItensPedido.FirstOrDefault(p => p.NumeroItem == numeroItem);

            if (desdobramentoItemInput.TipoEntrega == "F" && itemPedido.TipoEntrega != desdobramentoItemInput.TipoEntrega)
            {
                retorno = true;
            }

            // The scheduled date is compared only in the else branch. A differing forecast date
            // therefore decides the result alone, and a null forecast is skipped rather than
            // compared.
            if (desdobramentoItemInput.PrevisaoEntrega != null && desdobramentoItemInput.PrevisaoEntrega != itemPedido.DataPrevisaoEntrega)
            {
                retorno = true;
            }
            else if (desdobramentoItemInput.DataMarcada != null)
            {
                if (desdobramentoItemInput.DataMarcada != itemPedido.Complemento.DataMarcada)
                {
                    retorno = true;
                }
            }


            return retorno;
        }

        /// <summary>
        /// Returns the route codes of one capacity as one comma-separated string, so rows R1 and R2
        /// give "R1,R2". With no rows it returns an empty string, which
        /// _BuscarCapacidadeComprometidaCarga treats as matching by date instead of by route.
        /// </summary>
        private string _BuscarRotasCapacidadeCarga(int id, EnterpriseDBContext dbContext)
        {
            var capacidadeCarga = dbContext.CapacidadesDeCargasRotas.AsNoTracking().Where(p => p.CapacidadeDeCarga == id).OrderBy(p => p.CapacidadeDeCarga).ToList();

            string retorno = string.Empty;
            foreach (var item in capacidadeCarga)
            {
                // A comma is put in front of every code except the first.
                retorno =  retorno + (!String.IsNullOrEmpty(retorno) ? "," : "") + item.CodigoRota;
            }

            return retorno;
        }

        /// <summary>
        /// Same joining rule for the freight type ids of one capacity, so ids 3 and 7 give "3,7".
        /// </summary>
        private string _BuscarTiposFreteCapacidadeCarga(int id, EnterpriseDBContext dbContext)
        {
            var capacidadeCargaTipoFrete = dbContext.CapacidadesCargasTiposFretes.AsNoTracking().Where(p => p.IdCapacidadeCarga == id).OrderBy(p => p.IdCapacidadeCarga).ToList();

            string retorno = string.Empty;
            foreach (var item in capacidadeCargaTipoFrete)
            {
                retorno = retorno + (!String.IsNullOrEmpty(retorno) ? "," : "") + item.IdTipoFrete.ToString();
            }

            return retorno;
        }

        /// <summary>
        /// Reads every row of the freight-type table, ordered by capacity id, so the same freight
        /// id can repeat, as in "3,7,3".
        /// </summary>
        private string _ListaIdTipoFrete(int id, EnterpriseDBContext dbContext)
        {
            var capacidadeCargaTipoFrete = dbContext.CapacidadesCargasTiposFretes.AsNoTracking().OrderBy(p => p.IdCapacidadeCarga).ToList();

            string retorno = string.Empty;
            foreach (var item in capacidadeCargaTipoFrete)
            {
                retorno = retorno + (!String.IsNullOrEmpty(retorno) ? "," : "") + item.IdTipoFrete.ToString();
            }

            return retorno;
        }

        /// <summary>
        /// A row matches by date when dataPrevista equals its forecast and no routes are given.
        /// Otherwise it matches by route when its route code occurs in rotas. Contains is a
        /// substring test, so code "R1" also matches the list "R10,R2".
        /// </summary>
        private int _BuscarCapacidadeComprometidaCarga(string filialASerConsiderada, DateTime? dataPrevista, string rotas, int numeroPedido, string listaIdTipoFrete, EnterpriseDBContext dbContext)
        {
            // The branch parameter read here switches the freight-type filter below on or off.
            var trabalhaComFretePorFaixaPesoCubagem = _ParametroTrabalhaFretePorFaixaPesoCubagem((_ObterOidFilial((numeroPedido, dbContext)), dbContext));
            var capacidadeComprometidaCarga = _ObterCapacidadeComprometidaDaCarga(numeroPedido, rotas, listaIdTipoFrete, dbContext);

            decimal qtdaPeso = capacidadeComprometidaCarga.Where(p => (p.DataPrevisaoEntrega == dataPrevista && String.IsNullOrEmpty(rotas)) ||
            (!String.IsNullOrEmpty(rotas) && rotas.Contains(p.codigoRoteiro))
            ).Sum(p => p.Peso);
            // Because && binds tighter than ||, the freight filter applies only to route matches.
            // It passes when the parameter is off, when the list is empty, when the row's freight
            // id appears in the list text, or when the row has no positive freight id.
            var itensPedidos = capacidadeComprometidaCarga.Where(p =>
            (p.DataPrevisaoEntrega == dataPrevista && String.IsNullOrEmpty(rotas)) ||
            (!String.IsNullOrEmpty(rotas) && rotas.Contains(p.codigoRoteiro)) && (
                !trabalhaComFretePorFaixaPesoCubagem || String.IsNullOrEmpty(listaIdTipoFrete) || 
                  (listaIdTipoFrete.Contains(p.IdTipoFrete.ToString()) || !(p.IdTipoFrete > 0)))
             ).Select(p => new { p.numeroPedido, p.Liberado }).Distinct();
            // Distinct works on (order, Liberado) pairs. An order with rows released 0 and 1
            // therefore counts twice.
            int qta = itensPedidos.Count();
            int qtaLiberacaoBloqueados = itensPedidos.Count(p => p.Liberado >= 1);

            var listaFiliais = capacidadeComprometidaCarga.Where(p => (p.DataPrevisaoEntrega == dataPrevista && String.IsNullOrEmpty(rotas)) ||
                (!String.IsNullOrEmpty(rotas) && rotas.Contains(p.codigoRoteiro)) && (
                    !trabalhaComFretePorFaixaPesoCubagem || String.IsNullOrEmpty(listaIdTipoFrete) ||
                      (listaIdTipoFrete.Contains(p.IdTipoFrete.ToString()) || !(p.IdTipoFrete > 0)))
                   ).Select(p => new { p.numeroPedido, p.codigoFilial }).Distinct().ToList();

            string codigoFiliais = string.Empty;
            foreach (var item in listaFiliais)
            {
                if (!codigoFiliais.Contains(item.codigoFilial))
                    codigoFiliais = codigoFiliais + (!String.IsNullOrEmpty(codigoFiliais) ? ", " : "") + item.codigoFilial.Trim();
            }

            bool vendaContratoEstoque = true;
            if (vendaContratoEstoque)
            {
                string codigosRoteiro = string.Empty;
                var itensPedidosRetirada = capacidadeComprometidaCarga.Where(p => (p.DataPrevisaoEntrega == dataPrevista && String.IsNullOrEmpty(rotas)) ||
                (!String.IsNullOrEmpty(rotas) && rotas.Contains(p.codigoRoteiro)) && (
                    !trabalhaComFretePorFaixaPesoCubagem || String.IsNullOrEmpty(listaIdTipoFrete) ||
                      (listaIdTipoFrete.Contains(p.IdTipoFrete.ToString()) || !(p.IdTipoFrete > 0)))
                  )
                   .Select(p => new
                   {
                       NumeroPedido = p.numeroPedido,
                       CodigoFilial = String.IsNullOrEmpty(p.codigoFilialRetirada) ? p.codigoFilial : p.codigoFilialRetirada,
                       Data = p.DataPrevisaoEntrega,

                   }).ToList();

                if (itensPedidosRetirada.Any())
                {
                    List<ObjetoDesdobramento> listaPedidos = new List<ObjetoDesdobramento>();
                    foreach (var item in itensPedidosRetirada)
                    {
                        if (string.IsNullOrEmpty(codigosRoteiro))
                            codigosRoteiro = rotas.Length > 254 ? rotas.Substring(0, 254).Trim() : rotas.Trim();

                        listaPedidos.ToList().FirstOrDefault(p => p.NumeroPedido == item.NumeroPedido);
                        if (!listaPedidos.Any())
                        {
                            // This query checks numeroPedido, the order passed in, for
                            // SituacaoVenda "2", whichever item is being added.
                            bool faturado = dbContext.Pedidos.AsNoTracking().Where(p => p.NumeroPedido == numeroPedido && p.SituacaoVenda == "2").Any();
                            ObjetoDesdobramento novoItem = new ObjetoDesdobramento()
                            {
                                NumeroPedido = item.NumeroPedido,
                                Filial = item.CodigoFilial,
                                Roteiro = codigosRoteiro,
                                PrevisaoEntrega = item.Data,
                                Faturado = faturado
                            };
                            listaPedidos.Add(novoItem);
                        }
                    }
                }
            }
            

            // The result is the distinct pair count computed above.
            return qta;
        }
    }
}
