/*
 * Data class for a delivery address of an order: address parts, CodigoFilial, Cnpj,
 * InscricaoEstadual, BairroOid, reference and TipoEndereco.
 */
namespace Enterprise.Models
{
    public class EntregaCliente
    {
        public string Item { get; set; }
        public string Endereco { get; set; }
        public string NumeroEntrega { get; set; }
        public int NumeroPedido { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Cep { get; set; }
        public string CodigoFilial { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public int BairroOid { get; set; }
        public string ReferenciaEndereco { get; set; }
        /// <summary>
        /// Selecionado is an int, not a bool.
        /// </summary>
        public int Selecionado { get; set; }
        public string TipoEndereco { get; set; }
    }
}
