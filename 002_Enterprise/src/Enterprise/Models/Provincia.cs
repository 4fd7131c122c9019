using System.Collections.Generic;

namespace Enterprise.Models
{
    /// <summary>
    /// Unidade da federação (tabela PROVINCIA); a sigla é a UF.
    /// </summary>
    public class Provincia : Item
    {
        public string Sigla { get; set; }
        public IList<Cidade> Cidades { get; set; }

        protected override void DefinirClasseOid()
        {
            // The ClasseOid follows the enum member, so changing that enum value changes the class
            // stored for provinces.
            ClasseOid = (int)ClassesMasterEn.Provincia;
        }
    }
}
