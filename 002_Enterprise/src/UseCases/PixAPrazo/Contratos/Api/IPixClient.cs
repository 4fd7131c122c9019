/*
 * Client for Pix due-date charges keyed by txId. It can consult a charge, create one from a
 * request, or alter one using the cancellation request type, and two setup methods supply the
 * credentials and URLs.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos.Api;

public interface IPixClient
{
    /// <summary>
    /// Takes certPath and certPassword, which _ConfigurarSandbox below does not.
    /// </summary>
    void _Configurar(string clientId, string clientSecret, string certPath, string certPassword, string urlAutenticacao, string urlIntegracao);
    void _ConfigurarSandbox(string clientId, string clientSecret, string urlAutenticacao, string urlIntegracao);

    ResultadoOperacao<PixApiCobrancaComVencimentoResponse> ConsultarCobrancaQrCodeComVencimento(string txId);
    ResultadoOperacao<PixApiCobrancaComVencimentoResponse> CriarCobrancaQrCodeComVencimento(String txId,PixApiCobrancaComVencimentoRequest cobrancaComVencimento);
    ResultadoOperacao<PixApiCobrancaComVencimentoResponse> AlterarCobrancaQrCodeComVencimento(string txId, PixApiCancelarCobrancaComVencimentoRequest cobrancaComVencimento);
}
