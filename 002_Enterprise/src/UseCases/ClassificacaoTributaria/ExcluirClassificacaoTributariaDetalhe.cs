/*
 * Deletes one tax classification detail row, chosen by Id and Codigo, and logs the deletion.
 * Executar opens the transaction and validates that the row exists and that a user is given. It
 * then removes the row and writes the log, committing on both outcomes and rolling back only on an
 * exception.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using static Enterprise.Utils.Constantes;
using Enterprise.Utils;

using System;
using Microsoft.EntityFrameworkCore;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ClassificacaoTributaria;

public class ExcluirClassificacaoTributariaDetalhe
{
    public ResultadoOperacao<bool> Executar(ExcluirClassificacaoTributariaDetalheInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var validacoes = _ExecutarValidacoes(input, dbContext);

            var result = new ResultadoOperacao<bool>();

            if (validacoes.DadosValidos)
            {
                result = _ContinuarAposValidacoes(input, dbContext, transactionContext);
            }
            else
            {
                result.Resultado = false;
                result.Status = StatusOperacao.ERRO;
                result.Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        { "%mensagem" , validacoes.Mensagem }
                    })
                };
            }

            transactionContext.Commit();
            return result;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    /// <summary>
    /// The not-found text is built eagerly from the input, so Id 7 and code "01" give "Registro id
    /// (7) código (01) não encontrado.". Existence is checked before the user id.
    /// </summary>
    private ResultadoValidacao<ExcluirClassificacaoTributariaDetalheInput> _ExecutarValidacoes(ExcluirClassificacaoTributariaDetalheInput input, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<ExcluirClassificacaoTributariaDetalheInput>(input)
            .Adicionar(input => _ObterClassificacaoTributariaDetalhe(input, dbContext) != null, $"Registro id ({input.Id}) código ({input.Codigo}) não encontrado.")
            .Adicionar(input => input.AtualizadoPor > 0, "Informe o usuário para exclusão")
            .Executar();
    }

    private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirClassificacaoTributariaDetalheInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // Calls the lookup again with the same input and context as validation. SaveChanges runs
        // before the log is written, and both happen inside the open transaction.
        dbContext.Remove(_ObterClassificacaoTributariaDetalhe(input, dbContext));

        dbContext.SaveChanges();

        // Resultado is true only when the log reports SUCESSO, and the log's own Erro and Status
        // are returned unchanged.
        var gravarLog = new GravarLogOperacao().Executar(_GerarDadosLog(input.Id, input.AtualizadoPor), dbContext, transactionContext);

        return new ResultadoOperacao<bool>
        {
            Resultado = gravarLog.Status == StatusOperacao.SUCESSO,
            Erro = gravarLog.Erro,
            Status = gravarLog.Status
        };
    }

    /// <summary>
    /// Joins each detail to the header with the same Codigo and keeps rows where both codes equal
    /// input.Codigo and the detail Id equals input.Id. A detail with no matching header row is
    /// therefore reported as not found. FirstOrDefault takes the first match when the join yields
    /// several, for example when headers are duplicated.
    /// </summary>
    private Func<ExcluirClassificacaoTributariaDetalheInput, EnterpriseDBContext, Models.ClassificacaoTributariaDetalhe> _ObterClassificacaoTributariaDetalhe = new Memoize
        <ExcluirClassificacaoTributariaDetalheInput, EnterpriseDBContext, Models.ClassificacaoTributariaDetalhe>((input, dbContext) =>
    {
        return dbContext.ClassificacaoTributariaDetalhes.Join(dbContext.ClassificacoesTributarias,
                detalhe => detalhe.Codigo,
                classificacao => classificacao.Codigo,
                (detalhe, classificacao) => new { detalhe, classificacao })
            .Where(x => x.detalhe.Codigo == input.Codigo && x.classificacao.Codigo == input.Codigo && x.detalhe.Id == input.Id)
            .Select(x => x.detalhe)
            .FirstOrDefault();
    })._();

    /// <summary>
    /// Unlike the header deletion log, this entry identifies the row by its Id, not its code.
    /// </summary>
    private GravarLogOperacaoInput _GerarDadosLog(int id, int oidUsuario)
    {
        return new GravarLogOperacaoInput
        {
            Tipo = Operacao.EXCLUSAO,
            Historico = $"Exclusão - Registro CLASSTRIB_DETALHE [{id}].",
            HistoricoAlteracao = $"Excluído registro Id [{id}] da tabela CLASSTRIB_DETALHE.",
            Filial = string.Empty,
            Opcao = "Alíquotas - CBSIBS - Exclusão",
            Arquivo = "CLASTRI_DET",
            UsuarioOid = oidUsuario,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
        };
    }
}

/// <summary>
/// Id and Codigo must both match for the row to be found, and AtualizadoPor must be greater than
/// zero.
/// </summary>
public record ExcluirClassificacaoTributariaDetalheInput
{
    public int Id { get; set; }
    public string Codigo { get; set; }
    public int AtualizadoPor { get; set; }
}
