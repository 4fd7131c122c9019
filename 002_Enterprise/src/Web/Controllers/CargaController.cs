/*
 * Creates cargas, adds items to an existing one, starts or cancels its trip, and removes a whole
 * carga, one pedido or one item from it. Every action reads the server's local IP address from the
 * connection. It then runs one use case inside a manually started task, passing the logged-in user
 * and the scoped database and transaction contexts. A non-success status becomes 400 with the
 * error, and success becomes 200 with the result. The three deletes share ExcluirItensCarga and
 * differ only in which identifiers they fill in.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.UseCases.Carga;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CargaController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public CargaController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// POST without a number passes the body to AdicionarCargaParaListaPedidosItens together
        /// with the IP, the user and both contexts.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Carga(
            [FromBody] AdicionarCargaParaListaPedidosItensInput input,
            [FromServices] UsuarioLogado usuario
        ) {
            // The local address is read from HttpContext before the task starts, so the background
            // work captures only a string; it is null when the connection feature or its local
            // address is absent.
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            // Each action builds its task cold and starts it explicitly; awaiting frees the
            // request thread, a use-case exception rethrows at the await, and reading Result
            // afterwards never blocks.
            var task = new Task<IActionResult>(() =>
            {
                AdicionarCargaParaListaPedidosItens usecaseAdicionarCargaParaListaPedidosItens = new AdicionarCargaParaListaPedidosItens();
                var resultado = usecaseAdicionarCargaParaListaPedidosItens.Executar(input, enderecoIpApiEnterprise, usuario, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        /// <summary>
        /// POST with a numeric route segment targets an existing carga number instead of creating
        /// one.
        /// </summary>
        [HttpPost("{numeroCarga}")]
        public async Task<IActionResult> Carga(
            int numeroCarga,
            [FromBody] AdicionarItensCargaParaListaPedidosItensInput input,
            [FromServices] UsuarioLogado usuario
        ) {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            // An empty body binds to null; it is replaced with a fresh input so the use case never
            // receives null, and a bare POST to this route still runs.
            if (null == input)
            {
                input = new AdicionarItensCargaParaListaPedidosItensInput();
            }

            var task = new Task<IActionResult>(() =>
            {
                AdicionarItensCargaParaListaPedidosItens usecaseAdicionarItensCargaParaListaPedidosItens = new AdicionarItensCargaParaListaPedidosItens();
                var resultado = usecaseAdicionarItensCargaParaListaPedidosItens.Executar(input, numeroCarga, enderecoIpApiEnterprise, usuario, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpPost("{numeroCarga}/iniciarviagem")]
        public async Task<IActionResult> IniciarViagem(
            int numeroCarga,
            [FromServices] UsuarioLogado usuario
        ) {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            var task = new Task<IActionResult>(() =>
            {
                IniciarViagemCarga usecaseIniciarViagemCarga = new IniciarViagemCarga();

                // Starting and cancelling a trip go through the same use case, and only this flag
                // differs: it is true here and false in CancelarViagem.
                bool iniciarViagem = true;
                var resultado = usecaseIniciarViagemCarga.Executar(numeroCarga, iniciarViagem, enderecoIpApiEnterprise, usuario, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpPost("{numeroCarga}/cancelarviagem")]
        public async Task<IActionResult> CancelarViagem(
            int numeroCarga,
            [FromServices] UsuarioLogado usuario
        ) {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            var task = new Task<IActionResult>(() =>
            {
                IniciarViagemCarga usecaseIniciarViagemCarga = new IniciarViagemCarga();

                // false selects the cancel path of IniciarViagemCarga for the same carga number.
                bool iniciarViagem = false;
                var resultado = usecaseIniciarViagemCarga.Executar(numeroCarga, iniciarViagem, enderecoIpApiEnterprise, usuario, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        //Delete
        [HttpDelete("{numeroCarga}")]
        public async Task<IActionResult> ExcluirCarga(int numeroCarga, [FromServices] UsuarioLogado usuario)
        {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            var task = new Task<IActionResult>(() =>
            {
                ExcluirItensCarga apagarCarga = new ExcluirItensCarga();

                // Null numeroPedido and idItem are what set this whole-carga route apart from the
                // two below. rotaApi is passed as literal template text with its braces, not as
                // the concrete route values.
                ExcluirItensCargaInput input = new ExcluirItensCargaInput() { numeroCarga = numeroCarga, enderecoIpApiEnterprise = enderecoIpApiEnterprise, rotaApi = "api/Carga/{numeroCarga}", usuarioLogado = usuario, numeroPedido = null, idItem = null };
                var resultado = apagarCarga.Executar(input, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpDelete("{numeroCarga}/pedido/{numeroPedido}")]
        public async Task<IActionResult> ExcluirPedidoCarga(int numeroCarga, int numeroPedido, [FromServices] UsuarioLogado usuario)
        {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            var task = new Task<IActionResult>(() =>
            {
                ExcluirItensCarga apagarCarga = new ExcluirItensCarga();

                // Setting numeroPedido while idItem stays null narrows the input to one pedido
                // within the carga.
                ExcluirItensCargaInput input = new ExcluirItensCargaInput() { numeroCarga = numeroCarga, enderecoIpApiEnterprise = enderecoIpApiEnterprise, rotaApi = "api/Carga/{numeroCarga}/Pedido/{numeroPedido}", usuarioLogado = usuario, numeroPedido = numeroPedido, idItem = null };
                var resultado = apagarCarga.Executar(input, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpDelete("{numeroCarga}/pedido/{numeroPedido}/item/{idItem}")]
        public async Task<IActionResult> ExcluirItemPedidoCarga(int numeroCarga, int numeroPedido, int idItem, [FromServices] UsuarioLogado usuario)
        {
            var enderecoIpApiEnterprise = this.HttpContext.Features.Get<IHttpConnectionFeature>()?.LocalIpAddress?.ToString();

            var task = new Task<IActionResult>(() =>
            {
                ExcluirItensCarga apagarCarga = new ExcluirItensCarga();

                // All three identifiers are filled in here; for example, DELETE on carga 5, pedido
                // 12, item 3 sends numeroCarga 5, numeroPedido 12 and idItem 3.
                ExcluirItensCargaInput input = new ExcluirItensCargaInput() { numeroCarga = numeroCarga, enderecoIpApiEnterprise = enderecoIpApiEnterprise, rotaApi = "/api/Carga/{numeroCarga}/Pedido/{numeroPedido}/Item/{idItem}", usuarioLogado = usuario, numeroPedido = numeroPedido, idItem = idItem };
                var resultado = apagarCarga.Executar(input, this.dbContext, this.transactionContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
