/*
 * Update request whose fields are all nullable so that validation can report each missing one by
 * name.
 */
namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class AlterarModeloMensagemInput
    {
        public string? Assunto { get; set; }

        public string? Texto { get; set; }

        public bool? Ativo { get; set; }

        public bool? ReplicarAlteracaoDemaisFiliais { get; set; }
    }
}
