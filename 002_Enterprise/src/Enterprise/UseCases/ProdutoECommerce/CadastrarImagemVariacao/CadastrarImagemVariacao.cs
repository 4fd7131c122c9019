/*
 * Adds an image to a product variation (SKU) inside a transaction, following the same flow as the
 * product image upload but scoped to the SKU. Executar replaces null inputs, opens the transaction
 * and validates the filter and image data. On success it calls _ContinuarAposValidacoes, which
 * first shifts colliding positions with _RefazerOrdem and then saves the new row with
 * _IncluirImagemProduto. Validation failures return error E000A with the pipeline message, and
 * exceptions roll back and are mapped to an error result. Positions and catalog URL uniqueness are
 * counted among the images of one SKU only.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class CadastrarImagemVariacao
    {
        /// <summary>
        /// Fetches the SKU by id and returns null when it is absent. It is wrapped by
        /// MemoizeOneArgument on the id and context tuple, and two validation rules call it with
        /// the same arguments.
        /// </summary>
        private Func<(int idSku, EnterpriseDBContext dbContext), SkuProdutoECommerce?> _ObterSkuProdutoECommercePorId = new MemoizeOneArgument<(int idSku, EnterpriseDBContext dbContext),
                                                                                                                                              SkuProdutoECommerce?>
            (input => input.dbContext.SkusProdutosECommerce
                          .Where(x => x.Id == input.idSku)
                          .SingleOrDefault()).Memoize();

        /// <summary>
        /// filtro supplies the variation id and the product id it must belong to. The image is
        /// attached to the variation only; the product id is used just for the ownership check.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemSkuProdutoECommerceOutput> Executar(FiltroVariacaoInput filtro,
                                                                                    CadastrarImagemProdutoECommerceInput dados,
                                                                                    EnterpriseDBContext dbContext,
                                                                                    ITransactionContext transactionContext)
        {
            try
            {
                // Null filter and data are replaced with empty instances, so the validation rules
                // report what is missing instead of a null reference being hit.
                filtro = filtro ?? new FiltroVariacaoInput();
                dados = dados ?? new CadastrarImagemProdutoECommerceInput();

                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<CadastrarImagemProdutoECommerceInput> validacoes = dados != null ? _ExecutarValidacoes(filtro, dados, dbContext) :
                                                                                                      new DadosInvalidosValidacao<CadastrarImagemProdutoECommerceInput>().ObterResutadoInvalidoInputDados();

                // Only the variation id is passed on, so from here on every query and insert is
                // keyed by the SKU.
                var resultadoOperacao = validacoes.DadosValidos ? _ContinuarAposValidacoes(filtro.IdVariacao, dados!, dbContext, transactionContext) :
                                                                  new ResultadoOperacao<CadastrarImagemSkuProdutoECommerceOutput>()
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
                // Commits on both the success branch and the validation-error branch; the error
                // branch has written nothing.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // The rollback also undoes any positions already shifted by _RefazerOrdem if a
                // later save fails.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<CadastrarImagemSkuProdutoECommerceOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The rules, in order, are: a positive variation id, an existing SKU, the SKU belonging to
        /// filtro.IdProdutoECommerce, a non-empty catalog URL, non-empty image bytes, an Ordem that
        /// is omitted or at least 1, and a catalog URL unused by other images of this SKU. Example:
        /// SKU 7 owned by product 3, with a filter naming product 4, fails with the ownership
        /// message.
        /// </summary>
        public ResultadoValidacao<CadastrarImagemProdutoECommerceInput> _ExecutarValidacoes(FiltroVariacaoInput filtro,
                                                                                            CadastrarImagemProdutoECommerceInput dados,
                                                                                            EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<CadastrarImagemProdutoECommerceInput>(dados).Adicionar(_ => filtro.IdVariacao > 0,
                                                                                                 $"ID da Variação Produto e-Commerce é obrigatória.")
                                                                                      .Adicionar(_ => _ObterSkuProdutoECommercePorId((filtro.IdVariacao, dbContext)) != null,
                                                                                                 $"Variação Produto e-Commerce não encontrado para o ID ({filtro.IdVariacao}) informado.")
                                                                                      .Adicionar(_ => _ObterSkuProdutoECommercePorId((filtro.IdVariacao, dbContext))!.ProdutoECommerceId == filtro.IdProdutoECommerce,
                                                                                                 $"Variação Produto e-Commerce [{filtro.IdVariacao}] não pertence ao produto [{filtro.IdProdutoECommerce}] informado.")
                                                                                      .Adicionar(_ => !string.IsNullOrEmpty(dados.UrlImagemCatalogo),
                                                                                                 $"Url da imagem é obrigatória.")
                                                                                      .Adicionar(_ => dados.Imagem != null && dados.Imagem.Length > 0,
                                                                                                 $"Imagem não foi informada.")
                                                                                      .Adicionar(_ => !dados.Ordem.HasValue || dados.Ordem.Value > 0,
                                                                                                 $"A ordem deve ser maior que 0. Para inserir na última posição, omita a propriedade Ordem.")
                                                                                      .Adicionar(_ => dados.UrlImagemCatalogo != null && _ValidarUrlCatalogo(dados.UrlImagemCatalogo, filtro.IdVariacao, dbContext),
                                                                                                 _ => "A Url Catálogo informada já existe para outra imagem da variação do produto em questão.")
                                                                                      .Executar();
        }
        /// <summary>
        /// Counts images of this SKU that have the same catalog URL; zero means the URL is free.
        /// Images of the parent product or of other SKUs are not considered.
        /// </summary>
        private bool _ValidarUrlCatalogo(string urlCatalogo, int idSkuProduto, EnterpriseDBContext dbContext)
        {
            var registros = dbContext.ImagensSkusProdutosECommerce
                                      .Where(x => x.SkuProdutoECommerceId == idSkuProduto
                                          && x.UrlImagemCatalogo == urlCatalogo)
                                      ?.Count() ?? 0;
            //Valida se não existe nenhum outro registro
            return registros == 0;
        }
        /// <summary>
        /// Reordering comes before the insert. If the new row were saved first at the requested
        /// position, _RefazerOrdem would find it in its list and move it along with the old images.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemSkuProdutoECommerceOutput> _ContinuarAposValidacoes(int idSkuProduto,
                                                                                                 CadastrarImagemProdutoECommerceInput dados,
                                                                                                 EnterpriseDBContext dbContext,
                                                                                                 ITransactionContext transactionContext)
        {
            if (dados.Ordem != null)
            {
                if (dados.Ordem.Value > 0)
                {
                    _RefazerOrdem(dados.Ordem.Value, idSkuProduto, dbContext, transactionContext);
                }
            }
            // The saved entity goes through the SKU-specific converter, which produces the same
            // ImagemProdutoECommerceOutput shape used for product images.
            ImagemSkuProdutoEcommerce imagemProduto = _IncluirImagemProduto(idSkuProduto, dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarImagemSkuProdutoECommerceOutput>()
                   {
                       Resultado = new CadastrarImagemSkuProdutoECommerceOutput()
                                   {
                                       Imagem = new ConversorProdutoECommerceOutput().
                                                    ConverterObjetoImagemSkuProdutoEmImagemProdutoECommerceOutput(imagemProduto)
                                   },
                       Erro = null,
                       Status = StatusOperacao.SUCESSO
                   };
        }

        /// <summary>
        /// Builds the SKU image row from the input. When Ordem is omitted, the position goes after
        /// the SKU's current highest.
        /// </summary>
        public ImagemSkuProdutoEcommerce _IncluirImagemProduto(int idSkuProduto,
                                                            CadastrarImagemProdutoECommerceInput dados,
                                                            EnterpriseDBContext dbContext,
                                                            ITransactionContext transactionContext)
        {
            Func<int> _ObterProximaOrdem = () =>
            {
                // Max over an empty sequence of int would throw, so DefaultIfEmpty supplies 0 and
                // a SKU's first image gets 1. With existing positions 2 and 4, the next is 5, and
                // the gap at 3 stays.
                int maiorOrdem = dbContext.ImagensSkusProdutosECommerce
                                           .Where(c => c.SkuProdutoECommerceId == idSkuProduto)
                                           .Select(c => c.Ordem)
                                           .DefaultIfEmpty()
                                           .Max();


                return maiorOrdem + 1;
            };

            ImagemSkuProdutoEcommerce imagemProduto = new ImagemSkuProdutoEcommerce
                                                      {
                                                          SkuProdutoECommerceId = idSkuProduto,
                                                          UrlImagemCatalogo = dados.UrlImagemCatalogo,
                                                          Imagem = dados.Imagem,
                                                          Ordem = dados.Ordem ?? _ObterProximaOrdem()
                                                      };


            // Add and SaveChanges run inside the transaction opened by Executar, so the row is
            // only permanent once Commit runs.
            dbContext.Add(imagemProduto);
            dbContext.SaveChanges();

            return imagemProduto;
        }

        /// <summary>
        /// Opens slot ordemAtual among the SKU's images by adding one to each image at or after it,
        /// but only when an image sits exactly at ordemAtual. Example: with positions 1, 2, 4 and a
        /// request for 2, the 2 moves to 3 and the 4 to 5. A request for 3 finds the first
        /// candidate at 4, so nothing moves. It always returns true, and _ContinuarAposValidacoes
        /// does not read the result.
        /// </summary>
        public bool _RefazerOrdem(int ordemAtual,
                                   int idVariacao,
                                   EnterpriseDBContext dbContext,
                                   ITransactionContext transactionContext)
        {
            List<ImagemSkuProdutoEcommerce> listaImagens = dbContext.ImagensSkusProdutosECommerce
                                                                  .Where(x => x.SkuProdutoECommerceId == idVariacao && x.Ordem >= ordemAtual)
                                                                  .OrderBy(x => x.Ordem)
                                                                  .ToList();
            // The list is sorted ascending, so checking only the first element is enough to detect
            // a collision.
            if (listaImagens.Count() > 0 && listaImagens[0].Ordem == ordemAtual)
            {
                listaImagens?.ForEach(imagem =>
                {
                    // Each shifted image is saved on its own. If a save fails partway, the
                    // rollback in Executar undoes the earlier shifts.
                    imagem.Ordem += 1;
                    dbContext.Update(imagem);
                    dbContext.SaveChanges();
                });
            }
            return true;
        }
    }
}
