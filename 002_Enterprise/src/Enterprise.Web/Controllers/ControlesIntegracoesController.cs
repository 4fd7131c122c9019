/*
 * Lists integration control records through one GET endpoint whose filters all come from the query
 * string. Missing paging values default to page 1 with 10 rows, and the filters are passed to a
 * use case inside a started Task. A non-success status becomes 400 with the error.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.ControleIntegracao;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ControlesIntegracoesController : ControllerBase
    {
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        /// <summary>
        /// All three dependencies come from dependency injection and are readonly after
        /// construction.
        /// </summary>
        public ControlesIntegracoesController(EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpGet]
        public async Task<IActionResult> Buscar(int? oidIntegracao,
            int oidOperacao,
            int? oidStatus,
            string chavePrimaria,
            string chaveRelacionada,
            System.DateTime? dataStatusInicial,
            System.DateTime? dataStatusFinal,
            int? tamanhoPagina,
            int? numeroPagina,
            [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {

                // The filters are assembled inside the task. A request without tamanhoPagina and
                // numeroPagina becomes page 1 of 10 rows, and tamanhoPagina=25 alone gives page 1
                // of 25 rows.
                var filtros = new ListarControlesIntegracoesInput()
                {
                    OidIntegracao = oidIntegracao,
                    OidOperacao = oidOperacao,
                    OidStatus = oidStatus,
                    ChavePrimaria = chavePrimaria,
                    ChaveRelacionada = chaveRelacionada,
                    DataStatusInicial = dataStatusInicial,
                    DataStatusFinal = dataStatusFinal,
                    TamanhoPagina = tamanhoPagina ?? 10,
                    NumeroPagina = numeroPagina ?? 1
                };

                // The use case receives the database context only; the transaction context and the
                // token service are not passed.
                var resultado = new ListarControlesIntegracoes().Executar(filtros, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);
            });
            task.Start();
            return await task;
        }
    }
}
