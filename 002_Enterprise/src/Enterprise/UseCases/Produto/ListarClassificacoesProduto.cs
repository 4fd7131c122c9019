/*
 * Looks up product classifications whose code or description starts with a given text and returns
 * them, ordered by code, as trimmed output records wrapped in a ResultadoOperacao. Executar
 * normalises the input and turns any exception into a result through
 * ObterResultadoOperacaoParaExcecao. _ObterClassificacoesProduto runs the query and builds the
 * success result, and _MontarListaClassificacoesProdutoOutput maps each entity to a
 * ClassificacaoProdutoOutput.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.Extensions.Configuration;


namespace Enterprise.UseCases.Produto
{
    public class ListarClassificacoesProduto
    {
        public ResultadoOperacao<ListarClassificacoesProdutoOutput> Executar(string codigoNome, EnterpriseDBContext dbContext)
        {
            try
            {
                // Only null is replaced by an empty prefix, and whitespace is kept as typed, so "
                // " matches only values that start with a space. An empty prefix matches every
                // row, because any string starts with the empty string.
                codigoNome = codigoNome ?? string.Empty;

                return _ObterClassificacoesProduto(codigoNome, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarClassificacoesProdutoOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<ListarClassificacoesProdutoOutput> _ObterClassificacoesProduto(string codigoNome, EnterpriseDBContext dbContext)
        {
            // Filtering and ordering use the stored, untrimmed values of Classificacao and
            // DescricaoClassificacao; trimming happens only later, when mapping to output.
            List<ClassificacaoProduto>? classificacoes = dbContext.ClassificacoesProdutos.Where(x => x.Classificacao.StartsWith(codigoNome) || x.DescricaoClassificacao.StartsWith(codigoNome))
                                                                                         .OrderBy(x => x.Classificacao).ToList();

            return new ResultadoOperacao<ListarClassificacoesProdutoOutput>()
            {
                Resultado = new ListarClassificacoesProdutoOutput { Classificacoes = _MontarListaClassificacoesProdutoOutput(classificacoes) },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private List<ClassificacaoProdutoOutput> _MontarListaClassificacoesProdutoOutput(List<ClassificacaoProduto>? classificacoes)
        {
            List<ClassificacaoProdutoOutput> listaFornecedores = new List<ClassificacaoProdutoOutput>();

            // With a null or empty list the loop adds nothing, and an empty list is returned.
            classificacoes?.ForEach(classificacao =>
            {
                ClassificacaoProdutoOutput novaClassificacaoProdutoOutput = new()
                {
                    Id = classificacao.ID,
                    Codigo = classificacao.Classificacao.Trim(),
                    Nome = classificacao.DescricaoClassificacao.Trim(),
                    EhAnalitico = classificacao.Analitico
                };

                listaFornecedores.Add(novaClassificacaoProdutoOutput);
            });


            return listaFornecedores;
        }
    }
}
