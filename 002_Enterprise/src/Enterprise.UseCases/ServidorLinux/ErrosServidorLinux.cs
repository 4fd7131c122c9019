/*
 * Builds the permission error returned when reading a Linux resource needs root, pairing one fixed
 * code with a message naming the resource.
 */
namespace Enterprise.UseCases.ServidorLinux;

public static class ErrosServidorLinux
{
    public const string CodigoPermissaoNegada = "SERVIDOR_LINUX_PERMISSAO_NEGADA";

    public static ErroSistema PermissaoNegada(string recurso) =>
        new()
        {
            CodigoErro = CodigoPermissaoNegada,
            Mensagem = $"A leitura de {recurso} requer que o Enterprise seja executado como root ou com permissoes Linux equivalentes."
        };
}
