/*
 * Writes reserved and sold quantities onto existing promotion lot rows inside one transaction,
 * reporting the outcome as a ResultadoOperacao<bool>. Executar begins the transaction on the given
 * context, runs _AtualizarLista while building the success result, and commits only after that
 * returns. Any exception triggers Rollback and is turned into an error result by
 * ObterResultadoOperacaoParaExcecao. Each input record carries the lookup keys and the new
 * quantities.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.AjustaEst
{
    public class GravarAjusteLotePromocao
    {
        public ResultadoOperacao<bool> Executar(List<GravarLotePromocaoInput> input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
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

        private bool _AtualizarLista(List<GravarLotePromocaoInput> input, EnterpriseDBContext dbContext)
        {
            foreach (var item in input)
            {
                // A row is updated only when all four keys match. An item with no match is skipped
                // without error, and the method still returns true.
                var loteAtualizar = dbContext.LotesPromocoes.FirstOrDefault(p => p.Id == item.Oid && p.OidPromocao == item.OidPromocao && p.CodigoProduto == item.CodigoProduto && p.LoteInterno == item.LoteInterno);
                if (loteAtualizar != null)
                {
                    // The incoming quantities replace the stored values rather than being added to
                    // them.
                    loteAtualizar.QuantidadeReservada = item.QuantidadeReservada;
                    loteAtualizar.QuantidadeVendida = item.QuantidadeVendida;
                    // Each match is saved at once inside the transaction opened by Executar, so a
                    // failure on a later item reaches Rollback after earlier saves.
                    dbContext.SaveChanges();
                }
            }
            return true;
        }
    }

    public record GravarLotePromocaoInput
    {
        public int Oid { get; set; }
        public int OidPromocao { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        public decimal QuantidadeReservada { get; set; }
        public decimal QuantidadeVendida { get; set; }
    }
}
