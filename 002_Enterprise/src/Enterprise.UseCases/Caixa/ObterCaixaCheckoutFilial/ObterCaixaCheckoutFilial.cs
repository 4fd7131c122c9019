/*
 * Finds the bank cash register set up for checkout at a branch, looked up by the branch code. It
 * follows a three-step chain. First it reads the branch from FILIALCAD by code. Next it reads the
 * Aditivo row for that branch, whose ValorTexto holds the register Oid as text. Last it reads
 * CaixaBancaria by that Oid. Validation walks the chain one link per rule, and
 * _ContinuarAposValidacoes walks the whole chain again to build the output. A validation failure
 * becomes an ERRO result with code E000A, and any exception is converted by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Caixa;

/// <summary>
/// Output carries only the register's Oid, name and code, copied from the CaixaBancaria entity.
/// </summary>
public record ObterCaixaCheckoutFilialOutput
{
  public int CaixaOid { get; set; }
  public string Nome { get; set; }
  public string Codigo { get; set; }
}

public class ObterCaixaCheckoutFilial
{
  public ResultadoOperacao<ObterCaixaCheckoutFilialOutput> Executar(string codigoFilial, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(codigoFilial, dbContext);

      // On failure the validation message is passed to ObterMensagemErro as the %mensagem
      // placeholder of the E000A template.
      var output = resultadoValidacao.DadosValidos ?
      _ContinuarAposValidacoes(codigoFilial, dbContext) :
      new ResultadoOperacao<ObterCaixaCheckoutFilialOutput>
      {
        Resultado = null,
        Status = StatusOperacao.ERRO,
        Erro = new ErroSistema()
        {
          CodigoErro = "E000A",
          Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacao.Mensagem } })
        }
      };

      return output;
    }
    catch (Exception e)
    {
      return ObterResultadoOperacaoParaExcecao<ObterCaixaCheckoutFilialOutput>.Obter(e);
    }
  }

  /// <summary>
  /// Each rule repeats the earlier lookups to reach its own object, so the rules depend on each
  /// other in this order: code present, branch found, Aditivo found, register found.
  /// </summary>
  public ResultadoValidacao<string> _ExecutarValidacoes(string codigoFilial, EnterpriseDBContext dbContext)
  {
    return new PipelineValidacoes<string>(codigoFilial)
      .Adicionar(_ => !string.IsNullOrEmpty(codigoFilial), "É obrigatório informar o código da filial.")
      .Adicionar(_ => _ObterOidFilialPeloCodigo(codigoFilial, dbContext) != null, $"Filial não encontrada: {codigoFilial}.")
      .Adicionar(_ => _ObterAditivoCaixa(_ObterOidFilialPeloCodigo(codigoFilial, dbContext).Oid, dbContext) != null,
      "Caixa padrão para faturamento não está configurado para esta filial.")
      .Adicionar(_ => _ObterCaixaBancaria(_ObterAditivoCaixa(_ObterOidFilialPeloCodigo(codigoFilial, dbContext).Oid, dbContext).ValorTexto, dbContext) != null,
      "Caixa cadastrado para filial não existe.")
      .Executar();
  }

  public ResultadoOperacao<ObterCaixaCheckoutFilialOutput> _ContinuarAposValidacoes(string codigoFilial, EnterpriseDBContext dbContext)
  {
    // Repeats the same lookup chain the validations used, so it expects all three lookups to
    // return a row.
    var caixa = _ObterCaixaBancaria(_ObterAditivoCaixa(_ObterOidFilialPeloCodigo(codigoFilial, dbContext).Oid, dbContext).ValorTexto, dbContext);

    return new ResultadoOperacao<ObterCaixaCheckoutFilialOutput>
    {
      Erro = null,
      Status = StatusOperacao.SUCESSO,
      Resultado = new ObterCaixaCheckoutFilialOutput()
      {
        CaixaOid = caixa.Oid,
        Nome = caixa.Nome,
        Codigo = caixa.Codigo
      }
    };
  }

  /// <summary>
  /// int.Parse throws on non-numeric ValorTexto; Executar's catch turns that into an error result.
  /// </summary>
  private Func<string, EnterpriseDBContext, Models.CaixaBancaria> _ObterCaixaBancaria = new Memoize<string, EnterpriseDBContext, Models.CaixaBancaria>((oidCaixa, dbContext) =>
  {
    var caixa = dbContext.CaixaBancaria.Where(x => x.Oid == int.Parse(oidCaixa)).SingleOrDefault();
    dbContext.DisposeEntity(caixa);
    return caixa;
  })._();

  private Func<int, EnterpriseDBContext, Models.Aditivo> _ObterAditivoCaixa = new Memoize<int, EnterpriseDBContext, Models.Aditivo>((oidFilial, dbContext) =>
  {
    // SingleOrDefault returns null when no row matches and throws when more than one row exists
    // for this DadoAdicionalOid and branch.
    var aditivo = dbContext.Aditivos.Where(x => x.DadoAdicionalOid == 39434 && x.ItemOid == oidFilial).SingleOrDefault();
    dbContext.DisposeEntity(aditivo);
    return aditivo;
  })._();

  private Func<string, EnterpriseDBContext, Models.Filial> _ObterOidFilialPeloCodigo = new Memoize<string, EnterpriseDBContext, Models.Filial>((codigoFilial, dbContext) =>
  {
    // FromSql sends the interpolated codigoFilial as a SQL parameter; COALESCE maps a null FILIAL
    // to an empty string, and FirstOrDefault takes the first row if codes repeat.
    var filial = dbContext.Filiais.FromSql($"SELECT OID, CGC, CODEMPRESA, COALESCE(FILIAL,'') FILIAL, OIDEMPRESA, NOME FROM FILIALCAD WHERE FILIAL = {codigoFilial}").
    FirstOrDefault();
    dbContext.DisposeEntity(filial);
    return filial;
  })._();
}
