using DocumentFormat.OpenXml;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Cashback
{
    public record UtilizarCashbackInput
    {
        /// <summary>
        /// Not read from JSON; the caller must set the client and user ids.
        /// </summary>
        [JsonIgnore]
        public int OidCliente { get; set; }        

        [JsonIgnore]
        public int? OidUsuario { get; set; }

        public decimal? Valor { get; set; }        

        // a obrigatoriedade deste campo irá depedender de onde o método será chamdo
        public int IdentificadorOperacao { get; set; }

        // Tipos: 1 - Venda simples, 2 - Venda de saída, 3 - Venda de entrada(devolução), 4 - Cancelamento de Pedido, 5 - Cancelamento NF saida 6 - Cancelamento Devolução de Venda
        public int Tipo { get; set; }

        /// <summary>
        /// When true, types 2 and 5 skip the outgoing-invoice lookup.
        /// </summary>
        public bool NaoValidarTipo { get; set; } = false;
    }
}
