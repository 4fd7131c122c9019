/*
 * Tracks one order item reserved for invoicing, with branch, product, load and delivery order. It
 * also records who changed its maintenance status and when, and its routing state, with
 * navigations to Pedido and Carga.
 */
#region Usings
using System;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemFaturado   
     */
    public class ItemFaturado
    {
        /// <summary>
        /// An integer, not the Item entity.
        /// </summary>
        public int Item { get; set; }
        public int NumeroPedido { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public string Usuario { get; set; }
        public string Estacao { get; set; }
        public string SituacaoManutencao { get; set; }
        public int NumeroCarga {  get; set; }
        public decimal Quantidade { get; set; }
        public int OrdemEntrega { get; set; }
        /// <summary>
        /// The only date here that is not nullable, so a new object holds DateTime.MinValue until
        /// it is set.
        /// </summary>
        public DateTime DataReserva { get; set; }
        public DateTime? DataFaturamento { get; set; }
        public DateTime? DataCancelamento { get; set; }
        public string UsuarioAlterouSitucaoManutencao { get; set; }
        public string EstacaoAlterouSitucaoManutencao { get; set; }
        public string ProgramaAlterouSitucaoManutencao { get; set; }
        public DateTime? DataAlterouSitucaoManutencao { get; set; }
        public Pedido Pedido { get; set; }
        public int Roteirizador { get; set; }
        public int? CargaRoteirizador { get; set; }
        public bool? ViagemIniciada { get; set; }
        public Carga Carga { get; set; }
    }
}
