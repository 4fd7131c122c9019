
/*
 * Contract that maps ExisteComposicaoInput and a database context to ExisteComposicaoOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IExisteComposicao
    {
        ResultadoOperacao<ExisteComposicaoOutput> Executar(ExisteComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
