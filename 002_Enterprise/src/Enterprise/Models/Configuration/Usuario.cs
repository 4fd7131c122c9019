/*
 * Item subtype with a nullable InicioValidade and a Senha string; the override sets ClasseOid from
 * ClassesMasterEn.Usuario.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Usuario : Item
    {
        public DateTime? InicioValidade { get; set; }
        public string Senha { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Usuario;
        }
    }
}
