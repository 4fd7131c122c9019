
/*
 * Contract that maps ObterParametrosParaCalcularPrecoInput and a database context to the matching
 * Output in ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IObterParametrosParaCalcularPreco
    {
        ResultadoOperacao<ObterParametrosParaCalcularPrecoOutput> Executar(ObterParametrosParaCalcularPrecoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
