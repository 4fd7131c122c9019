/*
 * Runs the freight-by-weight grouping query and keeps the rows in a static list. Callers first
 * call Executar, which returns only the status, error and row count, and then fetch rows one at a
 * time with ObterItem.
 */
using Enterprise.DB;
using Enterprise.UseCases.AgrupamentoFrete;

namespace Enterprise.Fox.UseCases.AgrupamentoFrete
{
    public class ObterAgrupamentoFretePorPeso
    {
        /// <summary>
        /// Guarda a lista para evitar múltiplas chamadas ao banco
        /// </summary>
        private static List<AgrupamentoFretePorPesoOutputItem> ListaCache;

        public ResultadoOperacaoFox Executar(string condicoes, string ordenacao)
        {
            try
            {
                using var dbContext = new ObterDBContext().Obter();
                var resultado =  new Enterprise.UseCases.AgrupamentoFrete.ObterAgrupamentoFretePorPeso().Executar(condicoes, ordenacao, dbContext);

                if (resultado.Status == StatusOperacao.SUCESSO)
                {
                    // The list is static and shared by every instance; only a successful query
                    // replaces it, so after a failure ObterItem still serves the previous list.
                    ListaCache = resultado.Resultado.DadosAgrupamento;
                }

                return new ResultadoOperacaoFox
                {
                    Status = resultado.Status,
                    Erro = resultado.Erro,
                    Registros = resultado.Status == StatusOperacao.SUCESSO ? ListaCache?.Count ?? 0 : 0
                };
            }
            catch (Exception excpt)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(excpt);
            }
        }

        public AgrupamentoFretePorPesoOutputItem ObterItem(int id)
        {
            // Ids are 1-based: id 1 reads index 0, and with 3 cached rows id 4 falls outside the
            // list and the indexer throws.
            if(ListaCache != null)
                return ListaCache[id - 1];
            else
                return null;
        }
    }
}
