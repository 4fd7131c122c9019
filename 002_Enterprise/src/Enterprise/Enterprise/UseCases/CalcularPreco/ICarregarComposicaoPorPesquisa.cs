
/*
 * Contract that maps CarregarComposicaoPorPesquisaInput and a database context to
 * CarregarComposicaoPorPesquisaOutput in ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface ICarregarComposicaoPorPesquisa
    {
        ResultadoOperacao<CarregarComposicaoPorPesquisaOutput> Executar(CarregarComposicaoPorPesquisaInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
