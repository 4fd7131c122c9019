/*
 * Request body holding only the name of the neighbourhood to register.
 */
namespace Enterprise.UseCases.Bairro.Contratos
{
    public record DadosCadastrarBairroInput
    {
        public string NomeBairro
        {
            get;set;
        }
    }
}
