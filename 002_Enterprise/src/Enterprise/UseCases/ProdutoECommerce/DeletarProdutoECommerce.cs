/*
 * Deletes an e-commerce product together with its category links and its single SKU record, and
 * refuses products that still have variations. Executar opens a transaction, validates, runs
 * _ContinuarAposValidacoes and commits. A failed check returns E000A with Excluido false, and an
 * exception triggers a rollback. The product is loaded with its categories and SKU included, and
 * that loaded entity drives every removal.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class DeletarProdutoECommerce
    {
        public ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput> Executar(int idProdutoECommerce, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacoes = _ExecutarValidacoes(idProdutoECommerce, dbContext);

                if (!resultadoValidacoes.DadosValidos)
                {
                    // Unlike the image deletions, this failure result still fills Resultado,
                    // carrying Excluido = false next to the error.
                    return new ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput>
                    {
                        Resultado = new DeletarProdutoECommerceVariacaoOutput { Excluido = false },
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };
                }

                var resultadoOperacao = _ContinuarAposValidacoes(idProdutoECommerce, dbContext);
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception exception)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<DeletarProdutoECommerceVariacaoOutput>.Obter(exception);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int idProdutoECommerce, EnterpriseDBContext dbContext)
        {
            // The SKU query is kept in a delegate, so it runs only when the second check evaluates
            // it.
            Func<List<SkuProdutoECommerce>> ObterSkusProdutoECommerce = () => dbContext.SkusProdutosECommerce
                                    .Where(x => x.ProdutoECommerceId == idProdutoECommerce).ToList();

            return new PipelineValidacoes<int>(idProdutoECommerce)
                    .Adicionar(_ => _ObterProdutoECommerce((idProdutoECommerce, dbContext)) != null, $"ProdutoECommerce não encontrado para o IdProdutoECommerce ({idProdutoECommerce}) informado.")
                    .Adicionar(_ => ObterSkusProdutoECommerce().Where(x => x.ProdutoSemVariacao == false).ToList().Count == 0, $"Não é permitido excluir um ProdutoECommerce com variações vinculadas.")
                    .Executar();
        }

        public ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput> _ContinuarAposValidacoes(int idProdutoECommerce, EnterpriseDBContext dbContext)
        {
            var produtoECommerce = _ObterProdutoECommerce((idProdutoECommerce, dbContext));

            // Removals go in a fixed order, each followed by SaveChanges: the categories first,
            // then the SKU, then the product itself. This way the rows linked to the product are
            // gone before the product is deleted.
            produtoECommerce.CategoriasProdutoECommerce.ForEach(categoria =>
            {
                dbContext.Remove(categoria);
            });

            dbContext.SaveChanges();

            dbContext.Remove(produtoECommerce.SkuProdutoECommerce);
            dbContext.SaveChanges();

            dbContext.Remove(produtoECommerce);
            dbContext.SaveChanges();

            return new ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput>
            {
                Resultado = new DeletarProdutoECommerceVariacaoOutput { Excluido = true },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// The Include calls load CategoriasProdutoECommerce and SkuProdutoECommerce along with the
        /// product. _ContinuarAposValidacoes reads those navigation properties to remove them.
        /// </summary>
        private Func<(int IdProdutoECommerce, EnterpriseDBContext dbContext), Enterprise.Models.ProdutoECommerce> _ObterProdutoECommerce = new MemoizeOneArgument<(int IdProdutoECommerce, EnterpriseDBContext dbContext), Enterprise.Models.ProdutoECommerce>(input =>
            input.dbContext.ProdutosECommerce.Include(x => x.CategoriasProdutoECommerce).Include(x => x.SkuProdutoECommerce).Where(x => x.Id == input.IdProdutoECommerce).SingleOrDefault()
        ).Memoize();
    }
}
