
/*
 * Contract for AdicionarItensFilaReprocessamento that receives IObterDataHoraBD but, unlike
 * IDispensarReprocessamento, no transaction context.
 */
namespace Enterprise.UseCases.CustoMedio
{
    public interface IAdicionarItensFilaReprocessamento
    {
        ResultadoOperacao<AdicionarItensFilaReprocessamento.Output> Executar(AdicionarItensFilaReprocessamento.Input input,
                                                                        EnterpriseDBContext dbContext,
                                                                        IObterDataHoraBD obterDataHoraBD);
    }
}
