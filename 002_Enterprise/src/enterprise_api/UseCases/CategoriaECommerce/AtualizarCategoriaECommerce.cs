/*
 * Updates one e-commerce category, chosen by id, inside a transaction. Executar opens the
 * transaction, runs the validation pipeline and then either applies the changes or builds an E000A
 * error result. The transaction is committed on both of those paths and rolled back when an
 * exception escapes. The category lookup `_ObterCategoria` is a memoized instance field, so the
 * validation step and the update step reach it through the same delegate.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using System.Linq;
using System;

namespace Enterprise.UseCases.CategoriaECommerce {
  public class AtualizarCategoriaECommerce {
    /// <summary>
    /// Returns SUCESSO with the updated entity, ERRO with code E000A when a validation fails, or
    /// the result produced by ObterResultadoOperacaoParaExcecao when an exception is thrown.
    /// </summary>
    public ResultadoOperacao<AtualizarCategoriaECommerceOutput> Executar(int id, AtualizarCategoriaECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {
      try {
        // The transaction is opened before validation so that the lookups and the later
        // SaveChanges run on the same transaction of this context.
        transactionContext.BeginTransaction(dbContext);

        var resultadoValidacao = _ExecutarValidacoes(id, dados, dbContext);

        ResultadoOperacao<AtualizarCategoriaECommerceOutput> resultado;
        if (resultadoValidacao.DadosValidos == true) {
          resultado = _ContinuarAposValidacoes(id, dados, dbContext);
        }
        else {
          resultado = new ResultadoOperacao<AtualizarCategoriaECommerceOutput>();
          resultado.Resultado = null;
          resultado.Status = StatusOperacao.ERRO;
          // The validation message is inserted into the E000A template through the "%mensagem"
          // placeholder.
          resultado.Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }) };
        }

        // The commit also runs on the invalid branch, where no entity has been modified.
        transactionContext.Commit();
        return resultado;
      }
      catch (Exception e) {
        // Any exception from validation, lookup or SaveChanges undoes the transaction and is
        // turned into a result instead of being rethrown.
        transactionContext.Rollback();
        return ObterResultadoOperacaoParaExcecao<AtualizarCategoriaECommerceOutput>.Obter(e);
      }
    }

    public ResultadoValidacao<AtualizarCategoriaECommerceInput> _ExecutarValidacoes(int id, AtualizarCategoriaECommerceInput dados, EnterpriseDBContext dbContext) {
      // Several checks below need the platform, so it is wrapped once per call to
      // `_ExecutarValidacoes` and read through this delegate.
      Func<PlataformaECommerce?> ObterPlataformaECommerce = new MemoizeNoArguments<PlataformaECommerce?>(() => dbContext.PlataformasECommerce.Where(x => x.Oid == dados.OidPlataforma).SingleOrDefault()).Memoize();

      return new PipelineValidacoes<AtualizarCategoriaECommerceInput>(dados)
      .Adicionar(_ => id > 0, "O ID deve ser maior 0.")
      .Adicionar(_ => dados.OidPlataforma > 7, "É obrigatório informar o OidPlataforma.")
      .Adicionar(_ => ObterPlataformaECommerce() != null, $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.")
      .Adicionar(_ => !ObterPlataformaECommerce()!.Desativado!.Value, $"A Plataforma ECommerce de Oid ({dados.OidPlataforma}) está desativada.")
      .Adicionar(_ => _ObterCategoria(id, dbContext) != null, $"Categoria não encontrada para o ID [{id}].")
      .Adicionar(
              _ => _ObterCategoria(id, dbContext)!.PlataformaECommerceOid == dados.OidPlataforma,
              _ => $"O Oid da plataforma informado [{dados.OidPlataforma}] difere do Oid plataforma da Categoria [{_ObterCategoria(id, dbContext)!.PlataformaECommerceOid}]."
          )
      .Executar();
    }

    /// <summary>
    /// This is created once per instance of AtualizarCategoriaECommerce, with its key made from
    /// both the id and the context, and is also used by `_ContinuarAposValidacoes`.
    /// </summary>
    Func<int, EnterpriseDBContext, Enterprise.Models.CategoriaECommerce?> _ObterCategoria = new Memoize<int, EnterpriseDBContext, Enterprise.Models.CategoriaECommerce?>((int id, EnterpriseDBContext dbContext) => dbContext.CategoriasECommerce.Where(x => x.Id == id).SingleOrDefault()).Memoize();

    private ResultadoOperacao<AtualizarCategoriaECommerceOutput> _ContinuarAposValidacoes(int id, AtualizarCategoriaECommerceInput dados, EnterpriseDBContext dbContext) {
      // The null-forgiving operator relies on the validation having found the category for this
      // id.
      var categoriaECommerce = _ObterCategoria(id, dbContext)!;

      // A null or non-positive value keeps the stored field. For example, Codigo = null or 0
      // leaves the current code, while Codigo = 12 replaces it with 12. CodigoCatalogo follows the
      // same rule.
      categoriaECommerce.Codigo = dados.Codigo.GetValueOrDefault() > 0 ? dados.Codigo!.Value : categoriaECommerce.Codigo;
      categoriaECommerce.CodigoCatalogo = dados.CodigoCatalogo.GetValueOrDefault() > 0 ? dados.CodigoCatalogo!.Value : categoriaECommerce.CodigoCatalogo;
      // A null, empty or whitespace-only Nome such as "  " keeps the current name.
      categoriaECommerce.Nome = !string.IsNullOrWhiteSpace(dados.Nome) ? dados.Nome : categoriaECommerce.Nome;

      dbContext.Update(categoriaECommerce);
      // The changes are written inside the open transaction and only become final at the Commit in
      // Executar.
      dbContext.SaveChanges();

      return new ResultadoOperacao<AtualizarCategoriaECommerceOutput> {
        Resultado = new AtualizarCategoriaECommerceOutput { CategoriaECommerce = categoriaECommerce },
        Erro = null,
        Status = StatusOperacao.SUCESSO
      };
    }
  }

  public record AtualizarCategoriaECommerceOutput {
    public Enterprise.Models.CategoriaECommerce CategoriaECommerce;
  }

  /// <summary>
  /// OidPlataforma has to match the category's own platform. The other fields are optional partial
  /// updates.
  /// </summary>
  public record AtualizarCategoriaECommerceInput {
    public Int32 OidPlataforma { get; set; }
    public Int32? Codigo { get; set; }
    public String? Nome { get; set; }
    public Int32? CodigoCatalogo { get; set; }
  }
}
