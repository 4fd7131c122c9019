/*
 * Extends Pessoa with RelacionaObraLojaCompra links and sets ClasseOid 46 instead of 44.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class PessoaJuridica : Pessoa
    {
        public IList<RelacionaObraLojaCompra> ObrasLojasCompra { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 46;
        }
    }
}
