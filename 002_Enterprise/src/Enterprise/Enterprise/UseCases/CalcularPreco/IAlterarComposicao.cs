
/*
 * Contract that maps AlterarComposicaoInput and a database context to AlterarComposicaoOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IAlterarComposicao
    {
        ResultadoOperacao<AlterarComposicaoOutput> Executar(AlterarComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
