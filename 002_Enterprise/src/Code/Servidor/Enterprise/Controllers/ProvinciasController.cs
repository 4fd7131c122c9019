/*
 * Extends the generic CRUD controller for Provincia with an endpoint that lists state
 * abbreviations through ListarSiglasUF, run on a thread-pool task.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.UF;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    public class ProvinciasController : BaseCRUDController<Provincia, int>
    {
        public ProvinciasController(EnterpriseDBContext context) : base(context)
        {
        }

        [HttpGet("ListarUFs")]
        public async Task<IActionResult> ListarUFs([FromServices] UsuarioLogado usuarioAtual)
        {
            // The null-conditional operator keeps this debug log from throwing when no logged user
            // is resolved.
            new Log("teste").Debug($"usuario: {usuarioAtual?.Logado}");

            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                var result = new ListarSiglasUF().Executar(dbContext);

                // A failed use case yields a 400 with its error, and success returns the list of
                // abbreviations.
                if (result.Status != StatusOperacao.SUCESSO)
                    return BadRequest(result.Erro);



                return Ok(result.Resultado.SiglasUFs);
            });
            task.Start();

            return await task;
        }
    }
}
