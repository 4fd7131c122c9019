/*
 * Category item forming a tree through CategoriaPaiOid and CategoriaPai and holding its
 * attributes; DefinirClasseOid sets the Categoria class id.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Categoria: Item
    {
        public string NomeInterno { get; set; }        
        public int CategoriaPaiOid { get; set; }
        public Categoria CategoriaPai { get; set; }
        public List<Atributo> Atributos { get; set; }
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Categoria;
        }
    }
}
