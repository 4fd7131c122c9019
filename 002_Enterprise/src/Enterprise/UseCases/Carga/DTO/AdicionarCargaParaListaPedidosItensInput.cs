/*
 * Plain data records for one request: header values, mostly strings or nullable, plus Pedidos, a
 * list of nested records each giving an order number, an optional OrdemEntrega and a list of
 * integer Itens.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Carga
{
    public record AdicionarCargaParaListaPedidosItensInput
    {
        /// <summary>
        /// Permite que seja passado carga que será utilizada somente no roteirizador
        /// </summary>
        public int? CargaRoteirizador { get; set; }
        public string CodigoTransportadora { get; set; }
        public string Placa { get; set; }
        public string NomeMotorista { get; set; }
        public string FilialDaCarga { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from false for whoever reads it.
        /// </summary>
        public bool? ValidarReservaLote { get; set; }
        public IList<PedidoCarga_AdicionarCargaParaListaPedidosItensInput> Pedidos { get; set; }
    }

    public record PedidoCarga_AdicionarCargaParaListaPedidosItensInput
    {
        public int NumeroPedido { get; set; }
        public int? OrdemEntrega { get; set; }
        public IList<int> Itens { get; set; }
    }
}
