/*
 * History search targets 1 and 2; zero matches no member.
 */
namespace Enterprise
{
    public enum TipoPesquisaHistorico
    {
        Produto = 1,
        Cliente = 2
    }
}
