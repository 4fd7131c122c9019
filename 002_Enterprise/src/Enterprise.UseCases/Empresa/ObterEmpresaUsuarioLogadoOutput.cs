/*
 * Carries a user's default branch and its company, as filled by ObterEmpresaUsuarioLogado.
 */
namespace Enterprise.UseCases.Empresa;

public class ObterEmpresaUsuarioLogadoOutput
{
    public int OidFilialPadraoUsuario { get; set; }
    public string CodigoFilialPadraoUsuario { get; set; }
    public string NomeFilial { get; set; }
    public string CodigoEmpresa { get; set; }
    public string NomeEmpresa { get; set; }
    public int OidEmpresa { get; set; }
}
