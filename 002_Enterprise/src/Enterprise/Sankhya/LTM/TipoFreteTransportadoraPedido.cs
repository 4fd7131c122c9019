/*
 * Holds the output for order freight type and carrier data: a wrapper with a list of per-order
 * rows. Each row carries branch, customer, destination, amounts, order date, status and carrier
 * fields.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Pedido
{
	public record TipoFreteETransportadoraPedidoOutput
    {
		/// <summary>
		/// No initializer is given, so this list is null until a producer assigns it.
		/// </summary>
		public List<TipoFreteETransportadoraPedidoOutputItem> DadosPedido { get; set; }
	}

	public record TipoFreteETransportadoraPedidoOutputItem
	{
		public string CodigoFilial { get; set; }
		/// <summary>
		/// The value-type fields are nullable, so consumers must handle missing numbers and dates
		/// as well as null strings.
		/// </summary>
		public int? NumeroPedido { get; set; }
		public string Tpo { get; set; }
		public string NomeCliente { get; set; }
		public int? ClienteOid { get; set; }
		public string Destino { get; set; }
		public decimal? ValorPedido { get; set; }
		public decimal? ValorFrete { get; set; }
		public DateTime? DataPedido { get; set; }
		public string SituacaoVenda { get; set; }
		public string SituacaoManutencao { get; set; }
		public int? SituacaoConferencia { get; set; }
		public string TipoFrete { get; set; }
		public string DescricaoTipoFrete { get; set; }
        public string CodigoTransportadora { get; set; }
        public string DescricaoTransportadora { get; set; }
        public int? PedidoTemCarga { get; set; }
    }   
}
