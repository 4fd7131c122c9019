/*
 * Mirrors the payables controller for receivable accounts: fetch one by id, settle one, run a
 * paged search, and list customer balances. Contexts come from BaseControllerMU, and each action
 * runs its use case in a started Task. A non-success status becomes 400 with the use case's error.
 */
using Enterprise.Models;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;

using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.UseCases.Usuario;

using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class ContasAReceberController : BaseControllerMU
    {
		/// <summary>
		/// The transaction context may be null when none is registered; the base class stores
		/// whatever it receives.
		/// </summary>
		public ContasAReceberController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext) { }

		[HttpGet("{oid}")]
		[ModelStateValidate]
		public async Task<IActionResult> Get(int oid, [FromServices] UsuarioLogado usuarioLogado)
		{
			// A non-integer oid in the route fails binding and is answered with 400 before any
			// query runs.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			var task = new Task<IActionResult>(() =>
			{
				var parametros = new BuscarContaAReceberInput
				{
					Oid = oid
				};

				// A successful lookup with no rows answers 404 and with exactly one row answers
				// 200. Any failure, or more than one row, falls through to 400.
				var resultado = new BuscarContaAReceber().Executar(parametros, null, null, usuarioLogado, _dbContext);
				if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.ContasAReceber.Count == 0)
				{
					return NotFound();
				}
				else if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.ContasAReceber.Count == 1)
				{
					return Ok(resultado.Resultado.ContasAReceber[0]);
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
				// These three fields are always set on the server, so a client cannot post a
				// different type, user or origin.
				dados.Tipo = ClassesMasterEn.ContaAReceber;
				dados.Usuario = usuario;
				// The receivable settlement marks every settlement from this endpoint as manual.
				dados.Origem = OrigemBaixa.Manual;

				// The transaction context is passed so the settlement runs under the request's
				// transaction handling.
				var resultado = new BaixarContaReceber().Executar(dados, _dbContext, _transactionContext);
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
		public async Task<IActionResult> ListarContasAReceberParaPesquisa([FromBody] ListarContasAReceberParaPesquisaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The search returns a single page of receivables matching the posted filters,
                // checked against the logged-in user's authorization service.
                var result = new ListarContasAReceberParaPesquisa(new AutorizacaoUsuarioServices(usuario)).ExecutarPaginado(filtros, _dbContext);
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
        /// Hidden from API description tools by IgnoreApi, but still reachable at
        /// api/ContasAReceber/saldosDeClientes.
        /// </summary>
        [HttpPost("saldosDeClientes")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> ConsultarSaldoClientes([FromBody] ConsultarSaldosDeClientesInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var result = new ConsultarSaldosDeClientes(new AutorizacaoUsuarioServices(usuario)).Executar(filtros, _dbContext);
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
