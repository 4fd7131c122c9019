/*
 * Plain data holder for one person: name, Cpf, split street address, phone, email and Crc, keyed
 * by the integer IdContabilista; nothing here validates or formats the strings.
 */
namespace Enterprise.Models
{
    public class MUEFDPContabilista
    {
        public int IdContabilista { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Rua { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public string Crc { get; set; }
    }
}
