/*
 * Decides whether a station may take another usage session under the license limit. Validation
 * loads the open usage sessions: those EM_USO with Oid above 7, plus those LICENCIADO. It passes
 * when the station already has an application session in one of them, or when their count is below
 * LimiteDeSessoes of the first Aplicativos row with Oid above 7. API calls skip this check, and a
 * passed validation simply reports LicencaValidada true, all inside one transaction.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Seguranca;

public class ValidarLicencaDeUso
{
    public record ValidarLicencaDeUsoOutput { public bool LicencaValidada { get; set; } }
    public record ValidarLicencaDeUsoInput { public int OidAplicativo { get; set; } public string NomeEstacao { get; set; } = null!; }
    public ResultadoOperacao<ValidarLicencaDeUsoOutput> Executar(ValidarLicencaDeUsoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var validacoesOutput = _ExecutarValidacoes(dados, dbContext);
            ResultadoOperacao<ValidarLicencaDeUsoOutput> resultadoOperacao = validacoesOutput.DadosValidos
                ? _ContinuarAposValidacoes(dados, dbContext)
                : new ResultadoOperacao<ValidarLicencaDeUsoOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoesOutput.Mensagem } }) } };
            // Nothing is written here; the commit just closes the transaction opened above.
            transactionContext.Commit();
            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<ValidarLicencaDeUsoOutput>.Obter(ex);
        }
    }

    private ResultadoOperacao<ValidarLicencaDeUsoOutput> _ContinuarAposValidacoes(ValidarLicencaDeUsoInput dados, EnterpriseDBContext dbContext)
    {
        return new ResultadoOperacao<ValidarLicencaDeUsoOutput>
        {
            Resultado = new ValidarLicencaDeUsoOutput { LicencaValidada = true },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
    public ResultadoValidacao<ValidarLicencaDeUsoInput> _ExecutarValidacoes(ValidarLicencaDeUsoInput dados, EnterpriseDBContext dbContext)
    {
        // The Oid > 7 condition applies only to the EM_USO group; every open LICENCIADO session
        // counts regardless of Oid.
        var sessoesDeUsoAtivas = dbContext.SessoesDeUso
            .Include(u => u.SessoesAplicativo)
            .Where(u => (u.Oid > 7 && u.Situacao == SituacaoSessaoDeUsoEnum.EM_USO && u.Termino == null)
                      || (u.Situacao == SituacaoSessaoDeUsoEnum.LICENCIADO && u.Termino == null))
            .ToList();

        // A station that already appears in an open session passes without the limit check; for
        // example, "PC01[user1]" found in any active session is let through.
        bool estacaoTemSessaoAberta = sessoesDeUsoAtivas.Where(u => u.SessoesAplicativo.Any(i => i.Estacao == dados.NomeEstacao)).Count() > 0;

        var validacoes = new PipelineValidacoes<ValidarLicencaDeUsoInput>(dados);
        validacoes.Adicionar((_) =>
        {
            // Example: with LimiteDeSessoes 5 and 5 active sessions, a new station fails (5 < 5 is
            // false) with the maximum-users message; with 4 active sessions it passes.
            if (!estacaoTemSessaoAberta)
                return sessoesDeUsoAtivas.Count() < (dbContext.Aplicativos.Where(u => u.Oid > 7).FirstOrDefault().LimiteDeSessoes);
            else
                return true;
        }, mensagem: "Número máximo de usuários atingido.");

        // Chamadas da API não têm licença própria — liberadas sem validar limite de sessões
        if (dados.OidAplicativo == Constantes.AplicativosEnterprise.API)
            return _ResultadoPositivoValidacoes(dados);

        // For non-API applications the outcome depends on the pipeline's limit rule.
        return validacoes.Executar();
    }

    /// <summary>
    /// Builds a passing result directly without the pipeline; only the API path uses it, after the
    /// active-session query has already run.
    /// </summary>
    private ResultadoValidacao<ValidarLicencaDeUsoInput> _ResultadoPositivoValidacoes(ValidarLicencaDeUsoInput dados)
    {
        return new ResultadoValidacao<ValidarLicencaDeUsoInput>()
        {
            DadosValidos = true,
            Mensagem = string.Empty,
            Dados = dados
        };
    }
}
