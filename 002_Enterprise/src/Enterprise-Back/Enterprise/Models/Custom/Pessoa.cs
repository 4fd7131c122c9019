/*
 * Base person item with a company name, an identifier and lists of addresses,
 * RelacionaObraIndicador links and sellers. It sets ClasseOid to 44, which both subclasses
 * override.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Pessoa : Item
    {
        public string RazaoSocial { get; set; }

        public string Identificador { get; set; }

        public IList<Endereco> Enderecos { get; set; }

        public IList<RelacionaObraIndicador> ObrasIndicadores { get; set; }

        public IList<Vendedor> Vendedores { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 44;
        }
    }
}
