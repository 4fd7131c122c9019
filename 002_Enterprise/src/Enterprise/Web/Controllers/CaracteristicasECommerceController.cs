/*
 * Lists, inserts and updates CaracteristicaECommerce records through
 * ListarCaracteristicasECommerce and CadastrarAtualizarCaracteristicaECommerce. Insert and update
 * share one use case and input type and differ only in the id passed: 0 for POST, the route id for
 * PATCH. Each action runs in a Task started on the thread pool and awaited. A status other than
 * SUCESSO returns 400 with the error; otherwise the answer is 200 with the result or its
 * CaracteristicaECommerce part.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases.CaracteristicaECommerce;
using Enterprise.UseCases.Seguranca;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CaracteristicasECommerceController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CaracteristicasECommerceController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Buscar([FromQuery] int oidPlataforma, int? idCaracteristicaErp, int? codigoCaracteristicaIntegrador, string nome, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Query names map onto input fields: idCaracteristicaErp goes to Id and
                // codigoCaracteristicaIntegrador goes to Codigo.
                var inputCaracteristicas = new ListarCaracteristicasECommerceInput
                {
                    OidPlataforma = oidPlataforma,
                    Id = idCaracteristicaErp,
                    Codigo = codigoCaracteristicaIntegrador,
                    Nome = nome
                };

                var resultado = new ListarCaracteristicasECommerce().Executar(inputCaracteristicas, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            }); task.Start(); await task; return task.Result;
        }


        [HttpPost]
        public async Task<IActionResult> Inserir([FromServices] UsuarioLogado usuario, [FromBody] CadastrarAtualizarCaracteristicaECommerceInput dados)
        {
            // The logger is created on the request thread and used inside the task. dados is
            // logged through string interpolation, that is, through its ToString.
            var _log = new Log("caracteristicasECommerceController", new string[] { "GET com Filtros" }, false, false); var task = new Task<IActionResult>(() =>
            {
                _log.Info($"Dados: {dados}");

                var resultado = new CadastrarAtualizarCaracteristicaECommerce().Executar(0, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                // Only the CaracteristicaECommerce member of the result is returned, the same as
                // in Atualizar.
                return Ok(resultado.Resultado.CaracteristicaECommerce);
            }); task.Start(); await task; return task.Result;
        }


        [HttpPatch("{id}")]
        public async Task<IActionResult> Atualizar(int id, [FromServices] UsuarioLogado usuario, [FromBody] CadastrarAtualizarCaracteristicaECommerceInput dados)
        {
            var _log = new Log("ProdutosECommerceController", new string[] { "GET com Filtros" }, false, false); var task = new Task<IActionResult>(() =>
            {
                // The id and the body are written as separate entries before the use case runs.
                _log.Info($"Id: {id}");
                _log.Info($"Dados: {dados}");

                var resultado = new CadastrarAtualizarCaracteristicaECommerce().Executar(id, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado.CaracteristicaECommerce);
            }); task.Start(); await task; return task.Result;
        }
    }
}
