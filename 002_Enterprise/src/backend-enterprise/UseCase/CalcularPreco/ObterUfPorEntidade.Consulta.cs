using System.Linq;
using Enterprise.DB;
using Enterprise.Oids;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Consulta da UF de uma entidade (pessoa: filial, fornecedor): sigla da província do endereço comercial;
/// sem endereço comercial com UF, a de qualquer endereço da pessoa; sem nenhum, vazio.
/// </summary>
public partial class ObterUfPorEntidade
{
  private static ResultadoOperacao<ObterUfPorEntidadeOutput> _ContinuarAposValidacoes(ObterUfPorEntidadeInput dados, EnterpriseDBContext dbContext)
  {
    var enderecos = dbContext.Enderecos
      .Where(e => e.PessoaOid == dados.OidEntidade
                  && e.Cidade != null && e.Cidade.Provincia != null
                  && e.Cidade.Provincia.Sigla != null && e.Cidade.Provincia.Sigla != string.Empty);

    var uf = enderecos
               .Where(e => e.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL))
               .Select(e => e.Cidade.Provincia.Sigla)
               .FirstOrDefault()
             ?? enderecos.Select(e => e.Cidade.Provincia.Sigla).FirstOrDefault();

    return ResultadoOperacao<ObterUfPorEntidadeOutput>.Sucesso(new ObterUfPorEntidadeOutput
    {
      Uf = uf?.Trim().ToUpper() ?? ""
    });
  }
}
