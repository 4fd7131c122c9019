/*
 * Models an input material as a kind of Item, adding category, unit, type, formula and fiscal
 * codes. Its ClasseOid is fixed to the Insumo class. Its defaults run Item's checks first, then
 * replace missing text with empty strings and cut each to 254 characters.
 */
#region Usings
using Enterprise.Web;
using GalraRo.Core;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enterprise.DB;
using Enterprise.UseCases;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  escopoInsumo
     */
    public class Insumo : Item
    {
        public int CategoriaOid { get; set; }
        public int UnidadeOid { get; set; }
        public string CodigoExterno { get; set; }
        public int TipoInsumoOid { get; set; }
        public string Formula { get; set; }
        public string CodigoNCM { get; set; }
        public string CodigoExtIPI { get; set; }
        public decimal? AliquotaICMS { get; set; }

        /// <summary>
        /// Called by the Item constructor and again by Item.DefinirValoresPadrao, so every instance
        /// carries the Insumo class id.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Insumo;
        }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext? dbContext = null)
        {
            // Runs first so that Item's null-user and ClasseOid checks can throw before any field
            // here is touched.
            base.DefinirValoresPadrao(usuario, dbContext);
            // Each pair makes the text non-null before reading Length, so the truncation after it
            // cannot see null.
            if (string.IsNullOrWhiteSpace(CodigoExterno)) CodigoExterno = string.Empty;
            if (CodigoExterno.Length > 254) CodigoExterno = CodigoExterno.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(Formula)) Formula = string.Empty;
            if (Formula.Length > 254) Formula = Formula.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CodigoNCM)) CodigoNCM = string.Empty;
            if (CodigoNCM.Length > 254) CodigoNCM = CodigoNCM.Substring(0, 254);
            if (string.IsNullOrWhiteSpace(CodigoExtIPI)) CodigoExtIPI = string.Empty;
            if (CodigoExtIPI.Length > 254) CodigoExtIPI = CodigoExtIPI.Substring(0, 254);
        }
    }
}
