/*
 * Returns the raw Valor of the composition item that matches a type Oid, wrapping the result of
 * _BuscarValor in a success result; exceptions go through the shared error helper.
 */
using System.Diagnostics.CodeAnalysis;
using Enterprise.UseCases;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IBuscarValorComposicao
    {
        ResultadoOperacao<BuscarValorComposicaoOutput> Executar(BuscarValorComposicaoInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class BuscarValorComposicao : IBuscarValorComposicao
    {
        public ResultadoOperacao<BuscarValorComposicaoOutput> Executar(BuscarValorComposicaoInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                return new ResultadoOperacao<BuscarValorComposicaoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new BuscarValorComposicaoOutput
                    {
                        Valor = _BuscarValor(dados.Composicoes, dados.OidTipoPesquisa)
                    }
                };
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarValorComposicaoOutput>.Obter(excecao);
            }
        }

        [SuppressMessage("", "S3267")]
        internal static decimal _BuscarValor(List<ItemComposicao> composicoes, int oidTipoPesquisa)
        {
            foreach (var item in composicoes)
            {
                if (item.OidTipoPesquisa == oidTipoPesquisa)
                {
                    return item.Valor;
                }
            }
            return 0m;
        }
    }
}
