/*
 * Pairs a PromocaoPlano model with the names of its payment method and document type for output.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.Oferta.Contratos
{
    public record DadosFormaPagamentoOutput
    {
        public PromocaoPlano PromocaoPlano { get; set; }
        public string NomeFormaDePagamento { get; set; }
        public string NomeTipoDocumento { get; set; }
    }
}
