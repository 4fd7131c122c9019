/*
 * Removes one product, by its external code, from an offer, together with that product's lot rows,
 * and logs the removal. Executar opens a transaction with a five-minute timeout and validates the
 * request. It then either deletes or returns an E000A error, and it commits unless the final
 * status is ERRO. An exception rolls back and is mapped to an error result. A branch parameter
 * read through a memoized lookup can block the whole operation. While deleting, the offer is
 * locked by a "##OFERTA##{id}" row in ChavesUnicas, which a second context removes in the finally
 * block.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta
{
    public class DeletarProdutoOferta
    {
        /// <summary>
        /// The function takes a (branch id, context) tuple and reads the
        /// LISTA_OFERTA_POR_AREA_DE_VENDAS parameter for that branch, with the branch id passed as
        /// OidItem. The lookup is wrapped in MemoizeOneArgument, and this instance field holds the
        /// wrapped function.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<Enterprise.UseCases.Parametro.ObterParametroOutput>> _ObterParametroListaOfertaPorAreaDeVendas = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<Enterprise.UseCases.Parametro.ObterParametroOutput>>(
            input =>
            {
                var obterParametro = new UseCases.Parametro.ObterParametroInput()
                {
                    NomeInterno = "LISTA_OFERTA_POR_AREA_DE_VENDAS",
                    OidItem = input.Item1
                };

                return new UseCases.Parametro.ObterParametros().Executar(
                    obterParametro,
                    input.Item2,
                    true
                );
            }
        ).Memoize();


        /// <summary>
        /// The validate, delete or error, then commit or rollback flow is the same as in
        /// DeletarOferta.Executar. It returns a GenericDeletarOutput with Excluido set on success.
        /// </summary>
        public ResultadoOperacao<GenericDeletarOutput> Executar(
                DeletarProdutoOfertaInput filtros,
                EnterpriseDBContext dbContext,
                DB.TransactionContext.ITransactionContext transactionContext
            )
        {
            try
            {
                // The timeout applies to every command run through this context during the
                // operation, including the parameter lookup, the validation queries and the
                // deletes.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = this._ExecutarValidacoes(filtros, dbContext);

                ResultadoOperacao<GenericDeletarOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = this._ContinuarAposValidacoes(filtros, dbContext, transactionContext);
                }
                else
                {
                    // The validation message is substituted into the E000A template under the key
                    // "%mensagem", and Resultado stays null.
                    resultadoOperacao = new()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                      codigoErro: "E000A",
                                      parametros: new()
                                      {
                                        {
                                            "%mensagem" , resultadoValidacao.Mensagem
                                        }
                                      }
                                  )
                        }
                    };

                }

                // ERRO here can come from validation or from the log write. When the log fails,
                // the product and lot deletes already saved are rolled back.
                if (resultadoOperacao.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Exceptions from the validation queries or the deletion step reach this point,
                // including a SingleOrDefault that finds more than one row.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarProdutoOfertaInput> _ExecutarValidacoes(
                DeletarProdutoOfertaInput filtros,
                EnterpriseDBContext dbContext
            )
        {
            // The parameter is resolved for the user's branch before the pipeline is built, so the
            // first rule can test its value.
            var parametroListaOfertaPorAreaDeVendas = _ObterParametroListaOfertaPorAreaDeVendas((filtros.OidFilialUsuario, dbContext));
            // For offer 42 this checks for Descricao "##OFERTA##42". A match makes the last rule
            // fail with "Oferta em uso por outro usuário."
            var existeChaveUnica = dbContext.ChavesUnicas.Any(x => x.Descricao == $"##OFERTA##{filtros.OidOferta}");

            // The first rule fails only when the trimmed value equals "S". For example, " S "
            // blocks the operation, while "N", a null value or a null Resultado lets it pass.
            var validacoes = new PipelineValidacoes<DeletarProdutoOfertaInput>(filtros)
                .Adicionar(_ =>
                        parametroListaOfertaPorAreaDeVendas.Resultado?.Valor?.Trim() != "S",
                    "O parâmetro [Utiliza lista de oferta por área de vendas] está ligado. Operação não permitida.",
                    null
                )
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == filtros.OidOferta),
                    "Oferta não cadastrada.")
                .Adicionar(_ => dbContext.ProdutosPromocao.Where(p => p.OidPromocao == filtros.OidOferta && p.CodigoExterno1 == filtros.CodigoProduto)
                    .FirstOrDefault() != null,
                    $"Produto [{filtros.CodigoProduto}] não encontrada para esta oferta.")
                .Adicionar(_ => !existeChaveUnica,
                    "Oferta em uso por outro usuário.")
                .Executar();

            return validacoes;
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(
                DeletarProdutoOfertaInput filtros,
                EnterpriseDBContext dbContext,
                DB.TransactionContext.ITransactionContext transactionContext
            )
        {
            var chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{filtros.OidOferta}")
                            .SingleOrDefault();

            try
            {
                // Creates the lock row for this offer. The retry callback returns the offer id
                // unchanged, so no other key value is tried.
                new DB.Utils.GerarChaveUnica().Executar<int>(
                    filtros.OidOferta,
                    "##OFERTA##",
                    dbContext,
                    (valorAtual, numeroTentativas) => valorAtual
                );

                var oferta = dbContext.Promocoes.Find(filtros.OidOferta);
                // SingleOrDefault throws if two rows share this offer and code. The exception
                // travels up to Executar, which rolls back.
                var produtoOferta = dbContext.ProdutosPromocao.Where(p => p.OidPromocao == filtros.OidOferta && p.CodigoExterno1 == filtros.CodigoProduto).SingleOrDefault();
                // Lot rows are matched by offer and CodigoProduto, so lots of other products in
                // the same offer are kept.
                var listaLotesProdutosPromocoes = dbContext.LotesPromocoes.Where(p => p.OidPromocao == filtros.OidOferta && p.CodigoProduto == filtros.CodigoProduto).ToList();

                // The product removal and the lot removals are sent in a single SaveChanges below.
                dbContext.Remove(produtoOferta);
                dbContext.RemoveRange(listaLotesProdutosPromocoes);

                dbContext.SaveChanges();

                // The offer name is capped at 100 characters; for example, a 150-character name
                // keeps its first 100.
                var nomePromocao = oferta.Nome.Length > 100 ? oferta.Nome[..100] : oferta.Nome;

                var gravarLogOperacao = new GravarLogOperacao();
                // The log goes through the same context and transaction, and its status decides
                // the status of the result returned below.
                var logOperacaoResult = gravarLogOperacao.Executar(
                    new GravarLogOperacaoInput
                    {
                        Tipo = Operacao.EXCLUSAO,
                        Historico = $"Excluído o Produto [{produtoOferta.CodigoExterno1}] da [{nomePromocao}] - {oferta.Inicio:dd/MM/yyyy} {oferta.HorarioInicio} a {oferta.Termino:dd/MM/yyyy} {oferta.HorarioTermino} V:{ObterVersao.@_()}",
                        HistoricoAlteracao = "",
                        UsuarioOid = filtros.OidUsuario,
                        Filial = dbContext.Filiais.Find(filtros.OidFilialUsuario)?.CodigoFilial,
                        Opcao = $"API Enterprise - DELETE - Ofertas/{filtros.OidOferta}/produtos/{filtros.CodigoProduto}",
                        Arquivo = "PRODUTOPROM"
                    },
                    dbContext,
                    transactionContext
                );

                // Resultado is set only when the log succeeded. Erro and Status are passed through
                // so Executar can choose between rollback and commit.
                return new()
                {
                    Resultado = logOperacaoResult.Status != StatusOperacao.SUCESSO ? null : new()
                    {
                        Excluido = true,
                    },
                    Erro = logOperacaoResult.Erro,
                    Status = logOperacaoResult.Status
                };
            }
            catch (Exception)
            {
                // The bare throw keeps the stack trace, and the finally block runs before the
                // exception reaches Executar.
                throw;
            }
            finally
            {
                // The lock row is re-read through a second context and removed if present. This
                // releases the offer whether the deletion succeeded, the log failed or an
                // exception was thrown.
                using var newDbContext = dbContext.ObterNovo(false);
                chaveUnica = newDbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{filtros.OidOferta}")
                                .SingleOrDefault();

                if (chaveUnica != null)
                {
                    newDbContext.Remove(chaveUnica);
                    newDbContext.SaveChanges();
                }
            }
        }
    }
}
