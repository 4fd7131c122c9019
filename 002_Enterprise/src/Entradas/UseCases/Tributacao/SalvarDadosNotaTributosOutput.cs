/*
 * Save result carrying exactly the shared tax-total fields, adding none.
 */
using Enterprise.Logging;
using Enterprise.Models;

namespace Enterprise.UseCases.Tributacao
{
    public record SalvarDadosNotaTributosOutput : CamposDadosNotaTributos
    {

    }
}
