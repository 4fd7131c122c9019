/*
 * Cargo manifest header: number, owner document, name and Rntrc, vehicle plate, and the XML file
 * held as text.
 */
namespace Enterprise.Models
{
    public class ManifestoCarga
    {
        public string Numero { get; set; }
        public string CgcCpfProprietario { get; set; }
        public string NomeProprietario { get; set; }
        public int? RntrcProprietario { get; set; }
        public string Placa { get; set; }
        public string ArquivoXml { get; set; }
    }
}
