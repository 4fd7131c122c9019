/*
 * Location data for an NF-e, numbered by NumeroDeOrdem and typed by TipoLocal. It holds street,
 * municipality with its IBGE code, state, postal code, CNPJ, state registration, e-mail, and
 * country with its IBGE code. Telefone is a nullable decimal rather than text.
 */
namespace Enterprise.Models
{
    public class DadosLocalNFe
    {
        public int NumeroDeOrdem { get; set; }
        public string TipoLocal { get; set; }
        public string CodigoMunicipioIBGE { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Nome { get; set; }
        public string Municipio { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public decimal? Telefone { get; set; }
        public string Email { get; set; }
        public string CodigoIBGEDoPais { get; set; }
        public string Pais { get; set; }
    }
}
