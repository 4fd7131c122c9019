/*
 * Movement record built on Item, carrying financial act, chart and group oids, an external name,
 * optional date, a double? Contabilizado, a file name and two order numbers.
 */
using Enterprise.DB;
using Enterprise.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Enterprise.Models
{
    public class Movimento : Item
    {
        public int AtoFinanceiroOid { get; set; }
        public int PlanoContasOid { get; set; }
        public int GrupoOid { get; set; }
        public string NomeExterno { get; set; }
        public DateTime? Data { get; set; }
        public double? Contabilizado { get; set; }
        public string Arquivo { get; set; }
        public int TwNumOrdNfe { get; set; }
        public int TwNumOrdNfs { get; set; }
        /// <summary>
        /// Overrides the Item hook so ClasseOid is set from the Movimento entry of ClassesMasterEn,
        /// cast to int.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Movimento;
        }
    }
}
