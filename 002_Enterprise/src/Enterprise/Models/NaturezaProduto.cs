/*
 * Product nature lookup with string Codigo, Descricao and a single-character Situacao; no key
 * attribute is declared here.
 */
using Enterprise.DB;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Enterprise.Models
{
    public class NaturezaProduto
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public char Situacao { get; set; }
    }
}
