
/*
 * Contract that maps ExcluirComposicaoInput and a database context to ExcluirComposicaoOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IExcluirComposicao
    {
        ResultadoOperacao<ExcluirComposicaoOutput> Executar(ExcluirComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
