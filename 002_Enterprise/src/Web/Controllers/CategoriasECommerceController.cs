/*
 * Lists e-commerce categories filtered by platform and optional fields, and partially updates one
 * category by id. Listing packs the query values into ListarCategoriasECommerceInput and logs
 * them. Updating passes the body, the database context and the transaction context to
 * AtualizarCategoriaECommerce. Both actions run their use case on a started task and map failure
 * to 400 with the error.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.UseCases.CategoriaECommerce;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CategoriasECommerceController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CategoriasECommerceController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> Buscar(
            [FromQuery] int oidPlataforma,
            int? id,
            int? codigo,
            string nome,
            int? codigoCatalogo,
            int? idCategoriaPai,
            [FromServices] UsuarioLogado usuario)
        {

            // The log is created on the request thread with an extra context string for this
            // action, then used inside the task to record the filters.
            var log = new Log(nameof(CategoriasECommerceController), new string[] { "GET com Filtros" });

            var task = new Task<IActionResult>(() =>
            {
                // oidPlataforma is read from the query string and becomes 0 when missing; the
                // nullable filters stay null when absent and are passed through unchanged.
                var filtros = new ListarCategoriasECommerceInput()
                {
                    OidPlataforma = oidPlataforma,
                    Id = id,
                    Codigo = codigo,
                    Nome = nome,
                    CodigoCatalogo = codigoCatalogo,
                    IdCategoriaPai = idCategoriaPai
                };

                // The filters are interpolated through their ToString, so the log shows whatever
                // that method produces.
                log.Info($"Filtros: {filtros}");

                var usecase = new ListarCategoriasECommerce();
                var resultado = usecase.Executar(filtros, this.dbContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpPatch("{id}")]
        public async Task<IActionResult> Atualizar([FromServices] UsuarioLogado usuario, int id, [FromBody] AtualizarCategoriaECommerceInput dados)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new AtualizarCategoriaECommerce().Executar(id, dados, dbContext, transactionContext);

                // On success only the updated CategoriaECommerce is returned, not the whole
                // result.
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult)Ok(resultado.Resultado.CategoriaECommerce);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
