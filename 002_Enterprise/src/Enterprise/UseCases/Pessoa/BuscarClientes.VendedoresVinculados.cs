using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.UseCases.Pessoa.Contratos;
using Enterprise.UseCases.Vendedor;

namespace Enterprise.UseCases.Pessoa
{
    public partial class BuscarClientes
    {
        /// <summary>
        /// Vendedores (VENDEDOCAD) vinculados ao cliente pelo seu Oid (mesma regra de BuscarPessoas).
        /// </summary>
        private static List<VendedorOutput> _ObterVendedoresVinculados(EnterpriseDBContext dbContext, PessoaOutput cliente)
            => BuscarPessoas._ObterVendedoresVinculados(dbContext, cliente);
    }
}
