/*
 * Contract that receives an ICadastrarEnderecoETL on each call and a dryRun flag defaulting to
 * false. It exposes neither obterProximoOid nor persistir from ICadastrarEnderecoETL.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ETL.Contratos;

#nullable disable

namespace Enterprise.UseCases.ETL
{
    public interface ICadastrarPessoaETL
	{
		ResultadoOperacao<CadastrarPessoaETLOutput> Executar(
			CadastrarPessoaETLInput dados,
			EnterpriseDBContext dBContext,
            ICadastrarEnderecoETL cadastrarEndereco,
            ITransactionContext transactionContext,
			bool dryRun = false);
	}
}
