/*
 * Holds a flag saying whether negatives exist and a user message that stays null unless set.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Enterprise.UseCases.Estoque;

public record VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput
{
    public bool ExistemNegativos { get; set; }

    public string MensagemUsuario { get; set; } = null;
}
