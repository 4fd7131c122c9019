/*
 * Returns true only when the seller code has exactly five characters and matches a Codigo in
 * Vendedores exactly. The lookup is read-only and untracked.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    using Enterprise.Models;
    public class ValidarCodigoVendedor
    {
        // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
        public bool Executar(string codigoVendedor, EnterpriseDBContext dBContext) => _(codigoVendedor, dBContext);

        public bool _(string codigoVendedor, EnterpriseDBContext dBContext)
        {
            if (string.IsNullOrEmpty(codigoVendedor))
            {
                return false;
            }
            // Codes of the wrong length, such as "1234" or "123456", return false before any query
            // runs.
            if (codigoVendedor.Length != 5)
            {
                return false;
            }
            Vendedor? vendedor = dBContext.Vendedores
                .AsNoTracking()
                .Where(v => v.Codigo == codigoVendedor)
                .FirstOrDefault();

            return vendedor != null;
        }
    }
}
