/*
 * Holds the WhatsApp resend result: integration ID, order, phone, HTML file name and
 * ArquivoRegerado flag.
 */
namespace Enterprise.UseCases.Mensageria.PixAPrazo;

public class ReenviarWhatsappPixAPrazoOutput
{
    public string IDIntegracao { get; set; }
    public int NumeroPedido { get; set; }
    public string Telefone { get; set; }
    public string NomeArquivoHtml { get; set; }
    public bool ArquivoRegerado { get; set; }
}
