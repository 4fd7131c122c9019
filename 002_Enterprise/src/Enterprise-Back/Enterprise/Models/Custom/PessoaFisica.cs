/*
 * Extends Pessoa with RelacionaObraTecnico links and replaces the inherited ClasseOid 44 with 45.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class PessoaFisica : Pessoa
    {
        public IList<RelacionaObraTecnico> RelacionamentoObrasTecnicos { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 45;
        }
    }
}
