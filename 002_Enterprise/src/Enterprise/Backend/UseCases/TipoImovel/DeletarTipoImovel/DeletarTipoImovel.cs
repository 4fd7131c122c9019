/*
 * Deletes one property-type record by id inside a transaction opened on the given context.
 * Validation checks run first, and only if all pass does _ExcluirNoBanco remove the row and save.
 * The outcome comes back as a ResultadoOperacao rather than an exception: a failed validation
 * gives an ERRO result, and any thrown exception rolls the transaction back and is converted into
 * a result.
 */
using System;
using System.Linq;
using Enterprise;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.TipoImovel
{
    public class DeletarTipoImovel
    {
        public ResultadoOperacao<bool> Executar(int idTipoImovel, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction begins before validation, so the existence and link checks and
                // the removal all run inside it.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<int> resultadoValidacaoDados = _ExecutarValidacoes(idTipoImovel, dbContext);

                // When validation fails nothing is removed, and the result carries code E000A,
                // with the pipeline's message substituted for the %mensagem placeholder.
                ResultadoOperacao<bool> resultadoDelecao = resultadoValidacaoDados.DadosValidos ?
                    _ExcluirNoBanco(idTipoImovel, dbContext) :
                    new ResultadoOperacao<bool>()
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", resultadoValidacaoDados.Mensagem }
                            })
                        }
                    };

                // Commit runs on both branches; after a failed validation there are no pending
                // changes to commit.
                transactionContext.Commit();

                return resultadoDelecao;

            }
            catch (Exception e)
            {
                // An exception from validation, removal, saving or commit lands here, so the
                // caller always receives a ResultadoOperacao.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        /// <summary>
        /// Two checks, in order: a TiposImoveis row with this id exists, and no Obras row has it as
        /// TipoImovelId. For example, id 5 used by two obras fails the second check with its
        /// message.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int idTipoImovel, EnterpriseDBContext dbContext) =>
            new PipelineValidacoes<int>(idTipoImovel)
            .Adicionar(
                _ => dbContext.TiposImoveis.Where(x => x.Id == Convert.ToInt32(idTipoImovel)).SingleOrDefault() != null,
                $"Não foi encontrado Tipo Imóvel de Id [{idTipoImovel}].",
                null)
            .Adicionar(
                 _ => dbContext.Obras.Where(x => x.TipoImovelId == Convert.ToInt32(idTipoImovel)).Count() == 0,
                $"Não é possível deletar Tipo Imóvel de Id [{idTipoImovel}], pois ele já está vinculado a uma obra.",
                 null)
            .Executar();

        public ResultadoOperacao<bool> _ExcluirNoBanco(int idTipoImovel, EnterpriseDBContext dbContext)
        {
            // The record is read again here because validation returned only the id.
            Enterprise.Models.TipoImovel tipoImovelDeletar = dbContext.TiposImoveis.Where(x => x.Id == idTipoImovel).SingleOrDefault();

            dbContext.Remove(tipoImovelDeletar);
            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO,
            };
        }
    }
}
