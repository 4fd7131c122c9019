/*
 * Finds registered neighbourhoods by name through the core use case on a new database context, and
 * returns the whole result serialized to JSON with Newtonsoft.Json.
 */
namespace Enterprise.Fox.UseCases.Bairro;
using Enterprise.UseCases.Bairro;

public class ObterBairrosCadastrados
{
    public string _(string nomeBairro)
    {
        Enterprise.Logging.Log? log = new(typeof(ObterBairrosCadastrados).FullName);
        using Enterprise.DB.EnterpriseDBContext? dbContext = new Enterprise.DB.ObterDBContext().Obter();
        var retorno = new Enterprise.UseCases.Bairro.ObterBairrosCadastrados().Executar(nomeBairro, dbContext);
        return Newtonsoft.Json.JsonConvert.SerializeObject(retorno);
    }
}
