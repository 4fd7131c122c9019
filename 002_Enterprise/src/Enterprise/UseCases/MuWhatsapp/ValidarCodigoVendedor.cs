using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ValidarCodigoVendedor
    {
        public bool _(string codigoVendedor, EnterpriseDBContext dBContext)
        {
            if (string.IsNullOrEmpty(codigoVendedor))
            {
                return false;
            }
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
