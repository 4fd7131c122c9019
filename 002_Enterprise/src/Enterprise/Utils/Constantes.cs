using System.Linq.Expressions;

namespace Enterprise.Utils;

public class Constantes
{
    public const string CodigoErroSistemaMenuInformacao = "E0002";
    public const string CodigoErroSistemaApi= "E000A";
    public enum TipoCriptografia
    {
        USUARIO,
        APLICATIVO,
        FRASE_SECRETA,
    }
}
