/*
 * Replaces the Valor of one composition item, chosen by OidTipoPesquisa, and returns the whole
 * composition list with that change. Nothing is read from or written to the database.
 */
using Enterprise.Utils;
using Enterprise.UseCases;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IAlterarComposicao
    {
        ResultadoOperacao<AlterarComposicaoOutput> Executar(AlterarComposicaoInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class AlterarComposicao : IAlterarComposicao
    {
        public ResultadoOperacao<AlterarComposicaoOutput> Executar(AlterarComposicaoInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                var output = new AlterarComposicaoOutput();

                // The new List holds the same item objects as dados.Composicoes, so setting Valor
                // below also changes the item seen through the input.
                var listaComposicoes = new List<ItemComposicao>(dados.Composicoes);

                // Find returns the first match, so when OidTipoPesquisa values repeat only the
                // earliest item is updated; no match returns an error result and leaves the list
                // unchanged.
                var comp = listaComposicoes.Find(x => x.OidTipoPesquisa == dados.OidTipoPesquisa);

                if (comp == null)
                {
                    return new ResultadoOperacao<AlterarComposicaoOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema { CodigoErro = "E0000", Mensagem = $"Composição com OidTipoPesquisa {dados.OidTipoPesquisa} não encontrada." }
                    };
                }

                comp.Valor = dados.Valor;

                output.Composicoes = listaComposicoes;

                return new ResultadoOperacao<AlterarComposicaoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = output
                };
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<AlterarComposicaoOutput>.Obter(excecao);
            }
        }
    }

}
