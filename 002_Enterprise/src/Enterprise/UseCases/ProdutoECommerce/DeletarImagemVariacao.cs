/*
 * Deletes one image attached to a SKU of an e-commerce product, then renumbers that SKU's
 * remaining images. Before deleting, it confirms that the SKU exists, that it belongs to the given
 * product and that it owns the image. Executar wraps validation, removal and renumbering in one
 * transaction. It commits after _ContinuarAposValidacoes returns and rolls back on any exception.
 * A null input is not replaced: it throws as soon as the first message string is built, and the
 * catch block turns that into an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class DeletarImagemVariacao
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarImagemVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction begins before validation, so the SKU and image lookups share it
                // with the later writes.
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacoes = _ExecutarValidacoes(dados, dbContext);

                if (!resultadoValidacoes.DadosValidos)
                {
                    // A failed check yields E000A with the pipeline's message substituted for
                    // %mensagem, and no Resultado.
                    return new ResultadoOperacao<GenericDeletarOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };
                }

                // Commit is reached only after the removal and the renumbering both return.
                var resultadoOperacao = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception exception)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(exception);
            }
        }

        public ResultadoValidacao<DeletarImagemVariacaoInput> _ExecutarValidacoes(DeletarImagemVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            // The checks run in order: the SKU exists, its ProdutoECommerceId equals the product
            // id in the input, and an image with dados.Id is attached to that SKU. The image is
            // matched against the SKU id, not the product id.
            return new PipelineValidacoes<DeletarImagemVariacaoInput>(dados)
                .Adicionar(_ => _ObterSkuProdutoECommercePorId((dados.SkuProdutoECommerceId, dbContext)) != null, $"Variação de Produto e-Commerce não encontrada para o ID ({dados.SkuProdutoECommerceId}) informado.")
                .Adicionar(_ => _ObterSkuProdutoECommercePorId((dados.SkuProdutoECommerceId, dbContext)).ProdutoECommerceId == dados.ProdutoECommerceId, $"Variação Produto e-Commerce [{dados.SkuProdutoECommerceId}] não pertence ao produto [{dados.ProdutoECommerceId}] informado.")
                .Adicionar(_ => _ObterImagem((dados.SkuProdutoECommerceId, dados.Id, dbContext)) != null, _ => $"Imagem de Id [{dados.Id}] não encontrada para a variação de produto [{dados.SkuProdutoECommerceId}].")
                .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarImagemVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // This uses the same tuple as the third validation, so it targets the image that
            // passed that check.
            var imagemExcluir = _ObterImagem((dados.SkuProdutoECommerceId, dados.Id, dbContext));
            var ordemImagemExcluir = imagemExcluir.Ordem;

            if (imagemExcluir != null)
            {
                dbContext.Remove(imagemExcluir);
                dbContext.SaveChanges();
            }

            _RefazerOrdem(ordemImagemExcluir, dados, dbContext);

            return new ResultadoOperacao<GenericDeletarOutput>
            {
                Resultado = new GenericDeletarOutput { Excluido = true },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Renumbers the SKU's images that were ordered after the deleted one, starting at the
        /// freed position. Example: with orders 1 to 5 and position 3 removed, the images at 4 and
        /// 5 become 3 and 4. Images of other SKUs are not touched.
        /// </summary>
        public bool _RefazerOrdem(int? ordemAtual, DeletarImagemVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            var imagens = dbContext.ImagensSkusProdutosECommerce
                    .Where(x => x.SkuProdutoECommerceId == dados.SkuProdutoECommerceId && x.Ordem > ordemAtual)
                    .OrderBy(x => x.Ordem)
                    .ToList();

            int ordem = ordemAtual ?? 1;

            imagens?.ForEach(imagem =>
            {
                imagem.Ordem = ordem;
                dbContext.Update(imagem);
                // Each SKU image is saved one at a time within the open transaction.
                dbContext.SaveChanges();

                ordem++;
            });

            return true;
        }

        /// <summary>
        /// The lookup is keyed by SKU id and image id together with the context. SingleOrDefault
        /// returns null when that pair matches nothing.
        /// </summary>
        private Func<(int SkuProdutoECommercerId, int IdSkuFotoProdutoECommerce, EnterpriseDBContext dbContext), ImagemSkuProdutoEcommerce> _ObterImagem = new MemoizeOneArgument<(int SkuProdutoECommercerId, int IdSkuFotoProdutoECommerce, EnterpriseDBContext dbContext), ImagemSkuProdutoEcommerce>(input =>
            input.dbContext.ImagensSkusProdutosECommerce
            .Where(x => x.SkuProdutoECommerceId == input.SkuProdutoECommercerId && x.Id == input.IdSkuFotoProdutoECommerce).SingleOrDefault()
        ).Memoize();

        /// <summary>
        /// Validation calls this twice with the same tuple: once to check that the SKU exists and
        /// once to check which product it belongs to.
        /// </summary>
        private Func<(int Id, EnterpriseDBContext dbContext), SkuProdutoECommerce> _ObterSkuProdutoECommercePorId = new MemoizeOneArgument<(int Id, EnterpriseDBContext dbContext), SkuProdutoECommerce>(input =>
            input.dbContext.SkusProdutosECommerce
            .Where(x => x.Id == input.Id).SingleOrDefault()
        ).Memoize();
    }
}
