/*
 * Message record keyed by CodigoMensagem, carrying a ClassificacaoFiscal, two descriptions, a Tipo
 * and an UsoDaMensagem string, none of them validated here.
 */
namespace Enterprise.Models
{
    public class Mensagem
    {
        public string CodigoMensagem { get; set; }
        public string ClassificacaoFiscal { get; set; }
        public string DescricaoCodigoMensagem { get; set; }
        public string DescricaoMensagem { get; set; }
        public string Tipo { get; set; }
        public string UsoDaMensagem { get; set; }
    }
}
