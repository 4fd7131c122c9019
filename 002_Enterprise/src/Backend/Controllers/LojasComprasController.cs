/*
 * Offers search and single lookup of purchase stores for the logged-in user, both through the
 * BuscarLojasCompras use case with the same input type. Buscar takes its filters from the body,
 * while Get builds the input from the route id. Each action runs the use case on a started task
 * and maps a failed status to 400 with the error.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.LojaCompra;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class LojasComprasController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public LojasComprasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar([FromBody] BuscarLojasComprasInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(delegate
            {
                // Overwrites any UsuarioOid sent in the body with the logged-in user's id before
                // the search runs.
                filtros.UsuarioOid = usuario.OidUsuario;

                ResultadoOperacao<BuscarLojasComprasOutput> ret = new BuscarLojasCompras().Executar(filtros, dbContext);

                if (ret.Status != StatusOperacao.SUCESSO) return BadRequest(ret.Erro);

                return Ok(ret.Resultado.LojasCompras);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(int id, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(delegate
            {
                // The lookup reuses the search input, filling only the route id and the logged-in
                // user's id.
                var ent = new BuscarLojasComprasInput
                {
                    Oid = id,
                    UsuarioOid = usuario.OidUsuario
                };

                ResultadoOperacao<BuscarLojasComprasOutput> cartaoCredito = new BuscarLojasCompras().Executar(ent, dbContext);

                if (cartaoCredito.Status != StatusOperacao.SUCESSO) return BadRequest(cartaoCredito.Erro);

                // Only the first match is returned. An empty list makes this index throw inside
                // the task, and the exception surfaces at the await.
                return Ok(cartaoCredito.Resultado.LojasCompras[0]);
            });

            task.Start();
            await task;
            return task.Result;
        }
    }
}
