/*
 * Pairs a PromocaoCliente model with the client's name and CPFCNPJ value for output.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.Oferta.Contratos
{
    public record DadosPromocaoClienteOutput
    {
        public PromocaoCliente PromocaoCliente { get; set; }
        public string NomeCliente { get; set; }
        public string CPFCNPJ { get; set; }
    }
}
