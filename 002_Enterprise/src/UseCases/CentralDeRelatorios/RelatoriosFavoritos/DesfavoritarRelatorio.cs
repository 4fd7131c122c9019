/*
 * Deletes one favorite-report row of a user inside a transaction opened on the given context.
 * Executar begins the transaction and validates the id, the user id, the report code and whether a
 * matching row exists. On failure it rolls back and returns error E000A wrapping the validation
 * message. On success it removes and saves the row, then commits. The row lookup is a
 * MemoizeOneArgument-wrapped function that the last validation step and the deletion step call
 * with the same tuple.
 */
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Erros;
using static Enterprise.UseCases.Erros.ObterMensagemErro;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos;
public class DesfavoritarRelatorio
{
    public ResultadoOperacao<bool> Executar(int idFavorito, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var ResultadoValidacao = _ExecutarValidacoes(idFavorito, codigoRelatorio, oidUsuario, dbContext);
            if (!ResultadoValidacao.DadosValidos)
            {
                // Validation has already queried inside the open transaction, so the transaction
                // is rolled back before returning.
                transactionContext.Rollback();
                return new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                          new(){ {"%mensagem", ResultadoValidacao.Mensagem}} )
                    }
                };
            }

            // The commit happens only after SaveChanges in _ContinuarAposValidacao succeeds; an
            // exception there skips the commit and reaches the catch.
            var resultado = _ContinuarAposValidacao(idFavorito, codigoRelatorio, oidUsuario, dbContext);
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown by a query inside validation, rolls back and is
            // turned into a result by ObterResultadoOperacaoParaExcecao.
            transactionContext.Rollback();
            var exception = ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            return exception;
        }
    }

    private ResultadoValidacao<string> _ExecutarValidacoes(int idFavorito, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // The id, code and user must all match one row, so idFavorito 5 owned by another user ends
        // in 'Favorito não encontrado.'
        return new PipelineValidacoes<string>(codigoRelatorio)
            .Adicionar(
                _ => idFavorito > 0,
                _ => "Id do Favorito inválido."
            )
            .Adicionar(
                _ => oidUsuario > 0,
                _ => "Não foi possível obter o OidUsuario através do Token."
            )
            .Adicionar(
                _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext),
                _ => "Código do relatório inválido."
            )
            .Adicionar(
                _ => _relatorioJaFavoritado((codigoRelatorio, idFavorito, oidUsuario, dbContext)) is not null,
                _ => "Favorito não encontrado."
            )
            .Executar();
    }

    private ResultadoOperacao<bool> _ContinuarAposValidacao(int idFavorito, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
    {
        var relatorio = _relatorioJaFavoritado((codigoRelatorio, idFavorito, oidUsuario, dbContext));
        // The null-forgiving operator relies on the last validation step having found this row
        // with the same arguments.
        dbContext.RelatoriosFavoritos.Remove(relatorio!);
        dbContext.SaveChanges();
        return new ResultadoOperacao<bool> { Status = StatusOperacao.SUCESSO, Resultado = true };
    }
    /// <summary>
    /// Keyed on the whole tuple, context included, so the validation and deletion calls with the
    /// same four values use the same key.
    /// </summary>
    private readonly Func<(string codigoRelatorio, int idFavorito, int oidUsuario, EnterpriseDBContext dbContext), Models.RelatoriosFavoritos?> _relatorioJaFavoritado = new MemoizeOneArgument<(string codigoRelatorio, int idFavorito, int oidUsuario, EnterpriseDBContext dbContext), Models.RelatoriosFavoritos?>((input) =>
     {
         // SingleOrDefault yields null when no row matches and throws if several do, which ends in
         // the catch of Executar.
         var relatorio = input.dbContext.RelatoriosFavoritos.Where(x => x.CodigoRelatorio == input.codigoRelatorio && x.OidUsuario == input.oidUsuario && x.Id == input.idFavorito).SingleOrDefault();
         return relatorio;
     }).Memoize();
}
