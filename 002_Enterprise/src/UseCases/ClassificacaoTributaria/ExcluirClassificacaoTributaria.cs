/*
 * Deletes a tax classification header found by its code, along with every detail row that shares
 * that code, and then records the deletion in the operation log. Executar opens a transaction and
 * runs the validation pipeline. It then either performs the removal or returns an E000A error that
 * wraps the pipeline message. The lookups are Memoize-built instance fields, and both validation
 * and removal call them with the same code and context.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using static Enterprise.Utils.Constantes;
using Enterprise.Utils;
using System;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ClassificacaoTributaria;

public class ExcluirClassificacaoTributaria
{
    /// <summary>
    /// Commit runs after either branch, so a failed validation still ends the transaction normally.
    /// Only an exception reaches Rollback, and it is turned into a ResultadoOperacao instead of
    /// being rethrown.
    /// </summary>
    public ResultadoOperacao<bool> Executar(ExcluirClassificacaoTributariaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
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

    private ResultadoValidacao<ExcluirClassificacaoTributariaInput> _ExecutarValidacoes(ExcluirClassificacaoTributariaInput input, EnterpriseDBContext dbContext)
    {
        // Message arguments are evaluated when the pipeline is built, so the dependency query runs
        // here for its text and again for the predicate. A non-empty result becomes the message,
        // and an empty one passes the rule.
        return new PipelineValidacoes<ExcluirClassificacaoTributariaInput>(input)
            .Adicionar(input => !string.IsNullOrWhiteSpace(input.Codigo), "Informe o código para exclusão")
            .Adicionar(input => input.AtualizadoPor > 0, "Informe o usuário para exclusão")

            .Adicionar(input => _ObterRegistroClassificacaoTributaria(input.Codigo, dbContext) != null, $"Registro código ({input.Codigo}) não encontrado.")
            .Adicionar(input => _VerificarDependenciasDataClassificacaoTributaria(input.Codigo, dbContext).Length == 0, _VerificarDependenciasDataClassificacaoTributaria(input.Codigo, dbContext))
            .Executar();
    }

    private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirClassificacaoTributariaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // The header and its details are all written by the single SaveChanges below, inside the
        // transaction begun in Executar.
        dbContext.Remove(_ObterRegistroClassificacaoTributaria(input.Codigo, dbContext));

        foreach (var item in _ObterItensClassificacaoTributaria(input.Codigo, dbContext))
            dbContext.Remove(item);

        dbContext.SaveChanges();

        // The log is written after the deletes are saved. Resultado is true only when the log
        // reports SUCESSO, and the log's Erro and Status are passed back.
        var gravarLog = new GravarLogOperacao().Executar(_GerarDadosLog(input.Codigo, input.AtualizadoPor), dbContext, transactionContext);

        return new ResultadoOperacao<bool>
        {
            Resultado = gravarLog.Status == StatusOperacao.SUCESSO,
            Erro = gravarLog.Erro,
            Status = gravarLog.Status
        };
    }

    /// <summary>
    /// Returns an empty string when the code is empty or nothing references it, and otherwise a
    /// fixed message. Null codes in the related tables are compared as empty, so they never match.
    /// Each query's formatted text is only tested for null.
    /// </summary>
    private Func<string, EnterpriseDBContext, string> _VerificarDependenciasDataClassificacaoTributaria = new Memoize
        <string, EnterpriseDBContext, string>((codigo, dbContext) =>
    {
        if (string.IsNullOrEmpty(codigo))
            return "";

        var classificacaoFiscal = dbContext.ClassificacoesFiscais
            .Where(x => (x.CodigoClassificacaoTributaria ?? "") == codigo)
            .Select(x => string.Format("Código Classificação Fiscal [{0}] - {1}", x.CodigoClassificacaoFiscal, x.ClassificacaoFiscalCompleta))
            .FirstOrDefault();

        if (classificacaoFiscal != null)
            return "Classificação tributária está relacionada no cadastro de alíquota de IPI e/ou cadastro de produtos e não pode ser excluída.";

        var produtos = dbContext.Produtos
            .Where(x => (x.CodigoClassificacaoTributaria ?? "") == codigo)
            .Select(x => string.Format("Código Produto [{0}] - {1}", x.Codigo, x.DescricaoCurta))
            .FirstOrDefault();

        if (produtos == null)
            return "";

        return "Classificação tributária está relacionada no cadastro de alíquota de IPI e/ou cadastro de produtos e não pode ser excluída.";
    }).Memoize();

    private Func<string, EnterpriseDBContext, Models.ClassificacaoTributaria> _ObterRegistroClassificacaoTributaria = new Memoize
        <string, EnterpriseDBContext, Models.ClassificacaoTributaria>((codigo, dbContext) =>
    {
        if ((codigo ?? "").Length <= 0)
            return null;

        // Codes of five characters or fewer yield null, so "12345" fails the not-found rule even
        // if such a row exists. SingleOrDefault throws if two rows share a longer code, which
        // leads to Rollback.
        if (codigo.Length <= 5)
            return null;

        return dbContext.ClassificacoesTributarias
            .Where(x => x.Codigo == codigo)
            .SingleOrDefault();
    }).Memoize();

    private Func<string, EnterpriseDBContext, List<ClassificacaoTributariaDetalhe>> _ObterItensClassificacaoTributaria = new Memoize
        <string, EnterpriseDBContext, List<ClassificacaoTributariaDetalhe>>((codigo, dbContext) =>
    {
        // An empty list means only the header is removed.
        return dbContext.ClassificacaoTributariaDetalhes
            .Where(x => x.Codigo == codigo)
            .ToList();
    }).Memoize();

    private GravarLogOperacaoInput _GerarDadosLog(string codigo, int usuarioOid)
    {
        return new GravarLogOperacaoInput
        {
            Tipo = Operacao.EXCLUSAO,
            Historico = $"Exclusão - Registro CBSIBS_CLASSTRIB [{codigo}].",
            HistoricoAlteracao = $"Excluído registro código [{codigo}] da tabela CBSIBS_CLASSTRIB.",
            Filial = string.Empty,
            Opcao = "Alíquotas - CBSIBS - Exclusão",
            Arquivo = "S_CLASSTRIB",
            UsuarioOid = usuarioOid,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
        };
    }
}

/// <summary>
/// AtualizadoPor is the user id written to the log and must be greater than zero.
/// </summary>
public class ExcluirClassificacaoTributariaInput
{
    public string Codigo { get; set; }
    public int AtualizadoPor { get; set; }
}
