
/*
 * Contract that maps AtualizarPesquisaInput and a database context to AtualizarPesquisaOutput in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IAtualizarPesquisa
    {
        ResultadoOperacao<AtualizarPesquisaOutput> Executar(AtualizarPesquisaInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
