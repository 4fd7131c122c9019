/*
 * Returns true only when the branch code has exactly two characters and matches a CodigoFilial in
 * Filiais exactly. The lookup is read-only and untracked.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    using Enterprise.Models;
    public class ValidarCodigoFilial
    {
        // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
        public bool Executar(string CodigoFilial, EnterpriseDBContext dBContext) => _(CodigoFilial, dBContext);

        public bool _(string CodigoFilial, EnterpriseDBContext dBContext)
        {

            if (string.IsNullOrEmpty(CodigoFilial))
            {
                return false;
            }
            // The length check avoids a query for bad codes: "1" or "001" returns false without
            // touching the database.
            if(CodigoFilial.Length != 2)
            {
                return false;
            }
            Filial? filial = dBContext.Filiais
                .AsNoTracking()
                .Where(f => f.CodigoFilial == CodigoFilial)
                .FirstOrDefault();
            return filial != null;
        }
    }
}
