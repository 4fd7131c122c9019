/*
 * Wraps one inter-company configuration model as a use-case output record.
 */
namespace Enterprise.UseCases.InterCompany;
public record AtualizarCadastrarConfiguracaoInterCompanyOutput
{
    public Models.ConfiguracaoInterCompany ConfiguracaoInterCompany
    {
        get; set;
    }
}
