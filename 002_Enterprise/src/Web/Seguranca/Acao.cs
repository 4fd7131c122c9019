/*
 * Authorization decision values: allow, deny or abstain. PERMITIR is the default zero.
 */
namespace Enterprise.Web.Seguranca;

public enum Acao
{
    PERMITIR,
    NEGAR,
    ABSTER
}
