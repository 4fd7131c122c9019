namespace Enterprise.UseCases.Seguranca;

/// <summary>
/// Valores da coluna SessaoDeUso.Situacao (inteiro), como os casos de uso de sessão os gravam e consultam:
/// FazerLoginUsuario abre a sessão com 1 e conta como ativas as de situação 1 e as de situação 4 sem término;
/// EncerrarSessoesAplicativoZumbis e RemoverSessaoAplicativo fecham a sessão com 3.
/// </summary>
public static class SituacaoSessaoDeUsoEnum
{
    public const int EM_USO = 1;
    public const int NAO_LICENCIADO = 3;
    public const int LICENCIADO = 4;
}
