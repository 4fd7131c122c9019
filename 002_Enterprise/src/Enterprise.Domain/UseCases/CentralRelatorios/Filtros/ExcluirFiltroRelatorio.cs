/*
 * Deletes one saved report filter that belongs to the logged-in user, inside a transaction the
 * caller supplies. Executar begins the transaction and validates the id, the user, the report code
 * and that the filter exists for that user and report. It then removes the row and saves before
 * committing. A validation failure rolls back and returns an E000A error that carries the
 * validation text. Any exception rolls back and is converted by ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros
{
    public class ExcluirFiltroRelatorio
    {
        /// <summary>
        /// oidUsuarioLogado is the only user id taken, and it is also the owner key in the lookup.
        /// A filter id that belongs to another user therefore fails as not found and is not
        /// removed.
        /// </summary>
        public ResultadoOperacao<bool> Executar(int idFiltro, string codigoRelatorio, int oidUsuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validacaoResultado = _ExecutarValidacoes(idFiltro, codigoRelatorio, oidUsuarioLogado, dbContext);

                // Rolls back before returning so that the transaction begun above does not stay
                // open.
                if (!validacaoResultado.DadosValidos)
                {
                    transactionContext.Rollback();


                    return new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacaoResultado.Mensagem } })
                        }


                    };
                }

                // Remove and SaveChanges happen in this call, and the Commit below only runs once
                // they return without throwing.
                var resultado = _ContinuarAposValidacao(idFiltro, codigoRelatorio, oidUsuarioLogado, dbContext);

                transactionContext.Commit();
                return resultado;
            }
            catch (System.Exception ex)
            {
                // Reached for exceptions from BeginTransaction, validation, the lookup or
                // SaveChanges. Every such path rolls back before the exception is turned into a
                // result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// idFiltro and oidUsuario must be positive. codigoRelatorio must be non-empty and accepted
        /// by ValidarCodigoModeloRelatorio. A filter must exist with all three keys. For example,
        /// idFiltro 0 fails with the invalid-id message, and idFiltro 12 owned by another user
        /// fails with 'Filtro não encontrado.'.
        /// </summary>
        private ResultadoValidacao<string> _ExecutarValidacoes(int idFiltro, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<string>(codigoRelatorio).Adicionar(
                        _ => idFiltro > 0,
                        _ => "Id do filtro inválido.")
                .Adicionar(
                        _ => oidUsuario > 0,
                        _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(
                        _ => !string.IsNullOrEmpty(codigoRelatorio),
                        _ => "Código do relatório não informado.")
                .Adicionar(
                        _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext),
                        _ => "Código do relatório inválido.")
                .Adicionar(
                        _ => _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuario, dbContext)) != null,
                        _ => "Filtro não encontrado.");
            return pipeline.Executar();

        }

        /// <summary>
        /// Reloads the filter with the same tuple that validation used, so the row found there is
        /// the one removed. Success is reported as Resultado true.
        /// </summary>
        private ResultadoOperacao<bool> _ContinuarAposValidacao(int idFiltro, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var filtro = _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuario, dbContext));
            dbContext.FiltrosRelatorios.Remove(filtro);
            dbContext.SaveChanges();


            return new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };
        }
        /// <summary>
        /// Filters on report code, id and owner together. SingleOrDefault returns null when nothing
        /// matches and throws when more than one row matches. The lambda is wrapped by
        /// MemoizeOneArgument and Memoize, with the whole tuple as its argument.
        /// </summary>
        private Func<(string codigoRelatorio, int idFiltro, int oidUsuario, EnterpriseDBContext dbContext), FiltroRelatorio> _obterFiltroRelatorio =
        new MemoizeOneArgument<(string codigoRelatorio, int idFiltro, int oidUsuario, EnterpriseDBContext dbContext), FiltroRelatorio>(input =>
        {
            var filtro =
                        input.dbContext.FiltrosRelatorios
                            .Where(x => x.CodigoRelatorio == input.codigoRelatorio)
                            .Where(x => x.Id == input.idFiltro)
                            .Where(x => x.OidUsuario == input.oidUsuario)
                            .SingleOrDefault();
            return filtro;

        }).Memoize();
    }


}
