using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;

namespace Enterprise.UseCases.Tesouraria.Receber
{
    public class GravarBaixaReceber : GravarBaixa<BaixaContaAReceberOutput>
    {
        public override ResultadoOperacao<BaixaContaAReceberOutput> Executar(AtoFinanceiro atoFinanceiroPreparadoParaGravar, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            return base.Executar(atoFinanceiroPreparadoParaGravar, dbContext, transactionContext);
        }
    }
}
