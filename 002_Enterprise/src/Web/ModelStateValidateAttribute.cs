/*
 * Stops an action before it runs and returns 400 with the joined validation messages whenever the
 * model state is invalid.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Enterprise.Web
{
  public class ModelStateValidateAttribute : ActionFilterAttribute
  {
    public override void OnActionExecuting(ActionExecutingContext context)
    {
      var (Valido, retorno) = ModelStateValido._(context.ModelState);

      if (!Valido)
        context.Result = new BadRequestObjectResult(retorno);
    }
  }
}
