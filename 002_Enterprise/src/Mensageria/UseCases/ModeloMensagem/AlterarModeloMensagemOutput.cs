/*
 * One response item per updated template, copying its stored fields; CodigoFilial comes from
 * codigoFilial, and a missing event is reported as 0.
 */
namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class AlterarModeloMensagemOutput
    {
        public int Id { get; set; }

        public int OidUsuario { get; set; }

        public DateTime DataCriacao { get; set; }

        public DateTime DataAtualizacao { get; set; }

        public string CodigoFilial { get; set; }

        public int IDEvento { get; set; }

        public string Assunto { get; set; }

        public string Texto { get; set; }

        public bool Ativo { get; set; }
    }
}
