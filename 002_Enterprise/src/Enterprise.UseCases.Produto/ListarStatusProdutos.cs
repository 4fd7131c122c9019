/*
 * Returns every StatusProduto row from the database inside a success ResultadoOperacao. Any
 * exception, including a database failure, is turned into an error result by
 * ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Produto
{
    public class ListarStatusProduto
    {
        public ResultadoOperacao<List<Models.StatusProduto>> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                List<Models.StatusProduto> result = _ContinuarAposValidacoes(dbContext);

                return new ResultadoOperacao<List<Models.StatusProduto>>
                {
                    Erro = null,
                    Status = StatusOperacao.SUCESSO,
                    Resultado = result
                };
            }
            catch (Exception ex)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<List<Models.StatusProduto>>.Obter(ex);
            }
        }

        public List<Models.StatusProduto> _ContinuarAposValidacoes(EnterpriseDBContext dbContext)
        {
            // There is no filter or ordering, so rows come back in whatever order the database
            // returns them.
            return dbContext.StatusProdutos.ToList();
        }
    }
}
