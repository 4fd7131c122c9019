/*
 * Lists the products registered as similar to a given product code, each with its short
 * description, sale price and first unit. Executar checks that the product exists through
 * ValidarExistenciaProduto, then _ObterNoBanco reads the ProdutosSimilares links and looks up each
 * linked product in Produtos. The result is a plain list rather than a wrapper record. A failed
 * check gives an E000A ERRO result, and exceptions become results through
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto {
    public class BuscarProdutoSimilar {
        public ResultadoOperacao<List<BuscarProdutoSimilarOutput>> Executar(string codigoProduto, EnterpriseDBContext dbContext) {
            try {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);

                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);
                else {
                    var resultado = new ResultadoOperacao<List<BuscarProdutoSimilarOutput>>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema() {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                            new Dictionary<string, string>() {
                                                { "%mensagem", validacoes.Mensagem }
                                            })
                    };

                    return resultado;
                }
            }
            catch (Exception Ex) {
                return ObterResultadoOperacaoParaExcecao<List<BuscarProdutoSimilarOutput>>.Obter(Ex);
            }
        }

        /// <summary>
        /// The rule's argument is ignored, and the check relies on the captured lookup result: it
        /// needs a non-null result, a SUCESSO status and a true Resultado.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext) {
            var existenciaProduto = new ValidarExistenciaProduto().Executar(codigoProduto, dbContext);

            return new PipelineValidacoes<string>(codigoProduto)
                .Adicionar(_ => existenciaProduto is not null && existenciaProduto.Status == StatusOperacao.SUCESSO && existenciaProduto.Resultado,
                           $"Produto não encontrado para o codigo ({codigoProduto}) informado.")
                .Executar();
        }

        public ResultadoOperacao<List<BuscarProdutoSimilarOutput>> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext) {
            // All similarity links for the code are loaded first. Each link is then resolved with
            // its own Produtos query in the loop below.
            var produtosSimilares = dbContext.ProdutosSimilares.Where(x => x.CodigoProduto == codigoProduto).ToList();
            var listaExibicao = new List<BuscarProdutoSimilarOutput>();

            // A link whose CodigoProdutoSimilar matches no product contributes nothing. For
            // example, with links to A and B where only A exists, the output holds one entry for
            // A.
            foreach (var produtos in produtosSimilares) {
                // The projection copies the link's two codes and the matched product's
                // DescricaoCurta, PrecoVenda and Unidade1. AddRange enumerates the query
                // immediately, so the captured loop variable still refers to the current link.
                listaExibicao.AddRange(dbContext.Produtos.Where(x => x.Codigo == produtos.CodigoProdutoSimilar).Select(x => new BuscarProdutoSimilarOutput() {
                    CodigoProduto = produtos.CodigoProduto,
                    CodigoProdutoSimilar = produtos.CodigoProdutoSimilar,
                    Descricao = x.DescricaoCurta,
                    Preco = x.PrecoVenda,
                    PrimeiraUnidade = x.Unidade1
                }));
            }

            // An existing product with no similarity links returns SUCESSO with an empty list,
            // which differs from the null Resultado on the validation error path.
            return new ResultadoOperacao<List<BuscarProdutoSimilarOutput>>() {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = listaExibicao
            };
        }
    }
} // namespace
