/*
 * Record with two integer identifiers, NumeroPedido and IDParcela, plus request text and its
 * payload.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public record InserirPixAPrazoInput
    {
        public int NumeroPedido { get; set; }
        public int IDParcela { get; set; }
        public string Requisicao { get; set; }
        public string PayloadRequisicao { get; set; }
    }
}
