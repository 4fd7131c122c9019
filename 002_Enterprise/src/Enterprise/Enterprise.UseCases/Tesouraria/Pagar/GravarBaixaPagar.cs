/*
 * Writes a payable settlement. The override hands the prepared AtoFinanceiro, context and
 * transaction unchanged to the generic GravarBaixa base, with the result typed as
 * BaixaContaAPagarOutput.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Exceptions;
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;

namespace Enterprise.UseCases.Tesouraria.Pagar
{
    public class GravarBaixaPagar : GravarBaixa<BaixaContaAPagarOutput>
    {
        public override ResultadoOperacao<BaixaContaAPagarOutput> Executar(AtoFinanceiro atoFinanceiroPreparadoParaGravar, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Persistence and transaction handling are whatever GravarBaixa does; this class never
            // commits by itself.
            return base.Executar(atoFinanceiroPreparadoParaGravar, dbContext, transactionContext);
        }
    }
}
