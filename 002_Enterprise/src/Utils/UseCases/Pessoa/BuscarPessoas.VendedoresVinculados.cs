/*
 * Lists the sellers whose PessoaOid equals the given person's Oid, as VendedorOutput items sorted
 * by name.
 */
using Enterprise.DB;
using Enterprise.UseCases.Pessoa.Contratos;
using Enterprise.UseCases.Vendedor;

namespace Enterprise.UseCases.Pessoa
{
  public partial class BuscarPessoas
  {
    /// <summary>
    /// Vendedores (VENDEDOCAD) vinculados à pessoa pelo seu Oid.
    /// </summary>
    public static List<VendedorOutput> _ObterVendedoresVinculados(EnterpriseDBContext dbContext, PessoaOutput pessoa)
    {
      // Each item's Oid is the person's Oid from the filter, not a seller key; no linked seller
      // gives an empty list.
      return dbContext.Vendedores
        .Where(v => v.PessoaOid == pessoa.Oid)
        .OrderBy(v => v.Nome)
        .Select(v => new VendedorOutput
        {
          Codigo = v.Codigo,
          Nome = v.Nome.Trim(),
          Oid = v.PessoaOid,
          TipoComissao = v.TipoComissao
        })
        .ToList();
    }
  }
}
