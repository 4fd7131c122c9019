/*
 * Lists and updates e-commerce brands by mapping query and body data onto the
 * ListarMarcasECommerce and AtualizarMarcaECommerce use cases. Both actions run their use case
 * inside a started task, return 400 with the error on a non-success status, and otherwise return
 * 200 with the result. The logged-in user is injected but not passed to either use case.
 */
using System.Threading.Tasks;
using Enterprise.Logging;
using Enterprise.UseCases.MarcaECommerce;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class MarcasECommerceController : ControllerBase
    {
        private readonly DB.TransactionContext.ITransactionContext transactionContext;
        private readonly DB.EnterpriseDBContext dbContext;

        public MarcasECommerceController(DB.EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Buscar([FromQuery] int oidPlataforma, int? id, int? codigo, string nome, int? codigoCatalogo, [FromServices] UsuarioLogado usuario)
        {
            Log log = new Log(nameof(MarcasECommerceController), new[] { "GET com Filtros" ,});

            var task = new Task<IActionResult>(delegate
            {
                var input = new ListarMarcasECommerceInput
                {
                    OidPlataforma = oidPlataforma,
                    Id = id,
                    Codigo = codigo,
                    Nome = nome,
                    CodigoCatalogo = codigoCatalogo
                };

                // The filters are written through string interpolation, so the log shows whatever
                // the input's ToString produces.
                log.Info($"Filtros: {input}");

                var ret = new ListarMarcasECommerce().Executar(input, dbContext);

                if (ret.Status != StatusOperacao.SUCESSO) return BadRequest(ret.Erro);

                return Ok(ret.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpPatch("{id}")]
        public async Task<IActionResult> Atualizar([FromServices] UsuarioLogado usuario, int id, [FromBody] AtualizarMarcaECommerceInput dados)
        {
            var task = new Task<IActionResult>(delegate
            {
                // The route id and the body are passed separately, so the use case receives the
                // target id apart from the fields to change.
                var ret = new AtualizarMarcaECommerce().Executar(id, dados, dbContext, transactionContext);

                if (ret.Status != StatusOperacao.SUCESSO) return BadRequest(ret.Erro);

                return Ok(ret.Resultado.MarcaECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }
    }
}
