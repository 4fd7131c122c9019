/*
 * Returns the PercentualEquivalente of the first composition item whose OidTipoPesquisa matches
 * the requested type, reading only the list in the input.
 */
using Enterprise.Utils;
using Enterprise.UseCases;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IBuscarPercentualComposicaoValor
    {
        ResultadoOperacao<BuscarPercentualComposicaoValorOutput> Executar(BuscarPercentualComposicaoValorInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class BuscarPercentualComposicaoValor : IBuscarPercentualComposicaoValor
    {
        public ResultadoOperacao<BuscarPercentualComposicaoValorOutput> Executar(BuscarPercentualComposicaoValorInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // The scan stops at the first match, so repeated types resolve to the earliest
                // item. A stored zero is returned as it is, unlike the base-calculation lookup,
                // which turns zero into 1.
                foreach (var item in dados.Composicoes)
                {
                    if (item.OidTipoPesquisa == dados.OidTipoPesquisa)
                    {
                        return new ResultadoOperacao<BuscarPercentualComposicaoValorOutput>
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = new BuscarPercentualComposicaoValorOutput { Percentual = item.PercentualEquivalente }
                        };
                    }
                }

                // A missing type is not an error: the result is a success with Percentual 0, so
                // callers cannot tell a missing type from a stored zero.
                return new ResultadoOperacao<BuscarPercentualComposicaoValorOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new BuscarPercentualComposicaoValorOutput { Percentual = 0m }
                };
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarPercentualComposicaoValorOutput>.Obter(excecao);
            }
        }
    }

}
