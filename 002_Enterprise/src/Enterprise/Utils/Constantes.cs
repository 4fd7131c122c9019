using System.Linq.Expressions;

namespace Enterprise.Utils;

public partial class Constantes
{
    /// <summary>
    /// Used by the legacy REST login when no token comes back.
    /// </summary>
    public const string CodigoErroSistemaMenuInformacao = "E0002";
    /// <summary>
    /// Its message takes a %mensagem substitution with the validation or authentication text.
    /// </summary>
    public const string CodigoErroSistemaApi= "E000A";
    /// <summary>
    /// Selects the scheme in Criptografia. USUARIO hashes name plus password, and APLICATIVO hashes
    /// the licence string.
    /// </summary>
    public enum TipoCriptografia
    {
        USUARIO,
        APLICATIVO,
        FRASE_SECRETA,
    }

    // Oids dos aplicativos (tabela Aplicativo) usados nas sessões e no licenciamento
    public static class AplicativosEnterprise
    {
        public const int API = (int)AplicativoGalraro.API;
        public const int Trade = (int)AplicativoGalraro.TradeOrca_OrcWeb;
    }
}
