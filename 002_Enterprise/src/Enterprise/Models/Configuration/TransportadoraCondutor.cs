/*
 * Plain data class holding three strings: CodigoTran, Cpf and Nome.
 */
namespace Enterprise.Models
{
    public class TransportadoraCondutor
    {
        public string CodigoTran { get; set; }
        public string Cpf { get; set; }
        public string Nome { get; set; }
    }
}
