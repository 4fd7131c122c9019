/*
 * SPED accounting nature of an account, as six consecutive explicit numeric codes.
 */
namespace Enterprise
{
    public enum NaturezaContaContabilSped
    {
        Ativo = 32464,
        Passivo = 32465,
        PatrimonioLiquido = 32466,
        ContasResultado = 32467,
        ContasCompensacao = 32468,
        Outras = 32469
    }
}
