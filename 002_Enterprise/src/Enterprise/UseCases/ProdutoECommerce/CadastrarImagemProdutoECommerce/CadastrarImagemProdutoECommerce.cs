/*
 * Adds an image to an e-commerce product inside a transaction. Executar opens the transaction and
 * runs the validation pipeline. Only if the pipeline passes does it call _ContinuarAposValidacoes,
 * which may shift existing positions through _RefazerOrdem and then saves the new row through
 * _IncluirImagemProduto. Validation failures come back as error E000A carrying the pipeline's
 * message. Any exception rolls the transaction back and is turned into an error result. Positions
 * (Ordem) are per product: a given position pushes the image already there, and those after it,
 * down by one, while an omitted position appends after the current highest.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class CadastrarImagemProdutoECommerce
    {
        /// <summary>
        /// Looks up the product by id through the given context and returns null when none matches.
        /// It is wrapped by MemoizeOneArgument, with the id and context tuple as its single
        /// argument.
        /// </summary>
        private Func<(int idProduto, EnterpriseDBContext dbContext), Models.ProdutoECommerce?> _ObterProdutoECommercePorId = new MemoizeOneArgument<(int idProduto, EnterpriseDBContext dbContext),
                                                                                                                                              Models.ProdutoECommerce?>
            (input => input.dbContext.ProdutosECommerce
                          .Where(x => x.Id == input.idProduto)
                          .SingleOrDefault()).Memoize();

        /// <summary>
        /// The caller supplies both contexts, and the transaction is opened here, so every write
        /// made by the later steps happens inside it. A null input is replaced with an empty one,
        /// which then fails the required-field rules instead of throwing.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemProdutoECommerceOutput> Executar(int idProdutoECommerce,
                                                                                 CadastrarImagemProdutoECommerceInput dados,
                                                                                 EnterpriseDBContext dbContext,
                                                                                 ITransactionContext transactionContext)
        {
            try
            {
                dados = dados ?? new CadastrarImagemProdutoECommerceInput();

                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<CadastrarImagemProdutoECommerceInput> validacoes = dados != null ? _ExecutarValidacoes(idProdutoECommerce, dados, dbContext) :
                                                                                                     new DadosInvalidosValidacao<CadastrarImagemProdutoECommerceInput>().ObterResutadoInvalidoInputDados();

                // On invalid input nothing has been written, so the result is built with code
                // E000A and the pipeline's message substituted for the %mensagem placeholder.
                var resultadoOperacao = validacoes.DadosValidos ? _ContinuarAposValidacoes(idProdutoECommerce, dados!, dbContext, transactionContext) :
                                                                  new ResultadoOperacao<CadastrarImagemProdutoECommerceOutput>()
                                                                  {
                                                                      Resultado = null,
                                                                      Status = StatusOperacao.ERRO,
                                                                      Erro = new ErroSistema
                                                                             {
                                                                                 CodigoErro = "E000A",
                                                                                 Mensagem = new ObterMensagemErro().Executar("E000A",
                                                                                                                             new Dictionary<string, string>()
                                                                                                                             {
                                                                                                                                 { "%mensagem", validacoes.Mensagem}
                                                                                                                             })
                                                                             }
                                                                  };
                // Commit runs on both branches; on the error branch it closes a transaction that
                // made no changes.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by a SaveChanges partway through reordering,
                // undoes every shift and insert made in this call before it is mapped to an error
                // result.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<CadastrarImagemProdutoECommerceOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The rules are: a positive product id, an existing product, a non-empty catalog URL,
        /// non-empty image bytes, an Ordem that is omitted or at least 1, and a catalog URL not
        /// already used by another image of the same product. The last rule takes a message factory
        /// instead of a fixed string.
        /// </summary>
        public ResultadoValidacao<CadastrarImagemProdutoECommerceInput> _ExecutarValidacoes(int idProdutoECommerce,
                                                                                            CadastrarImagemProdutoECommerceInput dados,
                                                                                            EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<CadastrarImagemProdutoECommerceInput>(dados).Adicionar(_ => idProdutoECommerce > 0,
                                                                                                 $"ID do Produto e-Commerce é obrigatório.")
                                                                                      .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) != null,
                                                                                                 $"Produto e-Commerce não encontrado para o ID ({idProdutoECommerce}) informado.")
                                                                                      .Adicionar(_ => !string.IsNullOrEmpty(dados.UrlImagemCatalogo),
                                                                                                 $"Url da imagem é obrigatória.")
                                                                                      .Adicionar(_ => dados.Imagem != null && dados.Imagem.Length > 0,
                                                                                                 $"Imagem não foi informada.")
                                                                                      .Adicionar(_ => !dados.Ordem.HasValue || dados.Ordem.Value > 0,
                                                                                                 $"A ordem deve ser maior que 0. Para inserir na última posição, omita a propriedade Ordem.")
                                                                                      .Adicionar(_ => dados.UrlImagemCatalogo != null && _ValidarUrlCatalogo(dados.UrlImagemCatalogo, idProdutoECommerce, dbContext),
                                                                                                 _ => "A Url Catálogo informada já existe para outra imagem do produto em questão.")
                                                                                      .Executar();
        }
        /// <summary>
        /// Returns true when no image of this product already has this exact catalog URL. The check
        /// is scoped per product, so the same URL may exist on other products.
        /// </summary>
        private bool _ValidarUrlCatalogo(string urlCatalogo, int idProdutoECommerce, EnterpriseDBContext dbContext)
        {
            var registros = dbContext.ImagensProdutosECommerce
                                      .Where(x => x.ProdutoECommerceId == idProdutoECommerce
                                          && x.UrlImagemCatalogo == urlCatalogo)
                                      ?.Count() ?? 0;
            //Valida se não existe nenhum outro registro
            return registros == 0;
        }
        /// <summary>
        /// Shifting must happen before the insert; otherwise the new row would be counted among the
        /// rows at or after the requested position and pushed down with them.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemProdutoECommerceOutput> _ContinuarAposValidacoes(int idProdutoECommerce,
                                                                                                 CadastrarImagemProdutoECommerceInput dados,
                                                                                                 EnterpriseDBContext dbContext,
                                                                                                 ITransactionContext transactionContext)
        {
            if (dados.Ordem != null)
            {
                if (dados.Ordem.Value > 0)
                {
                    _RefazerOrdem(dados.Ordem.Value, idProdutoECommerce, dbContext, transactionContext);
                }
            }
            // The entity is converted to the output contract after SaveChanges has run, so the
            // output reflects the saved row.
            ImagemProdutoEcommerce imagemProduto = _IncluirImagemProduto(idProdutoECommerce, dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarImagemProdutoECommerceOutput>()
                   {
                       Resultado = new CadastrarImagemProdutoECommerceOutput()
                                   {
                                       Imagem = new ConversorProdutoECommerceOutput().
                                                    ConverterObjetoImagemProdutoEmImagemProdutoECommerceOutput(imagemProduto)
                                   },
                       Erro = null,
                       Status = StatusOperacao.SUCESSO
                   };
        }

        /// <summary>
        /// Creates and saves the image row. A given Ordem is used as is; otherwise the next
        /// position after the product's highest is computed.
        /// </summary>
        public ImagemProdutoEcommerce _IncluirImagemProduto(int idProdutoECommerce,
                                                            CadastrarImagemProdutoECommerceInput dados,
                                                            EnterpriseDBContext dbContext,
                                                            ITransactionContext transactionContext)
        {
            Func<int> _ObterProximaOrdem = () =>
            {
                // DefaultIfEmpty makes Max return 0 for a product with no images, so its first
                // image gets position 1. With existing positions 1, 2 and 5, the new image gets 6.
                int maiorOrdem = dbContext.ImagensProdutosECommerce
                                           .Where(c => c.ProdutoECommerceId == idProdutoECommerce)
                                           .Select(c => c.Ordem)
                                           .DefaultIfEmpty()
                                           .Max();


                return maiorOrdem + 1;
            };

            ImagemProdutoEcommerce imagemProduto = new ImagemProdutoEcommerce
                                                   {
                                                       ProdutoECommerceId = idProdutoECommerce,
                                                       UrlImagemCatalogo = dados.UrlImagemCatalogo,
                                                       Imagem = dados.Imagem,
                                                       Ordem = dados.Ordem ?? _ObterProximaOrdem()
                                                   };


            dbContext.Add(imagemProduto);
            // The save runs inside the transaction opened by Executar, so the row only becomes
            // permanent when Executar commits.
            dbContext.SaveChanges();

            return imagemProduto;
        }

        /// <summary>
        /// Makes room at ordemAtual by moving every image of the product at or after it down one
        /// position, but only when an image actually occupies ordemAtual. Example: with positions
        /// 1, 2, 3 and a request for 2, the old 2 and 3 become 3 and 4, leaving 2 free. With
        /// positions 1 and 3 and a request for 2, nothing shifts. It always returns true.
        /// </summary>
        public bool _RefazerOrdem(int ordemAtual,
                                   int idProdutoECommerce,
                                   EnterpriseDBContext dbContext,
                                   ITransactionContext transactionContext)
        {
            List<ImagemProdutoEcommerce> listaImagens = dbContext.ImagensProdutosECommerce
                                                                  .Where(x => x.ProdutoECommerceId == idProdutoECommerce && x.Ordem >= ordemAtual)
                                                                  .OrderBy(x => x.Ordem)
                                                                  .ToList();
            // The list is sorted ascending, so its first element tells whether the requested slot
            // is taken.
            if (listaImagens.Count() > 0 && listaImagens[0].Ordem == ordemAtual)
            {
                listaImagens?.ForEach(imagem =>
                {
                    // Every listed image moves by exactly one, so relative order is kept and the
                    // only gap opened is at ordemAtual; each image is saved individually.
                    imagem.Ordem += 1;
                    dbContext.Update(imagem);
                    dbContext.SaveChanges();
                });
            }
            return true;
        }
    }
}
