/*
 * Writes reserved and sold quantities onto existing promotion product rows inside one transaction,
 * reporting the outcome as a ResultadoOperacao<bool>. Executar begins the transaction, runs
 * _AtualizarLista while building the success result, and commits only after every item is
 * processed. Any exception triggers Rollback and becomes an error result through
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.AjustaEst
{
    public class GravarAjusteProdutoPromocao
    {
        public ResultadoOperacao<bool> Executar(List<GravarProdutoPromocaoInput> input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var result = new ResultadoOperacao<bool>()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _AtualizarLista(input, dbContext),
                    Erro = null
                };

                transactionContext.Commit();

                return result;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        private bool _AtualizarLista(List<GravarProdutoPromocaoInput> input, EnterpriseDBContext dbContext)
        {
            foreach (var item in input)
            {
                // A row matches on Oid, promotion and CodigoExterno1 against CodigoProduto, with
                // no lot key. An item without a match is skipped silently.
                var produtoAtualizar = dbContext.ProdutosPromocoes.FirstOrDefault(p => p.Oid == item.Oid && p.OidPromocao == item.OidPromocao && p.CodigoExterno1 == item.CodigoProduto);
                if (produtoAtualizar != null)
                {
                    // The stored quantities are overwritten, not incremented.
                    produtoAtualizar.QuantidadeReservada = item.QuantidadeReservada;
                    produtoAtualizar.QuantidadeVendida = item.QuantidadeVendida;
                    // Saves each change inside the open transaction, so an exception on a later
                    // item still reaches Rollback.
                    dbContext.SaveChanges();
                }
            }
            return true;
        }
    }

    public record GravarProdutoPromocaoInput
    {
        public int Oid { get; set; }
        public int OidPromocao { get; set; }
        public string CodigoProduto { get; set; }
        public decimal QuantidadeReservada { get; set; }
        public decimal QuantidadeVendida { get; set; }
    }
}
