
/*
 * Contract that maps InserirComposicaoInput and a database context to InserirComposicaoOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IInserirComposicao
    {
        ResultadoOperacao<InserirComposicaoOutput> Executar(InserirComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
