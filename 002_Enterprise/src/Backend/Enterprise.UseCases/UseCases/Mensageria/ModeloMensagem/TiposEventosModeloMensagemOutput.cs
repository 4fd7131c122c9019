/*
 * Event summary returned by the listing, using lower-case property names.
 */
namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class TiposEventosModeloMensagemOutput
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string nomeInterno { get; set; }
    }
}
