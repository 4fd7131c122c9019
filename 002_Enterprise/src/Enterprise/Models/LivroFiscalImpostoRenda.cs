/*
 * Income tax fiscal book entry derived from Item. It holds only int Oids for source document,
 * client, branch, guide document, situation, document type and nature, without navigation
 * properties.
 */
namespace Enterprise.Models
{
    public class LivroFiscalImpostoRenda : Item
    {
        public int OidDocumentoOrigem { get; set; }
        public int OidCliente { get; set; }
        public int OidFilial { get; set; }
        public int OidDocumentoGuia { get; set; }
        public int OidSituacao { get; set; }
        public int OidTipoDocumento { get; set; }
        public int OidNatureza { get; set; }

        protected override void DefinirClasseOid()
        {
            // Registro apenas lido: a classe vem do próprio registro.
        }
    }
}
