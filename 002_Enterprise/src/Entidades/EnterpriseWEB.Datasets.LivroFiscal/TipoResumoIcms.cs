/*
 * ICMS summary direction: Saida is 1 and Entrada is 2; zero is unnamed.
 */
namespace Enterprise.Datasets.LivroFiscal
{
    public enum TipoResumoIcms
    {
        Saida=1,
        Entrada=2
    }
}
