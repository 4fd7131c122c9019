/*
 * Generic result holder: TipoRetorno tells the outcome, Dados the typed payload; StatusCode stays
 * null unless set.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public class ResultadoPix<T>
    {
        public int? StatusCode { get; set; } = null;
        public TipoRetornoPix TipoRetorno { get; set; }
        public T Dados { get; set; }
        public string MensagemErro { get; set; }
    }
}
