/*
 * Looks up the images of one product variation, checked against the product it should belong to.
 * Executar replaces a null filter with a default one and runs _ExecutarValidacoes. If validation
 * passes, _ObterNoBanco queries and converts the images. If it fails, an E000A error result is
 * built from the validation message. Both validation checks use the shared
 * _ObterSkuProdutoECommercePorId lookup, and any exception becomes an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using System.Linq.Expressions;
using Enterprise.Validacoes;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class BuscarImagensVariacao
    {
        public ResultadoOperacao<BuscarImagemSkusProdutosECommerceOutput> Executar(
            FiltroVariacaoInput filtros,
            EnterpriseDBContext dbContext)
        {
            try
            {
                // A null filter is replaced by a default instance so that validation and the query
                // get a non-null object; its ids then come from that default constructor.
                filtros = filtros ?? new FiltroVariacaoInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
                // The database is queried only when both checks pass; otherwise the result has a
                // null Resultado, status ERRO and code E000A, with the validation message put in
                // place of the %mensagem placeholder.
                return resultadoValidacao.DadosValidos
                        ? (_ObterNoBanco(filtros, dbContext))
                        : new ResultadoOperacao<BuscarImagemSkusProdutosECommerceOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar(
                                    "E000A",
                                    new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem }}
                                )
                            }
                        };
            }
            catch (Exception ex)
            {
                // An exception thrown during validation or the query is turned into an operation
                // result instead of propagating to the caller.
                return ObterResultadoOperacaoParaExcecao<BuscarImagemSkusProdutosECommerceOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(
            FiltroVariacaoInput filtro,
            EnterpriseDBContext dbContext)
        {
            // The variation id must match a SKU row, and that row's ProdutoECommerceId must equal
            // the requested product id; for example, variation 7 owned by product 3 fails when
            // IdProdutoECommerce is 4.
            return new PipelineValidacoes<int>(filtro.IdVariacao)
                .Adicionar(
                    (_) => _ObterSkuProdutoECommercePorId((filtro.IdVariacao, dbContext)) != null,
                    $"Variação de Produto e-Commerce não encontrada para o ID ({filtro.IdVariacao}) informado."
                )
                .Adicionar(
                    (_) => _ObterSkuProdutoECommercePorId((filtro.IdVariacao, dbContext)).ProdutoECommerceId == filtro.IdProdutoECommerce,
                    $"Variação Produto e-Commerce de ID [{filtro.IdVariacao}] não pertence ao produto [{filtro.IdProdutoECommerce}] informado."
                )
                .Executar();
        }

        public ResultadoOperacao<BuscarImagemSkusProdutosECommerceOutput> _ObterNoBanco(
            FiltroVariacaoInput filtro,
            EnterpriseDBContext dbContext)
        {
            // Images are sorted by Ordem so the output keeps the stored sequence; a variation with
            // no images yields an empty list that is still reported as success.
            var imagens = dbContext.ImagensSkusProdutosECommerce
                            .Where(x => x.SkuProdutoECommerceId == filtro.IdVariacao)
                            .OrderBy(x => x.Ordem)
                            .ToList();

            List<ImagemProdutoECommerceOutput> listaImagens = new List<ImagemProdutoECommerceOutput>();
            imagens?.ForEach(imagem =>
            {
                listaImagens.Add(
                new ConversorProdutoECommerceOutput().ConverterObjetoImagemSkuProdutoEmImagemProdutoECommerceOutput(imagem)
                );
            });

            return new ResultadoOperacao<BuscarImagemSkusProdutosECommerceOutput>
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarImagemSkusProdutosECommerceOutput
                {
                    Imagens = listaImagens
                }                
            };
        }

        /// <summary>
        /// SingleOrDefault gives null when no SKU has the id and throws if several do; the lookup
        /// is wrapped by MemoizeOneArgument, keyed on the id and context pair, and held per
        /// instance.
        /// </summary>
        private Func<(int IdVariacao, EnterpriseDBContext dbContext), SkuProdutoECommerce> _ObterSkuProdutoECommercePorId =
        new MemoizeOneArgument<(int IdVariacao, EnterpriseDBContext dbContext), SkuProdutoECommerce>(
            (input) => input.dbContext
            .SkusProdutosECommerce
            .Where(x => x.Id == input.IdVariacao)
            .SingleOrDefault()
        ).Memoize();
    }
}
