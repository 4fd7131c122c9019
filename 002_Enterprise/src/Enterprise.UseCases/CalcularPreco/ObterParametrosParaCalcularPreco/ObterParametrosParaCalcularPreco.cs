/*
 * Reads the tax parameters used in price calculation from Aditivos in one query that covers the
 * company, the branch and item 1. Item 1 acts as the default when the company or branch value is
 * blank. Text values become booleans (true only for "S") or decimals (0 when unparseable). The
 * file also holds the entry point and validation of ObterUfPorEntidade, which follows the same
 * validate-then-continue pattern.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Models;

namespace Enterprise.UseCases.CalcularPreco;

public class ObterParametrosParaCalcularPreco: IObterParametrosParaCalcularPreco
{
  public ResultadoOperacao<ObterParametrosParaCalcularPrecoOutput> Executar(ObterParametrosParaCalcularPrecoInput dados, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(dados);

      if (!resultadoValidacao.DadosValidos)
        return ResultadoOperacao<ObterParametrosParaCalcularPrecoOutput>.ErroValidacao(resultadoValidacao.Mensagem);

      return _ContinuarAposValidacoes(dados, dbContext);
    }
    catch (Exception e)
    {
      return ObterResultadoOperacaoParaExcecao<ObterParametrosParaCalcularPrecoOutput>.Obter(e);
    }
  } 

  private static ResultadoValidacao<ObterParametrosParaCalcularPrecoInput> _ExecutarValidacoes(ObterParametrosParaCalcularPrecoInput dados)
  {
    // Both Oids must exceed 7; the first failing rule's message becomes the validation error.
    return new PipelineValidacoes<ObterParametrosParaCalcularPrecoInput>(dados)
      .Adicionar(d => d.OidEmpresa > 7, "OidEmpresa deve ser maior que 7.")
      .Adicionar(d => d.OidFilial > 7, "OidFilial deve ser maior que 7.")
      .Executar();
  }

  private static ResultadoOperacao<ObterParametrosParaCalcularPrecoOutput> _ContinuarAposValidacoes(ObterParametrosParaCalcularPrecoInput dados, EnterpriseDBContext dbContext)
  {
    // Item 1 is queried alongside the company and branch so it can serve as the fallback.
    var rItems = new[] { dados.OidEmpresa, dados.OidFilial, 1 };
    var rdefinicoes = new[] 
    { 
      16108
      ,27904
      ,21410
      ,21413
      ,32355
      ,39292
      ,29137
      ,39991
      ,30723
    };
    var aditivos = dbContext.Aditivos.Where(a => rItems.Contains(a.ItemOid) && rdefinicoes.Contains(a.DadoAdicionalOid))
      .Select(a => new { a.ItemOid, a.DadoAdicionalOid, a.ValorTexto }).ToList();

    // Looks up the value for the given item and, when it is blank and fallbackItem is not null,
    // retries with item 1. Only whether fallbackItem is null matters, not its text. The result is
    // trimmed and uppercased, and a missing value becomes "".
    string ObterValor(int oidItem, int rdefinicao, string? fallbackItem = null)
    {
      var valor = aditivos.FirstOrDefault(a => a.ItemOid == oidItem && a.DadoAdicionalOid == rdefinicao)?.ValorTexto;
      if (string.IsNullOrWhiteSpace(valor) && fallbackItem != null)
        valor = aditivos.FirstOrDefault(a => a.ItemOid == 1 && a.DadoAdicionalOid == rdefinicao)?.ValorTexto;
      return (valor ?? "").Trim().ToUpper();
    }

    // A flag is true only for "S" after trimming and uppercasing; "N", blank or any other text
    // gives false.
    bool ObterFlag(int oidItem, int rdefinicao) => ObterValor(oidItem, rdefinicao, "1") == "S";
    // decimal.TryParse uses the current culture; empty or unparseable text, including a value
    // missing on both the item and item 1, gives 0.
    decimal ObterDecimal(int oidItem, int rdefinicao)
    {
      var valorStr = ObterValor(oidItem, rdefinicao, "1");
      return decimal.TryParse(valorStr, out var valor) ? valor : 0;
    }

    var output = new ObterParametrosParaCalcularPrecoOutput()
    {
      ApuraIpi = ObterFlag(dados.OidEmpresa, 16108),
      ApuraIpiCusto = ObterFlag(dados.OidEmpresa, 27904),
      AliquotaCofins = ObterDecimal(dados.OidEmpresa, 21410),
      AliquotaPis = ObterDecimal(dados.OidEmpresa, 21413),
      AbaterPisCofinsNoCusto = ObterFlag(dados.OidEmpresa, 32355),
      AbaterIcmsNoCusto = ObterFlag(dados.OidEmpresa, 39292),
      TratarReducao = ObterFlag(dados.OidFilial, 29137),
      AbaterIcmsNaBasePisCofins = ObterFlag(dados.OidFilial, 39991),
      TratarPisCofins = (aditivos.FirstOrDefault(a => a.ItemOid == 1 && a.DadoAdicionalOid == 30723)?.ValorTexto ?? "").Trim().ToUpper() == "S"
    };

    return new()
    {
      Status = StatusOperacao.SUCESSO,
      Resultado = output
    };
  }
}

public partial class ObterUfPorEntidade: IObterUfPorEntidade
{
  /// <summary>
  /// Runs the same validate-then-continue flow as the other use cases, and any exception becomes an
  /// error result.
  /// </summary>
  public ResultadoOperacao<ObterUfPorEntidadeOutput> Executar(ObterUfPorEntidadeInput dados, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(dados);

      if (!resultadoValidacao.DadosValidos)
        return ResultadoOperacao<ObterUfPorEntidadeOutput>.ErroValidacao(resultadoValidacao.Mensagem);

      return _ContinuarAposValidacoes(dados, dbContext);
    }
    catch (Exception e)
    {
      return ObterResultadoOperacaoParaExcecao<ObterUfPorEntidadeOutput>.Obter(e);
    }
  } 

  private static ResultadoValidacao<ObterUfPorEntidadeInput> _ExecutarValidacoes(ObterUfPorEntidadeInput dados)
  {
    // OidEntidade must exceed 7, the same threshold used for company and branch above.
    return new PipelineValidacoes<ObterUfPorEntidadeInput>(dados)
      .Adicionar(d => d.OidEntidade > 7, "OidEntidade deve ser maior que 7.")
      .Executar();
  }
}
