/*
 * Property-only record of strings for codes, document number, address and phone. Its two flags
 * differ: EmiteEtiquetaFreteRapido is a plain bool, and FazMontagem is nullable, so an unset value
 * stays distinct from false.
 */
namespace Enterprise.Models
{
    public class Transportadora
    {
        public string CodigoTran { get; set; }
        public string Nome { get; set; }
        public string CgcCpf { get; set; }
        public string Apelido { get; set; }
        public string Endereco { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string Placa { get; set; }
        public bool EmiteEtiquetaFreteRapido { get; set; }
        public string TipoTransportadora { get; set; }
        public string TipoTransporte { get; set; }
        public bool? FazMontagem { get; set; }
    }
}
