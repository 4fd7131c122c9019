/*
 * Returns the value of the composition item that matches a type Oid. It picks either the item's
 * calculated value or its raw Valor, depending on the calculation kind and on the size of the
 * requested Oid.
 */
using Enterprise.Oids;
using Enterprise.UseCases;
using TipoCalculoPesquisa = Enterprise.Oids.Oid.Categoria.TipoPesquisa.TipoCalculo;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IBuscarValorComposicaoPercentual
    {
        ResultadoOperacao<BuscarValorComposicaoPercentualOutput> Executar(BuscarValorComposicaoPercentualInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class BuscarValorComposicaoPercentual : IBuscarValorComposicaoPercentual
    {
        public ResultadoOperacao<BuscarValorComposicaoPercentualOutput> Executar(BuscarValorComposicaoPercentualInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                return new ResultadoOperacao<BuscarValorComposicaoPercentualOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new BuscarValorComposicaoPercentualOutput
                    {
                        Valor = _BuscarValor(dados.Composicoes, dados.OidTipoPesquisa)
                    }
                };
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarValorComposicaoPercentualOutput>.Obter(excecao);
            }
        }

        internal static decimal _BuscarValor(List<ItemComposicao> composicoes, int oidTipoPesquisa)
        {
            foreach (var item in composicoes)
            {
                if (item.OidTipoPesquisa == oidTipoPesquisa)
                {
                    // Either condition picks ValorCalculado. A type Oid below 100000 always does,
                    // whatever OidCalculo holds, while an Oid of 100000 or more does only when
                    // OidCalculo is PERCENTUAL. For Oid 50 the calculated value is returned; for
                    // Oid 100001 with a non-percentual calculation, Valor is returned.
                    if (item.OidCalculo == TipoCalculoPesquisa.PERCENTUAL || oidTipoPesquisa < 100000)
                    {
                        return item.ValorCalculado;
                    }
                    return item.Valor;
                }
            }
            // No matching item gives 0.
            return 0m;
        }
    }

}
