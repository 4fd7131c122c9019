

/*
 * Two outcomes, SUCESSO as 0 and ERRO as 1; SUCESSO is the default.
 */
namespace Enterprise
{
    public enum StatusWhatsapp
    {
        SUCESSO = 0,
        ERRO = 1,
    }
}
