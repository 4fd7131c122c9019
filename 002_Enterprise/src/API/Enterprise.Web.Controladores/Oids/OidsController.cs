/*
 * Exposes one POST endpoint that runs a fixed shell script through the ExecutarScriptShell use
 * case on a thread-pool task, then returns 400 or 200 depending on the result status.
 */
using Enterprise.UseCases;
using Enterprise.UseCases.Sistema;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class OidsController : ControllerBase
    {
        [HttpPost("GerenciarReutilizacao")]
        public async Task<IActionResult> ExecutarGerenciamentoReutilizacao([FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // A missing user id becomes 0 through ?? default instead of throwing. The script
                // path and the list 1, 10 are fixed in this call.
                ResultadoOperacao<ExecutarScriptShellOutput> retorno = new ExecutarScriptShell().Executar("/executar-gerenciar-reutilizacao-de-oids.sh", usuarioLogado.OidUsuario ?? default, new List<int>(new int[] { 1, 10 }));

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            });

            task.Start();
            await task;

            return task.Result;
        }
    }
}
