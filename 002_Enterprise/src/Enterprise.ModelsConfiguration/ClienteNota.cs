/*
 * Customer data for an order's invoice, by NumeroPedido: name, CNPJ, address, phone, state
 * registration, a nullable Contribuinte flag and an optional ClienteOid.
 */
namespace Enterprise.Models
{
    public class ClienteNota
    {
        public int NumeroPedido { get; set; }
        public string Nome { get; set; }
        public string Cnpj { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public bool? Contribuinte { get; set; }
        public string InscricaoEstadual { get; set; }
        public int? ClienteOid { get; set; }
    }
}
