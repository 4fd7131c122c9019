/*
 * Deletes one image of an e-commerce product and closes the gap it leaves in that product's image
 * order, all inside one transaction. Executar opens the transaction and runs _ExecutarValidacoes.
 * Only when both checks pass does it call _ContinuarAposValidacoes, which removes the image and
 * then calls _RefazerOrdem to renumber the images that followed it. A failed check comes back as
 * an E000A error result. Any exception rolls the transaction back and is turned into a result by
 * ObterResultadoOperacaoParaExcecao.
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
    public class DeletarImagemProdutoECommerce
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarImagemProdutoECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null input is replaced by an empty one, so the validations run against its
                // default ids instead of dereferencing null.
                dados = dados ?? new DeletarImagemProdutoECommerceInput();

                // The transaction is opened before validating, so the lookups made by the checks
                // share it with the later removal and updates.
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacoes = _ExecutarValidacoes(dados, dbContext);

                if (!resultadoValidacoes.DadosValidos)
                {
                    // The pipeline's message is placed into the E000A text through the %mensagem
                    // placeholder, and Resultado stays null on this path.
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

                var resultadoOperacao = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                // Commit runs only after the removal and every renumbering SaveChanges have
                // returned. If one of them throws, the catch block rolls back all of them.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception exception)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(exception);
            }
        }

        public ResultadoValidacao<DeletarImagemProdutoECommerceInput> _ExecutarValidacoes(DeletarImagemProdutoECommerceInput dados, EnterpriseDBContext dbContext)
        {
            // The image is matched on both the product id and the image id, so an image id that
            // belongs to a different product fails the second check.
            return new PipelineValidacoes<DeletarImagemProdutoECommerceInput>(dados)
                .Adicionar(_ => _ObterProdutoECommercePorId((dados.ProdutoECommerceId, dbContext)) != null, $"Produto e-Commerce não encontrada para o ID ({dados.ProdutoECommerceId}) informado.")
                .Adicionar(_ => _ObterImagem((dados.ProdutoECommerceId, dados.Id, dbContext)) != null, _ => $"Imagem de Id [{dados.Id}] não encontrada para o produto [{dados.ProdutoECommerceId}].")
                .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarImagemProdutoECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // This passes the same tuple as the second validation, so it fetches the image that
            // passed that check.
            var imagemExcluir = _ObterImagem((dados.ProdutoECommerceId, dados.Id, dbContext));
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
        /// Moves every image of the product that was placed after the deleted one down by one
        /// position. Example: with orders 1, 2, 3 and 4, deleting the image at 2 loads the images
        /// at 3 and 4, sorted, and rewrites them as 2 and 3. It returns true whenever it does not
        /// throw.
        /// </summary>
        public bool _RefazerOrdem(int? ordemAtual, DeletarImagemProdutoECommerceInput dados, EnterpriseDBContext dbContext)
        {
            var imagens = dbContext.ImagensProdutosECommerce
                    .Where(x => x.ProdutoECommerceId == dados.ProdutoECommerceId && x.Ordem > ordemAtual)
                    .OrderBy(x => x.Ordem)
                    .ToList();

            int ordem = ordemAtual ?? 1;

            imagens?.ForEach(imagem =>
            {
                imagem.Ordem = ordem;
                dbContext.Update(imagem);
                // Each image is saved separately, and every save runs within the transaction
                // opened in Executar.
                dbContext.SaveChanges();

                ordem++;
            });

            return true;
        }
        /// <summary>
        /// The wrapper takes one argument, so both ids and the context travel as a single tuple.
        /// SingleOrDefault gives null when no image matches and throws if more than one does.
        /// </summary>
        private Func<(int IdProdutoECommerce, int IdFotoProdutoECommerce, EnterpriseDBContext dbContext), ImagemProdutoEcommerce> _ObterImagem = new MemoizeOneArgument<(int IdProdutoECommerce, int IdFotoProdutoECommerce, EnterpriseDBContext dbContext), ImagemProdutoEcommerce>(input =>
            input.dbContext.ImagensProdutosECommerce
            .Where(x => x.ProdutoECommerceId == input.IdProdutoECommerce && x.Id == input.IdFotoProdutoECommerce).SingleOrDefault()
        ).Memoize();

        private Func<(int IdProdutoECommerce, EnterpriseDBContext dbContext), Enterprise.Models.ProdutoECommerce> _ObterProdutoECommercePorId = new MemoizeOneArgument<(int IdProdutoECommerce, EnterpriseDBContext dbContext), Enterprise.Models.ProdutoECommerce>(input =>
            input.dbContext.ProdutosECommerce
            .Where(x => x.Id == input.IdProdutoECommerce).SingleOrDefault()
        ).Memoize();
    }
}
