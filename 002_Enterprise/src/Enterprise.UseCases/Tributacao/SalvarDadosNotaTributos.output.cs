/*
 * Reply of the note tax save, carrying only the shared note fields.
 */
namespace Enterprise.UseCases.Tributacao
{
    public record SalvarDadosNotaTributosOutput : CamposDadosNotaTributos
    {
    }
}
