/*
 * Exposes payable accounts over HTTP: fetch one by id, settle one, check whether the
 * advance-payment log has any row, run a paged search, and list supplier balances. The database
 * and transaction contexts come from BaseControllerMU as _dbContext and _transactionContext, and
 * only the settlement passes the transaction context on. Every action runs its use case inside a
 * manually started Task and maps a non-success status to 400 with the error.
 */
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Pagar;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
	[Route("api/[controller]")]
	public class ContasAPagarController : BaseControllerMU
    {
		/// <summary>
		/// The transaction context is optional; when dependency injection supplies none, null is
		/// handed to the base class.
		/// </summary>
		public ContasAPagarController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext) { }

		[HttpGet("{oid}")]
		[ModelStateValidate]
		public async Task<IActionResult> Get(int oid, [FromServices] UsuarioLogado usuarioLogado)
		{
			// An oid segment that cannot bind to int, such as "abc", leaves ModelState invalid and
			// returns 400 here.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			var task = new Task<IActionResult>(() =>
			{
				var parametros = new BuscarContaAPagarInput
				{
					Oid = oid
				};

				// The lookup returns a list, and its size picks the response: 0 gives 404, 1 gives
				// 200 with that item, and a failure or more than one item gives 400 with Erro.
				var resultado = new BuscarContaAPagar().Executar(parametros, null, null, usuarioLogado, _dbContext);
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.ContasAPagar.Count == 0)
                {
                    return NotFound();
                }
                else if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.ContasAPagar.Count == 1)
                {
                    return Ok(resultado.Resultado.ContasAPagar[0]);
                }
                else
                {
                    return BadRequest(resultado.Erro);
                }
            });
			task.Start();
			return await task;
		}

		[HttpPost("Baixar")]
		[ModelStateValidate]
		public async Task<IActionResult> Baixar([FromBody]BaixaInput dados, [FromServices] UsuarioLogado usuario)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			var task = new Task<IActionResult>(() =>
			{
				// Tipo and Usuario are overwritten on the server, so values sent in the body for
				// them are ignored; unlike receivables, Origem is left as posted.
				dados.Tipo = ClassesMasterEn.ContaAPagar;
				dados.Usuario = usuario;

				// This is the only action here that receives the transaction context.
				var resultado = new BaixarContaPagar().Executar(dados, _dbContext, _transactionContext);
				if (resultado.Status != StatusOperacao.SUCESSO)
				{
					return BadRequest(resultado.Erro);
				}

				return Ok(resultado.Resultado);
			});
			task.Start();
			return await task;
		}

		[HttpGet("verificarSeUtilizaAntecipacao")]
		public async Task<IActionResult> VerificarSeUtilizaAntecipacao([FromServices] UsuarioLogado usuario)
		{
			var task = new Task<IActionResult>(() =>
			{
				// ExecutarParaObterResultadoOperacao wraps the raw query into the same status and
				// error shape that the other use cases return.
				var resultado = ExecutarParaObterResultadoOperacao.Executar(() => {
					// The NOLOCK hint lets the SQL Server read run without waiting on locks held
					// by other writers.
					return ExecutarSQL.VerificarExisteRegistro("SELECT ID FROM LOGANTECIPACAO (NOLOCK)", _dbContext, null);
				});

				if (resultado.Status != StatusOperacao.SUCESSO)
				{
					return BadRequest(resultado.Erro);
				}

				return Ok(resultado.Resultado);
			});
			task.Start();
			return await task;
		}

		[HttpPost("listarParaPesquisa")]
		public async Task<IActionResult> ListarContasAPagarParaPesquisa([FromBody] ListarContasAPagarParaPesquisaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The authorization service is built from the current user and handed to the
                // search, which returns one page selected by the posted filters.
                var result = new ListarContasAPagarParaPesquisa(new AutorizacaoUsuarioServices(usuario)).ExecutarPaginado(filtros, _dbContext);
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// IgnoreApi only hides the action from API description and documentation tools; the route
        /// still answers requests.
        /// </summary>
        [HttpPost("saldosDeFornecedores")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> ConsultarSaldoFornecedores([FromBody]ConsultarSaldosDeFornecedoresInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var result = new ConsultarSaldosDeFornecedores(new AutorizacaoUsuarioServices(usuario)).Executar(filtros, _dbContext);
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });
            task.Start();
            return await task;
        }
    }
}
