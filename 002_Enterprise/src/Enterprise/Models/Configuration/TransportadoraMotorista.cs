/*
 * Plain data class made only of strings, including CodigoTransporte and CgcCpf, with no parsing,
 * formatting or length checks, so callers decide what each text may hold.
 */
namespace Enterprise.Models
{
    public class TransportadoraMotorista
    {
        public string CodigoTransporte { get; set; }
        public string CgcCpf { get; set; }
        public string Nome { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string NumeroRegistro { get; set; }
        public string NumeroHabilitacao { get; set; }
        public string Observacao { get; set; }
    }
}
