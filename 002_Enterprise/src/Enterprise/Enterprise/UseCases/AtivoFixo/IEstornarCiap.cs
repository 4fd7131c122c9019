using Enterprise.DB.TransactionContext;
using Enterprise.DB.Enumeradores;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IEstornarCiap
	{
		ResultadoOperacao<EstornarCiap.Output> Executar(EstornarCiap.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD);
	}
}
