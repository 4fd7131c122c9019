/*
 * Deletes an offer and its dependent rows inside one transaction, then records the deletion in the
 * operation log. Executar sets the timeout, opens the transaction and runs _ExecutarValidacoes. If
 * validation passes, it calls _ContinuarAposValidacoes; otherwise it builds an E000A error that
 * wraps the validation message. It rolls back when the final status is ERRO and commits otherwise.
 * An exception rolls back and is turned into an error result. While deleting, the offer is locked
 * through a "##OFERTA##{id}" row in ChavesUnicas, which the finally block removes through a second
 * context from ObterNovo.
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
    /// <summary>
    /// Every property is JsonIgnore, so none comes from the request body; the caller fills the
    /// offer id and the user and branch ids before calling Executar.
    /// </summary>
    public record DeletarOfertaInput
    {
        [JsonIgnore]
        public int OidOferta { get; set; }

        [JsonIgnore]
        public int? OidUsuario { get; set; }

        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
    }

    public class DeletarOferta
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(
                DeletarOfertaInput filtros,
                EnterpriseDBContext dbContext,
                DB.TransactionContext.ITransactionContext transactionContext
            )
        {
            try
            {
                // Five minutes covers every command this context runs in the operation, including
                // the validation queries, the deletes and the log write.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                // The transaction must be open before validation and deletion so that all
                // SaveChanges calls in _ContinuarAposValidacoes commit or roll back as one unit.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = this._ExecutarValidacoes(filtros, dbContext);

                ResultadoOperacao<GenericDeletarOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = this._ContinuarAposValidacoes(filtros, dbContext, transactionContext);
                }
                else
                {
                    resultadoOperacao = new();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    resultadoOperacao.Erro = new ErroSistema()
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
                    };
                }

                // ERRO can come from validation or from the log write returned by
                // _ContinuarAposValidacoes. In the second case the deletes already saved are
                // rolled back here, so a failed log leaves the offer intact.
                if (resultadoOperacao.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Exceptions rethrown from _ContinuarAposValidacoes end up here. The finally block
                // there has already run, so the lock row is gone before this rollback.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarOfertaInput> _ExecutarValidacoes(
                DeletarOfertaInput filtros,
                EnterpriseDBContext dbContext
            )
        {
            // This is evaluated once, before the pipeline is built. For offer 42 it looks for
            // Descricao "##OFERTA##42"; if that row exists, the last rule fails with "Oferta em
            // uso por outro usuário."
            var existeChaveUnica = dbContext.ChavesUnicas.Any(x => x.Descricao == $"##OFERTA##{filtros.OidOferta}");

            // The rules check, in order, that the offer exists in Promocoes, that no order item
            // and no outgoing invoice item references it, and that it is not locked. Both usage
            // rules share the same message.
            var validacoes = new PipelineValidacoes<DeletarOfertaInput>(filtros)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == filtros.OidOferta)
                , "Oferta não cadastrada.")
                .Adicionar(_ => !dbContext.ItensPedidosComplemento.Any(x => x.OidOferta == filtros.OidOferta),
                    "Oferta não poderá ser excluída pois já foi utilizada em uma venda.")
                .Adicionar(_ => !dbContext.ItensNotaFiscalSaidaComplemento.Any(x => x.OfertaOid == filtros.OidOferta),
                    "Oferta não poderá ser excluída pois já foi utilizada em uma venda.")
                .Adicionar(_ => !existeChaveUnica,
                    "Oferta em uso por outro usuário.")
                .Executar();

            return validacoes;
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(
                DeletarOfertaInput filtros,
                EnterpriseDBContext dbContext,
                DB.TransactionContext.ITransactionContext transactionContext
            )
        {
            var chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{filtros.OidOferta}")
                            .SingleOrDefault();
            try
            {
                // Creates the "##OFERTA##{id}" lock row for this offer. The retry callback returns
                // the current value unchanged, so only the offer id itself is ever used as the key
                // value.
                new DB.Utils.GerarChaveUnica().Executar<int>(
                    filtros.OidOferta,
                    "##OFERTA##",
                    dbContext,
                    (valorAtual, numeroTentativas) => valorAtual
                );

                // Validation has confirmed that the offer exists, so Find is expected to return
                // it; the name and dates read from it feed the log text.
                var oferta = dbContext.Promocoes.Find(filtros.OidOferta);

                var listaPromocoesCliente = dbContext.PromocoesCliente
                    .Where(p => p.OidPromocao == filtros.OidOferta)
                    .ToList();

                var listaLotesProdutosPromocoes = dbContext.LotesPromocoes
                    .Where(p => p.OidPromocao == filtros.OidOferta)
                    .ToList();

                // Lot rows and customer rows that point at the offer are removed and saved before
                // the Excluido insert runs.
                dbContext.RemoveRange(listaLotesProdutosPromocoes);
                dbContext.RemoveRange(listaPromocoesCliente);
                dbContext.SaveChanges();

                // The Excluido row is inserted and then removed, with a SaveChanges after each
                // step. Both an INSERT and a DELETE therefore reach the database within this
                // transaction, and no Excluido row remains once both succeed.
                var deletarOferta = new Excluido { Oid = oferta.Oid, ExcluidoPor = 1, AplicativoOid = 7 };

                dbContext.Add(deletarOferta);
                dbContext.SaveChanges();
                dbContext.Remove(deletarOferta);
                dbContext.SaveChanges();

                // The name is capped at 100 characters for the log text; for example, a
                // 130-character name keeps only its first 100.
                var nomePromocao = oferta.Nome.Length > 100 ? oferta.Nome[..100] : oferta.Nome;

                var gravarLogOperacao = new GravarLogOperacao();
                // The log is written through the same context and transaction, and its status
                // becomes the status of the whole operation.
                var logOperacaoResult = gravarLogOperacao.Executar(
                    new GravarLogOperacaoInput
                    {
                        Tipo = Operacao.EXCLUSAO,
                        Historico = $"Exclusão [{nomePromocao}] - {oferta.Inicio:dd/MM/yyyy} {oferta.HorarioInicio} a {oferta.Termino:dd/MM/yyyy} {oferta.HorarioTermino} V:{ObterVersao.@_()}",
                        HistoricoAlteracao = "",
                        UsuarioOid = filtros.OidUsuario,
                        Filial = dbContext.Filiais.Find(filtros.OidFilialUsuario)?.CodigoFilial,
                        Opcao = $"API Enterprise - DELETE - Ofertas/{filtros.OidOferta}",
                        Arquivo = "PROMOCAO"
                    },
                    dbContext,
                    transactionContext
                );

                // Resultado is filled only when the log succeeded. Erro and Status are copied from
                // the log result so that Executar can decide between rollback and commit.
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
                // The bare throw keeps the original stack trace, and the finally block still runs
                // before the exception reaches Executar.
                throw;
            }
            finally
            {
                // The lock row is looked up again through a second context and removed if present.
                // This releases the offer after success, after a log error and after an exception.
                // When validation fails, this method is never called, so no lock row is created or
                // removed.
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
