/*
 * Lists products with their supplier and any per-branch "sell without available quantity" setting,
 * returning one row per product and branch setting. Executar validates the input, then
 * _ContinuarAposValidacoes builds a single composable LINQ query against the context, narrows it
 * with each optional Input filter, and materialises it into OutputItem rows. The query only reads
 * from the context and changes nothing in it.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Produto
{
  public class BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial : IBuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial
  {
    /// <summary>
    /// Any exception from validation or from running the query is turned into a failure result by
    /// the catch rather than propagated to the caller.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
    {
      try
      {
        var validar = _ExecutarValidacoes(input, out ErroSistema? erroSistema);
        // When validation fails, _ExecutarValidacoes has always assigned erroSistema, which is why
        // the null-forgiving operator holds here.
        if (!validar) return ResultadoOperacao<Output>.Falha(erroSistema!);

        var resultado = _ContinuarAposValidacoes(input, dbContext);
        return ResultadoOperacao<Output>.Sucesso(resultado);
      }
      catch (Exception excecao)
      {
        return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
      }
    }

    /// <summary>
    /// The only rule checked is that input is not null; on failure the pipeline message is
    /// substituted into the E000A template.
    /// </summary>
    private static Boolean _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
      var dadosValidos = new PipelineValidacoes<Input>(input)
      .Adicionar(x => x is not null, "Dados de entrada inválidos.")
      .Executar();

      if (!dadosValidos.DadosValidos)
      {
        erroSistema = new ErroSistema()
        {
          CodigoErro = "E000A",
          Mensagem = new ObterMensagemErro().Executar("E000A", new()
        {
          { "%mensagem", dadosValidos.Mensagem }
        })
        };
        return false;
      }
      erroSistema = null;
      return true;
    }

    /// <summary>
    /// Each filter composes onto the same IQueryable, so nothing reaches the database until ToList,
    /// and all filters end up in one query.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
    {
      // The inner join drops products with no matching person, while GroupJoin plus DefaultIfEmpty
      // acts as a left join on branch settings: a product configured for branches 01 and 02 yields
      // two rows, and an unconfigured product yields one row with a null
      // ProdutoSemDisponibilidade.
      var listagem = dbContext.Produtos
          .Join(dbContext.Pessoas,
            a => a.OidFornecedor,
            b => b.Oid,
            (a, b) => new { Produto = a, Fornecedor = b })
          .GroupJoin(dbContext.ProdutosSemDisponibilidade,
            a => a.Produto.Codigo,
            b => b.CodigoProduto,
            (a, b) => new { Produto = a.Produto, Fornecedor = a.Fornecedor, ProdutoSemDisponibilidade = b })
          .SelectMany(p => p.ProdutoSemDisponibilidade.DefaultIfEmpty(),
            (a, b) => new { Produto = a.Produto, Fornecedor = a.Fornecedor, ProdutoSemDisponibilidade = b });

      if (input.CodigosProdutos.IsNotNullOrEmpty())
      {
        listagem = listagem.Where(p => input.CodigosProdutos!.Contains(p.Produto.Codigo));
      }

      if (input.FornecedorOid.HasValue)
      {
        // The supplier filter applies only when the value is greater than 7; a value of 7 or lower
        // leaves every supplier in the list.
        if (input.FornecedorOid.Value > 7)
        {
          listagem = listagem.Where(p => p.Produto.OidFornecedor == input.FornecedorOid.Value);
        }
      }

      if (input.Classe.IsNotWhiteSpace())
      {
        listagem = listagem.Where(p => p.Produto.ClasseProduto == input.Classe);
      }

      if (input.CodigosFiliais.IsNotNullOrEmpty())
      {
        listagem = listagem.Where(p => input.CodigosFiliais!.Contains(p.ProdutoSemDisponibilidade.CodigoFilial));
      }

      // A branch-code filter also forces this, so unconfigured products never appear when branches
      // are requested.
      if (input.ListarProdutosConfiguradosFilial == true || input.CodigosFiliais.IsNotNullOrEmpty())
      {
        listagem = listagem.Where(p => p.ProdutoSemDisponibilidade != null);
      }

      var lista = listagem.OrderBy(p => p.Produto.Codigo)
        .ThenBy(p => p.Fornecedor.Nome)
        .ThenBy(p => p.ProdutoSemDisponibilidade.CodigoFilial)
        .Select(p => new OutputItem()
        {
          CodigoProduto = p.Produto.Codigo,
          Referencia = p.Produto.Referencia.TrimEnd(),
          Descricao = p.Produto.Complemento.DescricaoLonga.TrimEnd(),
          FornecedorOid = p.Produto.OidFornecedor,
          Fornecedor = p.Fornecedor.Nome.TrimEnd(),
          VendaSemQuantidadeDisponivelProduto = p.Produto.VendaSemQuantidadeDisponivel ?? false,
          IdProdutoSemDisponibilidade = p.ProdutoSemDisponibilidade.Id,
          CodigoFilial = p.ProdutoSemDisponibilidade.CodigoFilial,
          VendaSemQuantidadeDisponivelFilial = p.ProdutoSemDisponibilidade.VendaSemQuantidadeDisponivel
        }).ToList();

      return new Output()
      {
        Itens = lista
      };
    }

    public record Input
    {
      public List<string>? CodigosProdutos { get; set; }
      public int? FornecedorOid { get; set; }
      public string? Classe { get; set; }
      public List<string>? CodigosFiliais { get; set; }
      public bool? ListarProdutosConfiguradosFilial { get; set; }
    }

    public record Output
    {
      public List<OutputItem> Itens { get; set; } = null!;
    }

    public record OutputItem
    {
      public string CodigoProduto { get; set; } = null!;
      public string Referencia { get; set; } = null!;
      public string Descricao { get; set; } = null!;
      public int? FornecedorOid { get; set; }
      public string Fornecedor { get; set; }  = null!;
      public bool VendaSemQuantidadeDisponivelProduto { get; set; }
      /// <summary>
      /// Null for rows that come from a product without any branch setting.
      /// </summary>
      public int? IdProdutoSemDisponibilidade { get; set; }
      public string CodigoFilial { get; set; } = null!;
      public bool? VendaSemQuantidadeDisponivelFilial { get; set; }
    }
  }
}
