/*
 * Carries a phone number and the path and name of an HTML file.
 */
namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
    public class EnviarWhatsappPixAPrazoOutput
    {
        public string Telefone { get; set; }
        public string CaminhoArquivoHtml { get; set; }
        public string NomeArquivoHtml { get; set; }
    }
}
