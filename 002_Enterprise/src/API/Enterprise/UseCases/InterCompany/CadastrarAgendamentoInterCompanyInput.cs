/*
 * Input record for scheduling an intercompany request; all three fields must be non-empty.
 */
namespace Enterprise.UseCases.InterCompany
{
    public record CadastrarAgendamentoInterCompanyInput
    {
        public string Requisicao { get; set; }

        /// <summary>
        /// Must be JSON that deserializes into TitulosBaixarContasAPagarEReceberIntercompanyInput.
        /// </summary>
        public string PayloadRequisicao { get; set; }

        public string JsonDetalheTitulo { get; set; }
    }
}
