/*
 * Inserts or replaces one entry in a price composition list supplied by the caller and returns the
 * new list without saving anything. After OidTipoPesquisa is validated, it settles the calculation
 * type and reads four S/N indicators for the search type from Aditivos. It then builds the item
 * and upserts it by OidTipoPesquisa into a copy of the input list.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Oids;

namespace Enterprise.UseCases.CalcularPreco;

public class InserirComposicao: IInserirComposicao
{
  public ResultadoOperacao<InserirComposicaoOutput> Executar(InserirComposicaoInput dados, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(dados);

      if (!resultadoValidacao.DadosValidos)
        return ResultadoOperacao<InserirComposicaoOutput>.ErroValidacao(resultadoValidacao.Mensagem);

      return _ContinuarAposValidacoes(dados, dbContext);
    }
    catch (Exception e)
    {
      return ObterResultadoOperacaoParaExcecao<InserirComposicaoOutput>.Obter(e);
    }
  } 

  private static ResultadoValidacao<InserirComposicaoInput> _ExecutarValidacoes(InserirComposicaoInput dados)
  {
    return new PipelineValidacoes<InserirComposicaoInput>(dados)
      .Adicionar(d => d.OidTipoPesquisa > 0, "OidTipoPesquisa deve ser maior que zero.")
      .Executar();
  }

  private static ResultadoOperacao<InserirComposicaoOutput> _ContinuarAposValidacoes(InserirComposicaoInput dados, EnterpriseDBContext dbContext)
  {
    // A null or non-positive OidCalculo falls back to the search type's stored OidCalculo, and
    // then to PERCENTUAL. For example, OidCalculo = 0 with no TiposPesquisa row or a null column
    // gives PERCENTUAL.
    var oidCalculo = (dados.OidCalculo ?? 0) <= 0 ? 
      dbContext.TiposPesquisa.Where(t => t.Oid == dados.OidTipoPesquisa).Select(t => t.OidCalculo).FirstOrDefault() ?? Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL : dados.OidCalculo;

    var fretes = _ObterIndicadoresDoTipoPesquisa(dados.OidTipoPesquisa, dbContext);
    // Copying keeps the caller's list unchanged; the upsert below only replaces or appends
    // references in this copy.
    var composicoes = new List<ItemComposicao>(dados.Composicoes);
    // FindIndex returns -1 when no entry has this OidTipoPesquisa, and the item is then appended.
    var indiceExistente = composicoes.FindIndex(x => x.OidTipoPesquisa == dados.OidTipoPesquisa);
    var itemComposicao = new ItemComposicao()
    {
      OidTipoPesquisa = dados.OidTipoPesquisa,
      Valor = dados.Valor,
      OidCalculo = oidCalculo.Value,
      PercBaseCalcIpi = dados.PercBaseCalcIpi == 0 ? 1 : dados.PercBaseCalcIpi,
      FreteNaoInclusoImportacao = fretes.FreteNaoInclusoImportacao,
      FreteNaoIncluso = fretes.FreteNaoIncluso,
      SomarStSobreFreteNaoIncluso = fretes.SomarStSobreFreteNaoIncluso,
      RecuperaPisCofins = fretes.RecuperaPisCofins
    };

    // Only the first matching entry is replaced; later duplicates stay in the list.
    if (indiceExistente >= 0)
      composicoes[indiceExistente] = itemComposicao;
    else  
      composicoes.Add(itemComposicao);

    return new()
    {
      Status = StatusOperacao.SUCESSO,
      Resultado = new()
      {
        Composicoes = composicoes
      }
    };
  }

  /// <summary>
  /// Loads all four indicators in one query. Each becomes "S" only when the trimmed, uppercased
  /// text is "S"; a missing row, null text or any other value gives "N". For example, " s " gives
  /// "S" and "Sim" gives "N".
  /// </summary>
  internal static (string FreteNaoInclusoImportacao, string FreteNaoIncluso, string SomarStSobreFreteNaoIncluso, string RecuperaPisCofins) _ObterIndicadoresDoTipoPesquisa(int oidTipoPesquisa, EnterpriseDBContext dbContext)
  {
    var rdefinicoes = new[] { 38245, 38844, 41408, 38843 };
    var aditivos = dbContext.Aditivos.Where(a => a.ItemOid == oidTipoPesquisa && rdefinicoes.Contains(a.DadoAdicionalOid))
      .Select(a => new { a.DadoAdicionalOid, a.ValorTexto }).ToList();

    string ObterIndicador(int rdefinicao) => aditivos.FirstOrDefault(a => a.DadoAdicionalOid == rdefinicao)?.ValorTexto?.Trim().ToUpper() == "S" ? "S" : "N";

    return (
      ObterIndicador(38245),
      ObterIndicador(38844),
      ObterIndicador(41408),
      ObterIndicador(38843)
    );
  }
}
