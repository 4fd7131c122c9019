/*
 * Searches people through Entity Framework: each input filter narrows one IQueryable,
 * SomenteDadosBasicos picks which related data loads and how rows become PessoaOutput, and
 * IncluirDadosVendedoresVinculados attaches linked sellers afterwards. Executar turns any
 * exception, including one raised while the query runs, into a ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Pessoa.Conversores;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa
{
  public partial class BuscarPessoas
  {
    public ResultadoOperacao<BuscarPessoasOutput> Executar(
      BuscarPessoasInput filtros,
      EnterpriseDBContext dbContext
    )
    {
      try
      {
        return _ObterNoBanco(filtros, dbContext);
      }
      catch (Exception ex)
      {
        return ObterResultadoOperacaoParaExcecao<BuscarPessoasOutput>.Obter(ex);
      }
    }

    public ResultadoOperacao<BuscarPessoasOutput> _ObterNoBanco(
      BuscarPessoasInput filtros,
      EnterpriseDBContext dbContext
    )
    {
      // A null input becomes an empty record, so every text filter is skipped and Oid 0 applies.
      filtros = filtros ?? new();

      IQueryable<Enterprise.Models.Pessoa> query = dbContext.Pessoas.Select(p => p);
      // Example: Oid 10 keeps only oid 10, while Oid 0 or 5 keeps every row whose oid is above 7.
      query = query.Where(p => filtros.Oid > 7 ? p.Oid == filtros.Oid : p.Oid > 7); // O objeto de oid 1 não deve aparecer para usuários em uma busca sem oid
      query = query.Where(p => string.IsNullOrEmpty(filtros.Nome) || p.Nome!.StartsWith(filtros.Nome)); // Não é Contains diretamente para ficar compatível com Npgsql
      query = query.Where(p => string.IsNullOrEmpty(filtros.RazaoSocial) || p.RazaoSocial!.StartsWith(filtros.RazaoSocial)); // Não é Contains diretamente para ficar compatível com Npgsql
      query = query.Where(p => string.IsNullOrEmpty(filtros.CpfCnpj) || p.Identificador == filtros.CpfCnpj);
      // Celular is a substring match on communications of category 1075, not on a person column.
      query = query.Where(p => string.IsNullOrEmpty(filtros.Celular) || p.Comunicacoes.Any(c => (c.CategoriaOid == 1075 && c.Valor!.Contains(filtros.Celular!))));
      
      // "PF" gives class 45 and "PJ" gives 46; an empty or any other value accepts both, so other
      // classes never appear.
      query = query.Where(p => !string.IsNullOrEmpty(filtros.TipoPessoa)
                                ? filtros.TipoPessoa == "PF"
                                  ? p.ClasseOid == 45
                                  : filtros.TipoPessoa == "PJ"
                                    ? p.ClasseOid == 46
                                    : p.ClasseOid == 45 || p.ClasseOid == 46
                                : p.ClasseOid == 45 || p.ClasseOid == 46
                           );

      var classificacoes = filtros?.Classificacoes;
      // Each id adds its own Where, so a person must carry every listed category; a null or empty
      // list adds none.
      classificacoes?.ForEach(categoriaOid => query = query.Where(p => p.Classificacoes.Any(c => c.CategoriaOid == categoriaOid)));

      query = (filtros?.SomenteDadosBasicos ?? false) ? 
        query.Include(p => p.Vendedores) :
        query.Include(p => p.Classificacoes)
              .Include(p => p.Enderecos)
              .ThenInclude(e => e.Cidade)
              .ThenInclude(x => x.Provincia)
              .Include(p => p.Enderecos)
              .ThenInclude(e => e.Classificacoes)
              .ThenInclude(cl => cl.Categoria)
              .Include(p => p.Enderecos)
              .ThenInclude(e => e.Aditivos)
              .Include(p => p.Aditivos)
              .ThenInclude(a => a.DadoAdicional)
              .Include(p => p.Comunicacoes);

      // The lambdas defer execution: nothing reaches the database until pessoasExecutar runs in
      // the result below.
      Func<List<PessoaOutput>> pessoasExecutar = (filtros?.SomenteDadosBasicos ?? false) ?
        () =>
        {
          // Only four columns are selected in SQL; mapping to PessoaOutput happens in memory after
          // ToList.
          var retorno = query.Select(p => new { p.Oid, p.Nome, p.RazaoSocial, p.Identificador }).ToList().Select(p => new PessoaOutput
          {
            Oid = p.Oid,
            Nome = p.Nome,
            RazaoSocial = p.RazaoSocial,
            CpfCnpj = p.Identificador,
          }).ToList();

          if (filtros?.IncluirDadosVendedoresVinculados ?? false) 
          { 
            // Runs one _ObterVendedoresVinculados call per returned person, after the main query
            // has been read.
            retorno.ForEach(p => p.Vendedores = _ObterVendedoresVinculados(dbContext, p)); 
          }

          return retorno;
        } :
        () =>
        {
          // The converter runs as the final projection, receiving each Pessoa entity.
          var retorno = query.Select(c => ConversorPessoaOutput.ConverterObjetoPessoaEmPessoaOutput(c)).ToList();
          if (filtros?.IncluirDadosVendedoresVinculados ?? false)
          {
            retorno.ForEach(p => p.Vendedores = _ObterVendedoresVinculados(dbContext, p));
          }

          return retorno;
        };

      return new ResultadoOperacao<BuscarPessoasOutput>
      {
        Erro = null,
        Status = StatusOperacao.SUCESSO,
        Resultado = new BuscarPessoasOutput { Pessoas = pessoasExecutar() },
      };
    }


  }
}
