/*
 * Row built on BaseTabela holding a Placa and the owner's document, name and optional Rntrc
 * number, linked by the CodTran string.
 */
namespace Enterprise.Models
{
    public class ManifestoCargaReboque : BaseTabela
    {
        public string CodTran { get; set; }
        public string CgcCpfProprietario { get; set; }
        public string NomeProprietario { get; set; }
        public int? RntrcProprietario { get; set; }
        public string Placa { get; set; }
    }
}
