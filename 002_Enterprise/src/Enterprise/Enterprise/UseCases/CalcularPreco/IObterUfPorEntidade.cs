
/*
 * Contract that maps ObterUfPorEntidadeInput and a database context to ObterUfPorEntidadeOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IObterUfPorEntidade
    {
        ResultadoOperacao<ObterUfPorEntidadeOutput> Executar(ObterUfPorEntidadeInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
