/*
 * Availability states with explicit numeric codes, whose numeric order differs from their
 * declaration order.
 */
namespace Enterprise
{
    public enum Disponibilidade
    {
        BotaFora = 32260,
        Brinde = 21081,
        DeLinha = 21073,
        Encomenda = 21077,
        ForaDeLinha = 21069,
        ForaDoMix = 29105,
        NaoDisponivelParaVenda = 21085,
        PontaDeEstoque = 32246,
        Saldao = 32410
    }
}
