/*
 * An Item subtype that stores external content as bytes or text, with a type number and an
 * attachment.
 */
#region Usings
using GalraRo.Core;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enterprise.UseCases;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemExterno     
     */
    public class ItemExterno : Item
    {
        public byte[] Dado { get; set; }
        public string DadoTexto { get; set; }
        public int RTipo { get; set; }
        public Anexo Anexo { get; set; }

        /// <summary>
        /// Fixes ClasseOid to the ItemExterno class for every instance.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.ItemExterno;
        }
    }
}
