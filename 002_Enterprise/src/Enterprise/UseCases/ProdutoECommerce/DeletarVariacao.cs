/*
 * Deletes one variation (SKU record) of an e-commerce product inside a transaction. Executar opens
 * the transaction, validates the input, and then either performs the deletion or builds an E000A
 * error result from the validation message. Before the variation is removed, the product's default
 * SKU is pointed at another of its SKUs, or at 0 if none remain. Every variation lookup goes
 * through the memoized _ObterVariacao function. Any exception rolls the transaction back and is
 * turned into an error result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class DeletarVariacao
    {
        public ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput> Executar(DeletarVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // A null input becomes a default instance, so validation runs against its default ids
            // instead of failing on a null reference.
            dados = dados ?? new DeletarVariacaoInput();
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = this._ExecutarValidacoes(dados, dbContext);
                var resultadoOperacao = resultadoValidacao.DadosValidos
                    ? this._ContinuarAposValidacoes(dados, dbContext)
                    : new ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput>()
                    {
                        Resultado = new DeletarProdutoECommerceVariacaoOutput { Excluido = false },
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };

                // The commit also runs when validation fails; that path has made no database
                // changes.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Rollback undoes the pending update and removal if SaveChanges or anything before
                // it throws.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<DeletarProdutoECommerceVariacaoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarVariacaoInput> _ExecutarValidacoes(DeletarVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            // The existence check comes first because the next two checks dereference the lookup
            // result directly.
            return new PipelineValidacoes<DeletarVariacaoInput>(dados)
                .Adicionar(_ => _ObterVariacao((dados.IdVaricao, dbContext)) != null, $"Variação não encontrada para o IdVariacao ({dados.IdVaricao}) informado.")
                .Adicionar(_ => _ObterVariacao((dados.IdVaricao, dbContext)).ProdutoECommerceId == dados.IdProdutoECommerce, $"A variação de IdVariacao ({dados.IdVaricao}) não está vinculada ao ProdutoECommerce de IdProdutoECommerce ({dados.IdProdutoECommerce}) informado.")
                .Adicionar(_ => _ObterVariacao((dados.IdVaricao, dbContext)).ProdutoSemVariacao == false, $"O registro de IdVariacao ({dados.IdVaricao}) informado não é uma variação.")
                .Executar();
        }

        public ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput> _ContinuarAposValidacoes(DeletarVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            var produtoECommerce = dbContext.ProdutosECommerce.Where(x => x.Id == dados.IdProdutoECommerce).SingleOrDefault();
            // The variation being deleted is excluded here so it cannot stay as the product's
            // default SKU.
            var skusProdutosECommerces = dbContext.SkusProdutosECommerce.Where(x => x.ProdutoECommerceId == produtoECommerce.Id && x.Id != dados.IdVaricao).ToList();
            // Example: with SKUs 5, 7 and 9 and variation 7 being deleted, the list is [5, 9] and
            // the default becomes 5. If 7 was the only SKU, the default becomes 0.
            produtoECommerce.SkuProdutoECommerceId = (skusProdutosECommerces?.Count > 0) ? skusProdutosECommerces[0].Id : 0;
            dbContext.Update(produtoECommerce);
            dbContext.Remove(_ObterVariacao((dados.IdVaricao, dbContext)));
            // One SaveChanges call persists the product update and the variation removal together.
            dbContext.SaveChanges();

            return new ResultadoOperacao<DeletarProdutoECommerceVariacaoOutput>
            {
                Resultado = new DeletarProdutoECommerceVariacaoOutput
                {
                    Excluido = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Each DeletarVariacao instance gets its own memoized function. The key pairs the
        /// variation id with the context, so a different context forms a different key.
        /// </summary>
        private Func<(int, EnterpriseDBContext), SkuProdutoECommerce> _ObterVariacao = new MemoizeOneArgument<(int, EnterpriseDBContext), SkuProdutoECommerce>((input) =>
        {
            // SingleOrDefault returns null when no SKU has the id, which is what the first
            // validation checks for.
            return input.Item2.SkusProdutosECommerce.Include(x => x.PlataformaECommerce).Where(x => x.Id == input.Item1).SingleOrDefault();
        }).Memoize();
    }
}
