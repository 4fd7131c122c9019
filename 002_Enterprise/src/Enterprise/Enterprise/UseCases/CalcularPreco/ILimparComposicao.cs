
/*
 * Contract that maps LimparComposicaoInput and a database context to LimparComposicaoOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface ILimparComposicao
    {
        ResultadoOperacao<LimparComposicaoOutput> Executar(LimparComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
