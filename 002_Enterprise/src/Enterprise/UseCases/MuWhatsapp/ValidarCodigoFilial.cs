using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ValidarCodigoFilial
    {
        public bool _(string CodigoFilial, EnterpriseDBContext dBContext)
        {

            if (string.IsNullOrEmpty(CodigoFilial))
            {
                return false;
            }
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
