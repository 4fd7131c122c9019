
/*
 * Financial fact states 1 to 3; zero matches no member.
 */
namespace Enterprise
{
    public enum SituacaoFatoFinanceiro
    {
        Confirmado = 1,
        AguardandoConfirmacao = 2,
        Cancelado = 3
    }
}
