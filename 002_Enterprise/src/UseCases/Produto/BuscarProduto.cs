/*
 * Looks up a single product by code, loads its Complemento navigation with Include and converts it
 * with ConversorProdutoOutput. There is no existence validation: an unknown code returns SUCESSO
 * with Produto set to null, and an exception is converted by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto {
    public class BuscarProdutoPorCodigo {
        public ResultadoOperacao<BuscarProdutoOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext) {
            try {
                return _ObterNoBanco(codigoProduto, dbContext);
            }
            catch (Exception Ex) {
                return ObterResultadoOperacaoParaExcecao<BuscarProdutoOutput>.Obter(Ex);
            }
        }

        public ResultadoOperacao<BuscarProdutoOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext) {
            // SingleOrDefault throws when more than one product shares the code. The catch in
            // Executar turns that exception into the error result.
            var produto = dbContext.Produtos.Include(x => x.Complemento).Where(x => x.Codigo == codigoProduto).SingleOrDefault();

            return new ResultadoOperacao<BuscarProdutoOutput>() {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarProdutoOutput() {
                    Produto = produto is not null ? new ConversorProdutoOutput().ConverterObjetoProdutoEmProdutoOutput(produto, dbContext) : null
                }
            };
        }
    }

    public record BuscarProdutoOutput {
        public ProdutoOutput? Produto { get; set; }
    } // record
} // namespace
