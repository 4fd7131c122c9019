
/*
 * Contract that maps BuscarBaseCalcComposicaoInput and a database context to
 * BuscarBaseCalcComposicaoOutput in ResultadoOperacao.
 */
namespace Enterprise.UseCases.CalcularPreco
{
    public interface IBuscarBaseCalcComposicao
    {
        ResultadoOperacao<BuscarBaseCalcComposicaoOutput> Executar(BuscarBaseCalcComposicaoInput dados,
                                                            EnterpriseDBContext dbContext);
    }
}
