/*
 * Quote freight calculation modes fixed at 38566 to 38568 and 38579.
 */
namespace Enterprise
{
    public enum TipoDeCalculoDeFreteNoOrcamento
    {
        ValorPorRoteiro = 38566,
        PercentualPorRoteiro = 38567,
        TransportadoraEFaixaDeValor = 38568,
        SemCalculoAutomatico = 38579
    }
}
