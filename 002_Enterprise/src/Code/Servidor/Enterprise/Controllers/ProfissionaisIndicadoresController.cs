/*
 * Exposes HTTP endpoints that look up professional indicators for the logged-in user through the
 * BuscarProfissionaisIndicadores use case. Both actions fill a BuscarProfissionaisIndicadoresInput
 * and run the use case on a thread-pool task against the injected EnterpriseDBContext. A
 * non-SUCESSO status becomes a 400 carrying the use case's error; otherwise a 200 carries the data
 * found.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ProfissionalIndicador;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ProfissionaisIndicadoresController : ControllerBase
    {
        ITransactionContext transactionContext;
        EnterpriseDBContext dbContext;

        public ProfissionaisIndicadoresController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] BuscarProfissionaisIndicadoresInput filtros, [FromServices] UsuarioLogado usuario)
        {
            // The query runs inside a cold Task that is started explicitly, so the synchronous use
            // case executes on a thread-pool thread while the action awaits it.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The caller's user id replaces any UsuarioOid sent in the body, so every search
                // is tied to the authenticated user.
                filtros.UsuarioOid = usuario.OidUsuario;

                var resultado = new BuscarProfissionaisIndicadores().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ProfissionaisIndicadores);
            });
            task.Start();
            return await task;
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(int id, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                var filtros = new BuscarProfissionaisIndicadoresInput() { Oid = id, UsuarioOid = usuario.OidUsuario };

                var resultado = new BuscarProfissionaisIndicadores().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Only the first entry of the result is returned, because a lookup filtered by a
                // single Oid is expected to yield one match.
                return Ok(resultado.Resultado.ProfissionaisIndicadores[0]);
            });
            task.Start();
            return await task;
        }

    }
}
