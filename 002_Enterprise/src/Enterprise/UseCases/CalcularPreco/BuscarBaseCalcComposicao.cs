/*
 * Looks up the IPI base-calculation percentage of the composition item whose OidTipoPesquisa
 * matches the request, using only the list passed in. Unless an exception occurs the result is a
 * success, and it falls back to 1 whenever no usable value is found.
 */
using Enterprise.Oids;
using Enterprise.UseCases;
using Enterprise.Utils;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IBuscarBaseCalcComposicao
    {
        ResultadoOperacao<BuscarBaseCalcComposicaoOutput> Executar(BuscarBaseCalcComposicaoInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class BuscarBaseCalcComposicao : IBuscarBaseCalcComposicao
    {
        public ResultadoOperacao<BuscarBaseCalcComposicaoOutput> Executar(BuscarBaseCalcComposicaoInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // The first matching item wins; later items of the same type are never read.
                foreach (var item in dados.Composicoes)
                {
                    if (item.OidTipoPesquisa == dados.OidTipoPesquisa)
                    {
                        // A stored 0 is treated as unset and becomes 1, so 0 gives 1 while 0.8
                        // stays 0.8.
                        decimal percBaseCalcIpi = item.PercBaseCalcIpi == 0m ? 1m : item.PercBaseCalcIpi;
                        return new ResultadoOperacao<BuscarBaseCalcComposicaoOutput>
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = new BuscarBaseCalcComposicaoOutput { PercBaseCalcIpi = percBaseCalcIpi }
                        };
                    }
                }

                // não encontrou composição com esse tipo: retorna baseCalcIpi = 1
                return new ResultadoOperacao<BuscarBaseCalcComposicaoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new BuscarBaseCalcComposicaoOutput { PercBaseCalcIpi = 1m }
                };
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarBaseCalcComposicaoOutput>.Obter(excecao);
            }
        }
    }

}
