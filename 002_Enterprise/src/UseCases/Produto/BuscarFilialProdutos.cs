/*
 * Returns the branch stock items (ItensFiliaisEstoque) for one product code. The flow matches the
 * other product searches: Executar validates that the product exists, then _ObterNoBanco loads the
 * rows and maps each one with ConversorFilialProdutoOutput. The converter also receives the same
 * dbContext. A failed validation yields an ERRO result with code E000A and a null Resultado, and a
 * caught exception is converted by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto {
    public class BuscarFilialProdutos {
        /// <summary>
        /// Both validation and the query run inside the try, so a database failure in either step
        /// still returns a result object rather than throwing to the caller.
        /// </summary>
        public ResultadoOperacao<BuscarFilialProdutosOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext) {
            try {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);

                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);
                else {
                    var resultado = new ResultadoOperacao<BuscarFilialProdutosOutput>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
                    // E000A wraps the pipeline's message, passed under the %mensagem key to
                    // ObterMensagemErro.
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
                return ObterResultadoOperacaoParaExcecao<BuscarFilialProdutosOutput>.Obter(Ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext) {
            // The rule passes only when all three conditions hold: the lookup result is not null,
            // its Status is SUCESSO, and its Resultado is true. Any other outcome produces the
            // not-found message, which embeds the code that was searched.
            var existenciaProduto = new ValidarExistenciaProduto().Executar(codigoProduto, dbContext);

            return new PipelineValidacoes<string>(codigoProduto)
                .Adicionar(_ => existenciaProduto is not null && existenciaProduto.Status == StatusOperacao.SUCESSO && existenciaProduto.Resultado,
                           $"Produto não encontrado para o codigo ({codigoProduto}) informado.")
                .Executar();
        }

        public ResultadoOperacao<BuscarFilialProdutosOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext) {
            ConversorFilialProdutoOutput conversor = new ConversorFilialProdutoOutput();
            // The whole filtered set is materialized before conversion. A product with no branch
            // rows gets an empty FilialProdutos list, not null.
            var listaFiliaisEstoque = dbContext.ItensFiliaisEstoque.Where(x => x.CodigoProduto == codigoProduto).ToList();
            List<ItemFilialEstoqueOutput> listaDtoFiliaisEstoque = new List<ItemFilialEstoqueOutput>();

            listaFiliaisEstoque?.ForEach(itens => {
                listaDtoFiliaisEstoque.Add(conversor.ConverterObjetoFilialProdutoEmFilialProdutoOutput(itens, dbContext));
            });

            return new ResultadoOperacao<BuscarFilialProdutosOutput>() {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarFilialProdutosOutput() {
                    FilialProdutos = listaDtoFiliaisEstoque
                }
            };
        }
    }

    public record BuscarFilialProdutosOutput {
        public List<ItemFilialEstoqueOutput>? FilialProdutos { get; set; }
    } // record
} // namespace
