/*
 * Report kinds: Emitidas is 1, so AEmitir is 2 and NaoConfirmadas is 3.
 */
namespace Enterprise.Datasets.Faturamento
{
    public enum TipoDeRelatorio
    {
        Emitidas = 1,

        AEmitir,

        NaoConfirmadas

    }
}
