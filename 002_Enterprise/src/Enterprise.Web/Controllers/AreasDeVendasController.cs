/*
 * Exposes HTTP endpoints that create, change, delete and list the link between a product and a
 * sales area, plus listings of a sales area's products and of all sales areas. Each action builds
 * a use-case object and hands it the route, body and query values, the logged user's id and the
 * injected database and transaction contexts. It then maps the result: status SUCESSO gives 200
 * with Resultado, anything else gives 400 with Erro. The work runs on a separately started task,
 * which the action awaits before returning its Result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.AreasDeVendas;
using Enterprise.UseCases.AreasDeVendas.Contratos;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// The class route is only the "api/" prefix, so each action's template is appended to it, e.g.
    /// POST api/Produtos/ABC/AreaVendas.
    /// </summary>
    [Route("api/")]
    public class AreasDeVendasController : ControllerBase
    {
        /// <summary>
        /// Both contexts come from dependency injection and are passed on to the use cases with
        /// every call made by this controller instance.
        /// </summary>
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public AreasDeVendasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("Produtos/{CodigoProduto}/AreaVendas")]
        public async Task<IActionResult> CadastrarPrecoProdutoAreaVenda([FromBody] DadosCadastrarProdutoAreaDeVendasInput dados, [FromRoute] string CodigoProduto, [FromServices] UsuarioLogado usuario)
        {
            // The task is created cold and only starts running at run.Start(), which queues it on
            // the current task scheduler; awaiting it first means run.Result is read without
            // blocking.
            var run = new Task<IActionResult>(() =>
            {
                // GetValueOrDefault turns a missing user id into 0, so the use case receives 0
                // rather than null when UsuarioLogado has no OidUsuario.
                var resultado = new CadastrarProdutoAreaDeVenda().Executar(dados, CodigoProduto, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            run.Start();
            await run;
            return run.Result;
        }

        [HttpPatch("Produtos/{CodigoProduto}/AreaVendas/{OidAreaVendas}")]
        public async Task<IActionResult> AlterarDadosProdutoAreaVenda([FromBody] DadosAlterarProdutoAreaDeVendasInput dados, [FromRoute] int OidAreaVendas, [FromRoute] string CodigoProduto, [FromServices] UsuarioLogado usuario)
        {
            var run = new Task<IActionResult>(() =>
            {
                // Argument order differs between use cases: here the sales-area id precedes the
                // product code, while DeletarProdutoAreaDeVendas takes the product code first.
                var resultado = new AlterarProdutoAreaDeVendas().Executar(dados, OidAreaVendas, CodigoProduto, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            run.Start();
            await run;
            return run.Result;
        }

        [HttpDelete("Produtos/{CodigoProduto}/AreaVendas/{OidAreaVendas}")]
        public async Task<IActionResult> DeletarProdutoAreaVenda([FromRoute] string CodigoProduto, [FromRoute] int OidAreaVendas, [FromServices] UsuarioLogado usuario)
        {
            var run = new Task<IActionResult>(() =>
            {
                var resultado = new DeletarProdutoAreaDeVendas().Executar(CodigoProduto, OidAreaVendas, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            run.Start();
            await run;
            return run.Result;
        }

        [HttpGet("Produtos/{CodigoProduto}/AreaVendas")]
        public async Task<IActionResult> ListarAreasDeVendaProduto([FromRoute] string CodigoProduto, [FromServices] UsuarioLogado usuario)
        {
            var run = new Task<IActionResult>(() =>
            {
                // Passing null as the sales-area id asks this use case for the product's listing
                // without an area filter; the single-area action below passes an id instead.
                var resultado = new ListarAreasDeVendaProduto().Executar(CodigoProduto, null, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            run.Start();
            await run;
            return run.Result;
        }

        [HttpGet("Produtos/{CodigoProduto}/AreaVendas/{OidAreaVendas}")]
        public async Task<IActionResult> ListarAreaDeVendasEspecificaProdutoEspecifico([FromRoute] string CodigoProduto, [FromRoute] int OidAreaVendas, [FromServices] UsuarioLogado usuario)
        {
            var run = new Task<IActionResult>(() =>
            {
                var resultado = new ListarAreasDeVendaProduto().Executar(CodigoProduto, OidAreaVendas, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                // The same list-returning use case is reused here, and only its first element goes
                // into the 200 response.
                return Ok(resultado.Resultado[0]);
            });
            run.Start();
            await run;
            return run.Result;
        }



        [HttpGet("AreaVendas/{OidAreaVendas}/Produtos")]
        public async Task<IActionResult> ListarTodosProdutosAreaVendas([FromRoute] int OidAreaVendas, [FromQuery] int numeroPagina, [FromQuery] int tamanhoPagina, [FromServices] UsuarioLogado usuario)
        {
            var run = new Task<IActionResult>(() =>
            {
                // numeroPagina and tamanhoPagina come from the query string; when absent they bind
                // to 0, and that 0 is passed on unchanged.
                var resultado = new ListarTodosProdutosAreaVendas().Executar(OidAreaVendas, numeroPagina, tamanhoPagina, usuario.OidUsuario.GetValueOrDefault(), this.dbContext, this.transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            run.Start();
            await run;
            return run.Result;
        }

        [HttpGet("AreaVendas/ListarAreasDeVendas")]
        public async Task<IActionResult> ListarAreasDeVendas()
        {
            var run = new Task<IActionResult>(() =>
            {
                // Unlike the other actions, this one takes no user and no transaction context: the
                // use case gets only the database context.
                var resultado = new ListarAreasDeVendas().Executar(this.dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            run.Start();
            await run;
            return run.Result;
        }
    }
}
