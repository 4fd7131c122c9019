/*
 * Contract with three optional arguments: dryRun defaults to false, obterProximoOid to null and
 * persistir to true. A plain call therefore passes only dados and the two contexts.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ETL.Contratos;
using System;

namespace Enterprise.UseCases.ETL
{
    public interface ICadastrarEnderecoETL
    {
        ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput> Executar(
            CadastrarEnderecoETLInput dados,
            EnterpriseDBContext dBContext,
            ITransactionContext transactionContext,
            bool dryRun = false,
            Func<int> obterProximoOid = null,
            bool persistir = true);
    }
}
