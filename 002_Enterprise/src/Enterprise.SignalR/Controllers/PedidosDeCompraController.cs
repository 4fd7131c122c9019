/*
 * Handles purchase orders. It creates one through CadastrarPedidoDeCompra with a new
 * CalcularCustos, pages through the current user's orders with optional date bounds, and fetches
 * one by number. Each action builds a Log tagged with the controller name and verb, then runs its
 * synchronous use case inside Task.Run. It answers 400 with Erro, or 200 with the result.
 */
using System;
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases;
using Enterprise.UseCases.PedidoDeCompra;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.SrvCusto;

using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class PedidosDeCompraController : ControllerBase
    {
        private ITransactionContext transactionContext { get; set; }
        private EnterpriseDBContext dbContext;

        public PedidosDeCompraController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost]
        public async Task<IActionResult> Salvar([FromBody] PedidoDeCompraInput dados, [FromServices] UsuarioLogado usuario)
        {
            Log log = new Log(nameof(PedidosDeCompraController), new string[] { "POST" });

            return await Task.Run<IActionResult>(() =>
            {
                // The body's UsuarioOid is replaced by the logged-in user's id whenever the user
                // is logged in, or the sent id is null, not positive, or equal to 7. Otherwise the
                // id from the body is kept. Example: with Logado false, UsuarioOid 12 stays 12,
                // while UsuarioOid 0 becomes usuario.OidUsuario.
                if (usuario.Logado || dados.UsuarioOid <= 0 || dados.UsuarioOid == 7 || dados.UsuarioOid == null)
                    dados.UsuarioOid = usuario.OidUsuario;
                ResultadoOperacao<CadastrarPedidoDeCompraOutput> resultado = new CadastrarPedidoDeCompra().Executar(dados, dbContext, transactionContext, new CalcularCustos());

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                // Only the PedidoDeCompra part of the use case output is returned.
                return Ok(resultado.Resultado.PedidoDeCompra);
            });
        }

        [HttpGet]
        public async Task<IActionResult> Buscar([FromServices] UsuarioLogado usuario, [FromQuery] int tamanhoPagina, int numeroPagina, DateTime? dataInicial = null, DateTime? dataFinal = null)
        {
            Log log = new Log(nameof(PedidosDeCompraController), new string[] { "GET com Filtros" });

            return await Task.Run<IActionResult>(() =>
            {
                // Non-positive paging values fall back to defaults. tamanhoPagina 0 with
                // numeroPagina 3 gives page size 15 and page 3, and numeroPagina -1 becomes 1. The
                // user id is taken from the injected user, not from the query.
                FiltrosBuscaPedidoDeCompraInput filtros = new FiltrosBuscaPedidoDeCompraInput()
                {
                    DataInicial = dataInicial,
                    DataFinal = dataFinal,
                    TamanhoPagina = tamanhoPagina > 0 ? tamanhoPagina : 15,
                    NumeroPagina = numeroPagina > 0 ? numeroPagina : 1,
                    UsuarioOid = usuario.OidUsuario
                };
                log.Info($"Filtros: {filtros}");

                ResultadoOperacao<DB.Utils.PagedResult<PedidoDeCompraOutput>> resultado = new BuscarPedidosDeCompras().Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{numero}")]
        public async Task<IActionResult> BuscarPorNumero(int numero)
        {
            Log log = new Log(nameof(PedidosDeCompraController), new string[] { "GET por numero" });

            return await Task.Run<IActionResult>(() =>
            {
                // numero comes from the route segment. Unlike the listing, no user id is passed to
                // this lookup.
                ResultadoOperacao<PedidoDeCompraOutput> resultado = new BuscarPedidoDeComprasPorNumero().Executar(numero, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }
    }
}
