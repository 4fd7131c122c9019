/*
 * Holds an XML document as a string against a NumeroOrdem, tagged by an integer TipoXml.
 */
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models
{
    public class NotaEletronicaXml
    {
        public int NumeroOrdem { get; set; }
        public string ArquivoXml { get; set; }
        public int TipoXml { get; set; }
    }
}
