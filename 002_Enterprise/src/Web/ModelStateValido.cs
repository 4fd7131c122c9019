/*
 * Turns a model state into a flag and one message. When valid it returns true with an empty
 * message; otherwise every error message is joined by spaces, so "A" and "B" give "A B".
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;

namespace Enterprise.Web
{
  public class ModelStateValido
  {
    public static (bool Valido, string retorno) _(ModelStateDictionary modelState)
    {
      if (modelState.IsValid)
        return (true, "");

      IEnumerable<string> Erros = modelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage));
      string retorno = string.Join(" ", Erros);

      return (false, retorno);
    }
  }
}
