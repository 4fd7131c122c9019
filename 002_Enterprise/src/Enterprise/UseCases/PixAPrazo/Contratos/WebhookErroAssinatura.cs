/*
 * Error response shapes: ErroResponse has a code and message, and ErroComCamposResponse adds
 * CampoErro entries giving each field's name, message and value.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public class ErroComCamposResponse
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public List<CampoErro> Campos { get; set; }
    }

    public class CampoErro
    {
        public string Campo { get; set; }
        public string Mensagem { get; set; }
        public string Valor { get; set; }
    }

    public class ErroResponse
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
    }
}
