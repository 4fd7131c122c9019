/*
 * Combines the API status string with whether the session is active and whether it has a token to
 * produce a session state label; Executar and _ return the same value.
 */
namespace Enterprise.UseCases.MuWhatsapp;

public class MapearStatusSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public string Executar(string statusApi, bool sessaoAtiva, bool possuiToken) => _(statusApi, sessaoAtiva, possuiToken);

    public string _(string statusApi, bool sessaoAtiva, bool possuiToken)
    {
        // Only an active session with a token uses the API status, for example "QRCODE" gives
        // AGUARDANDO_LEITURA_QRCODE. An inactive session with a token gives DESCONECTADO whatever
        // the status; an active session without a token gives ERRO.
        return sessaoAtiva && possuiToken ? statusApi switch
        {
            "CLOSED" => "DESCONECTADO",
            "QRCODE" => "AGUARDANDO_LEITURA_QRCODE",
            "CONNECTED" => "CONFIGURADO",
            null => "ERRO",
            "" => "ERRO",
            _ => "DESCONHECIDO",
        }
        :
        !sessaoAtiva && !possuiToken ? "DESCONFIGURADO"
        :
        !sessaoAtiva && possuiToken ? "DESCONECTADO"
        : "ERRO";
    }
}
