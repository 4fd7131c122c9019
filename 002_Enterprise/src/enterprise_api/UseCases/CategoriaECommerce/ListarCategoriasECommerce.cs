/*
 * Lists the e-commerce categories of one platform, filtered by optional criteria. Executar
 * validates the platform, then builds a single EF Core query from the filters and returns the rows
 * ordered by Id. Failed validation produces an E000A error result, and exceptions are converted
 * into a result. No transaction is opened, because this path only reads data.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Enterprise.UseCases.CategoriaECommerce {
  public class ListarCategoriasECommerce {
    /// <summary>
    /// Returns SUCESSO with a list, which can be empty, or ERRO with E000A. Exceptions are mapped
    /// by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<ListarCategoriasECommerceOutput> Executar(ListarCategoriasECommerceInput filtros, EnterpriseDBContext dbContext) {
      try {
        var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

        ResultadoOperacao<ListarCategoriasECommerceOutput> resultado;
        if (resultadoValidacao.DadosValidos == true) {
          resultado = _ContinuarAposValidacoes(filtros, dbContext);
        }
        else {
          resultado = new ResultadoOperacao<ListarCategoriasECommerceOutput>();
          resultado.Resultado = null;
          resultado.Status = StatusOperacao.ERRO;
          resultado.Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }) };
        }
        return resultado;
      }
      catch (Exception e) {
        return ObterResultadoOperacaoParaExcecao<ListarCategoriasECommerceOutput>.Obter(e);
      }
    }

    public ResultadoValidacao<ListarCategoriasECommerceInput> _ExecutarValidacoes(ListarCategoriasECommerceInput filtros, EnterpriseDBContext dbContext) {
      // The delegate lets the existence check and the disabled check share the platform lookup for
      // filtros.OidPlataforma.
      Func<PlataformaECommerce?> ObterPlataformaECommerce = new MemoizeNoArguments<PlataformaECommerce?>(() => dbContext.PlataformasECommerce.Where(x => x.Oid == filtros.OidPlataforma).SingleOrDefault()).Memoize();

      return new PipelineValidacoes<ListarCategoriasECommerceInput>(filtros)
      .Adicionar(_ => filtros.OidPlataforma > 7, "É obrigatório informar o OidPlataforma.")
      .Adicionar(_ => ObterPlataformaECommerce() != null, $"Plataforma ECommerce não encontrada para o OidPlataforma ({filtros.OidPlataforma}) informado.")
      .Adicionar(_ => !ObterPlataformaECommerce()!.Desativado!.Value, $"A Plataforma ECommerce de Oid ({filtros.OidPlataforma}) está desativada.")
      .Executar();
    }

    private ResultadoOperacao<ListarCategoriasECommerceOutput> _ContinuarAposValidacoes(ListarCategoriasECommerceInput filtros, EnterpriseDBContext dbContext) {
      var resultadoDb = _ObterDadosNoBanco(filtros, dbContext);
      return new ResultadoOperacao<ListarCategoriasECommerceOutput> {
        Resultado = new ListarCategoriasECommerceOutput { CategoriasECommerce = resultadoDb },
        Erro = null,
        Status = StatusOperacao.SUCESSO
      };
    }

    private List<Enterprise.Models.CategoriaECommerce> _ObterDadosNoBanco(ListarCategoriasECommerceInput filtros, EnterpriseDBContext dbContext) {
      // The Include loads each category's parent category with the rows. The platform filter is
      // always applied, while the filters that follow are optional.
      var query = dbContext.CategoriasECommerce.Include(x => x.CategoriaECommercePai).Where(x => x.PlataformaECommerceOid == filtros.OidPlataforma);

      // A null or non-positive Id or Codigo adds no condition.
      query = (filtros.Id.GetValueOrDefault() > 0) ? query.Where(x => x.Id == filtros.Id!.Value) : query;
      query = (filtros.Codigo.GetValueOrDefault() > 0) ? query.Where(x => x.Codigo == filtros.Codigo!.Value) : query;
      // When Nome is null or empty the predicate is true for every row. Otherwise it is a prefix
      // match, so "Ele" matches "Eletrônicos".
      query = query.Where(x => (!string.IsNullOrEmpty(filtros.Nome) ? x.Nome.StartsWith(filtros.Nome) : true));
      query = (filtros.IdCategoriaPai.GetValueOrDefault() > 0) ? query.Where(x => x.CategoriaECommercePaiId == filtros.IdCategoriaPai!.Value) : query;
      // CodigoCatalogo has three cases: null means no filter; 0 matches rows whose catalog code is
      // null or 0; any other value, such as 5, matches only catalog code 5.
      query = (!filtros.CodigoCatalogo.HasValue) ? query : (filtros.CodigoCatalogo.Value == 0) ? query.Where(x => (x.CodigoCatalogo ?? 0) == 0) : query.Where(x => x.CodigoCatalogo == filtros.CodigoCatalogo.Value);
      // Ordering by Id gives the list a deterministic order.
      query = query.OrderBy(x => x.Id);

      return query.ToList();
    }
  }

  public class ListarCategoriasECommerceOutput {
    public List<Enterprise.Models.CategoriaECommerce>? CategoriasECommerce;
  }

  /// <summary>
  /// Every filter except OidPlataforma is optional, and the query ignores it when it is null or not
  /// positive. The exception is CodigoCatalogo, where 0 has a meaning of its own.
  /// </summary>
  public class ListarCategoriasECommerceInput {
    public Int32? Id { get; set; }
    public Int32 OidPlataforma { get; set; }
    public Int32? Codigo { get; set; }
    public Int32? IdCategoriaPai { get; set; }
    public String? Nome { get; set; }
    public Int32? CodigoCatalogo { get; set; }
  }
}
