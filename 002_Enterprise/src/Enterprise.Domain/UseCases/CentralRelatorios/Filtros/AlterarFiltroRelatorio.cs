/*
 * Updates the name, the JSON filter text or both for a saved report filter owned by a user, inside
 * a transaction the caller supplies. Executar opens the transaction on the given context and runs
 * the validation pipeline. If validation passes, it loads the filter row, overwrites only the
 * fields that were supplied, stamps the update time and saves before committing. A validation
 * failure and an exception both roll back. Validation failures come back as an E000A error that
 * carries the validation text, and exceptions are converted by ObterResultadoOperacaoParaExcecao.
 */
using System.Collections.Generic;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.Utils;
using System;
using System.Linq;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros
{
    public class AlterarFiltroRelatorio
    {
        public ResultadoOperacao<bool> Executar(int idFiltro, string codigoRelatorio, string nome, string filtro, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // BeginTransaction is inside the try block, so an exception from it also goes through
            // the catch and its Rollback.
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validacaoResultado = _ExecutarValidacoes(idFiltro, codigoRelatorio, nome, filtro, oidUsuario, dbContext);

                // Rolls back before returning so that the transaction begun above does not stay
                // open after a validation failure.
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

                // SaveChanges runs inside _ContinuarAposValidacao, so the Commit below only
                // follows a successful save. If saving throws, the catch rolls back instead.
                var resultado = _ContinuarAposValidacao(idFiltro, codigoRelatorio, nome, filtro, oidUsuario, dbContext);

                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// The rules test the method arguments, not the pipeline's seed value. At least one of nome
        /// or filtro must be non-null, and a null field means that field keeps its stored value.
        /// </summary>
        private ResultadoValidacao<string> _ExecutarValidacoes(int idFiltro, string codigoRelatorio, string nome, string filtro, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // Examples: a 101-character nome fails the length rule and the message reports 101,
            // and a nome made only of spaces fails as invalid. The last rule allows keeping the
            // current name: renaming filter 7 to the name it already has finds filter 7 itself and
            // passes. If filter 9 of the same user and report already holds that name, the rule
            // fails. When nome is null, the name lookup searches for rows whose name is null.
            // SingleOrDefault throws when more than one row matches, and Executar's catch handles
            // that.
            var pipeline = new PipelineValidacoes<string>(codigoRelatorio)
                .Adicionar(
                        _ => idFiltro > 0,
                        _ => "Id do filtro inválido.")
                .Adicionar(
                        _ => oidUsuario > 0,
                        _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(
                        _ => nome != null || filtro != null,
                        _ => "É necessário informar o nome ou o filtro.")
                .Adicionar(
                        _ => !string.IsNullOrEmpty(codigoRelatorio),
                        _ => "Código do relatório não informado.")
                .Adicionar(
                        _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext),
                        _ => "Código do relatório inválido.")
                .Adicionar(
                        _ => nome == null || nome.Trim().Length > 0,
                        _ => "Nome inválido.")
                .Adicionar(
                        _ => nome == null || nome.Length <= 100,
                        _ => $"Nome excede o limite de 100 caracteres. O nome fornecido tem {nome.Length} caracteres.")
                .Adicionar(
                        _ => filtro == null || filtro.Length <= 4000,
                        _ => $"Filtro excede o limite de 4000 caracteres. Tamanho atual {filtro.Length} caracteres.")
                .Adicionar(
                        _ => filtro == null || Validadores.ValidarJSON(filtro),
                        _ => "Filtro inválido.")
                .Adicionar(
                        _ => _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuario, dbContext)) != null,
                        _ => "Filtro não encontrado.")
                .Adicionar(
                        _ => ObterFiltroRelatorioPorNome(codigoRelatorio, oidUsuario, nome, dbContext) == null || ObterFiltroRelatorioPorNome(codigoRelatorio, oidUsuario, nome, dbContext).Id == idFiltro,
                        _ => "Nome do filtro já existe para o mesmo relatório e usuário.");

            return pipeline.Executar();

        }
        /// <summary>
        /// Loads the filter with the same tuple that the existence rule checked. A null or blank
        /// nome keeps the stored name and a null filtro keeps the stored filter. DataAtualizacao is
        /// replaced on every call, even when both values are unchanged.
        /// </summary>
        private ResultadoOperacao<bool> _ContinuarAposValidacao(int idFiltro, string codigoRelatorio, string nome, string filtro, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var novoFiltro = _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuario, dbContext));

            novoFiltro.Nome = nome != null && nome.Trim() != string.Empty ? nome : novoFiltro.Nome;
            novoFiltro.Filtro = filtro ?? novoFiltro.Filtro;
            // The update time comes from ObterDataHoraBD, called with this context, rather than
            // from the local clock.
            novoFiltro.DataAtualizacao = new ObterDataHoraBD().Executar(dbContext);

            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };
        }
        /// <summary>
        /// Looks up a filter by owner, report and exact name. It returns null when no row matches
        /// and throws when several rows match.
        /// </summary>
        public FiltroRelatorio ObterFiltroRelatorioPorNome(string codigoRelatorio, int oidUsuario, string nome, EnterpriseDBContext dbContext)
        {
            var filtro = dbContext.FiltrosRelatorios.Where(f => f.OidUsuario == oidUsuario).Where(f => f.CodigoRelatorio == codigoRelatorio).Where(f => f.Nome == nome).SingleOrDefault();
            return filtro;

        }
        /// <summary>
        /// Matches on report code, id and owner together, so a filter that belongs to another user
        /// or another report counts as not found. The field is created per instance, and the lambda
        /// is wrapped by MemoizeOneArgument and Memoize. The whole tuple, including the context, is
        /// the argument.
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
