/*
 * Data class with the transport data for an NF-e ordem: Cpf, name, address, Municipio, Uf, Rntc,
 * Placa and an optional freight modality.
 */
namespace Enterprise.Models
{
    public class DadosTransporteNfe
    {
        public int NumeroDeOrdem { get; set; }
        public string Cpf { get; set; }
        public string Nome { get; set; }
        public string Endereco { get; set; }
        public string Municipio { get; set; }
        public string Uf { get; set; }
        public string Rntc { get; set; }
        public string Placa { get; set; }
        public TipoDoFrete? ModalidadeFrete { get; set; }
    }
}
