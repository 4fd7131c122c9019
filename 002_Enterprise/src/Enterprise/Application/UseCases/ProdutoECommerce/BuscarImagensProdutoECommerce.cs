/*
 * Returns the images of one e-commerce product, sorted by their Ordem value. Executar first
 * confirms the product exists through the memoized lookup, and then _ObterNoBanco reads and
 * converts its image rows. A missing product yields error E000A, and any exception is turned into
 * an error result. The path only reads and opens no transaction.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class BuscarImagensProdutoECommerce
    {
        public ResultadoOperacao<BuscarImagemProdutosECommerceOutput> Executar(int idProdutoECommerce, EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<int> validacoes = _ExecutarValidacoes(idProdutoECommerce, dbContext);
                // The validation message is substituted into the %mensagem placeholder of error
                // E000A.
                return validacoes.DadosValidos
                ? _ObterNoBanco(idProdutoECommerce, dbContext)
                : new ResultadoOperacao<BuscarImagemProdutosECommerceOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                    }
                };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarImagemProdutosECommerceOutput>.Obter(ex);
            }
        }

        #region Métodos Memoizados
        private Func<(int idProdutoECommerce, EnterpriseDBContext dbContext), Models.ProdutoECommerce?> _ObterProdutoECommercePorId =
          new MemoizeOneArgument<(int idProdutoECommerce, EnterpriseDBContext dbContext), Models.ProdutoECommerce?>
              (input => input.dbContext.ProdutosECommerce.Where(x => x.Id == input.idProdutoECommerce).SingleOrDefault())
              .Memoize();

        #endregion Métodos Memoizados

        /// <summary>
        /// The failure message is passed as an already formatted string; for ID 42 it reads
        /// "Produto e-Commerce não encontrada para o ID (42) informado."
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int idProdutoECommerce, EnterpriseDBContext dbContext)
            => new PipelineValidacoes<int>(idProdutoECommerce)
                .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) != null,
                    $"Produto e-Commerce não encontrada para o ID ({idProdutoECommerce}) informado.")
                .Executar();

        public ResultadoOperacao<BuscarImagemProdutosECommerceOutput> _ObterNoBanco(int idProdutoECommerce, EnterpriseDBContext dbContext)
        {
            // Ascending Ordem sets the output order. A product with no images yields an empty
            // list, so on success Imagens is empty rather than null.
            var imagensProdutosECommerce = dbContext.ImagensProdutosECommerce.Where(x => x.ProdutoECommerceId == idProdutoECommerce).OrderBy(x => x.Ordem).ToList();

            List<ImagemProdutoECommerceOutput> listaImagens = new List<ImagemProdutoECommerceOutput>();

            imagensProdutosECommerce?.ForEach(imagem =>
            {
                // Each row is converted by a new converter instance and appended, which keeps the
                // sorted order.
                listaImagens.Add(new ConversorProdutoECommerceOutput().ConverterObjetoImagemProdutoEmImagemProdutoECommerceOutput(imagem));
            });

            return new ResultadoOperacao<BuscarImagemProdutosECommerceOutput>()
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarImagemProdutosECommerceOutput()
                {
                    Imagens = listaImagens
                }
            };
        }
    }

    /// <summary>
    /// Resultado holding this record is null when validation fails or an exception is caught.
    /// </summary>
    public record BuscarImagemProdutosECommerceOutput
    {
        public List<ImagemProdutoECommerceOutput>? Imagens { get; set; }
    }
}
