/*
 * Links an item to an associate, a group and a role only through integer Oid references.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ItemRelacionado
    {
        public int AssociadoOid { get; set; }
        public int GrupoOid { get; set; }
        public int ItemOid { get; set; }
        public int Oid { get; set; }
        public int PapelOid { get; set; }
    }
}
