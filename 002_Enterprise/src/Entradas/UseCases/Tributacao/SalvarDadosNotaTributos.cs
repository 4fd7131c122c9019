/*
 * Save request: the shared tax-total fields plus the note's type.
 */
using Enterprise.Logging;
using Enterprise.Models;

namespace Enterprise.UseCases.Tributacao
{
    public record SalvarDadosNotaTributosInput : CamposDadosNotaTributos
    {
        public TipoNota TipoNota { get; set; }
    }
}
