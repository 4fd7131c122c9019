/*
 * Lists discount coupons a page at a time, ordered by ValidadeInicial from newest to oldest, and
 * wraps that page in a ResultadoOperacao. A successful run sets Status to SUCESSO and clears Erro.
 * Any exception thrown while querying is turned into a result by ObterResultadoOperacaoParaExcecao
 * instead of being rethrown.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.CupomDesconto;
public class ListarTodosOsCupons
{
    public ResultadoOperacao<ListarTodosOsCuponsOutput> Executar(int tamanhoPagina, int numeroPagina, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoOperacoes = new ResultadoOperacao<ListarTodosOsCuponsOutput>();

            var output = new ListarTodosOsCuponsOutput
            {
                Cupons = dbContext.CuponsDesconto.OrderByDescending(x => x.ValidadeInicial).GetPaged(numeroPagina, tamanhoPagina),
            };

            resultadoOperacoes.Erro = null;
            resultadoOperacoes.Resultado = output;
            resultadoOperacoes.Status = StatusOperacao.SUCESSO;

            return resultadoOperacoes;
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<ListarTodosOsCuponsOutput>.Obter(ex);
        }
    }
}
