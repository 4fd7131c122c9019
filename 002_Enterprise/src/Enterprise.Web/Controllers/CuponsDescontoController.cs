/*
 * Maps routes under api/CuponsDesconto to discount-coupon use cases: lookup by id, paged listing,
 * listing by CPF/CNPJ with branch and product filters, creation, use on an e-commerce order,
 * update and deletion. Each action creates its use case, runs it inside a started task, and turns
 * the returned ResultadoOperacao into 400 with Erro when Status is not SUCESSO. Otherwise it
 * returns 200 with a chosen part of Resultado. Only the writing actions receive the transaction
 * context, and create, update and delete also pass the logged-in user's id.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.CupomDesconto;
using Enterprise.UseCases.CupomDesconto.Contratos;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CuponsDescontoController : ControllerBase
    {
        private ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;
        public CuponsDescontoController(
             EnterpriseDBContext dbContext,
             ITransactionContext transactionContext,
             IObterDadosUsuarioPorToken obterDadosUsuarioPorToken
            )
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// The id comes from the route. The literal listar and listarPorCpfCnpj routes below take
        /// precedence over this template, so those paths never reach this action.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> Buscar(int id, [FromServices] UsuarioLogado usuarios)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // The output type is fully qualified because a second CupomDescontoOutput exists
                // in the imported Contratos namespace, and the create and update actions use that
                // one.
                ResultadoOperacao<UseCases.CupomDesconto.CupomDescontoOutput> resultado = new UseCases.CupomDesconto.BuscarCupomPorId().Executar(id, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);
            });

            tarefa.Start();
            await tarefa;

            // The task has completed once the await returns, so reading Result here does not
            // block.
            return tarefa.Result;
        }

        [HttpGet("listar")]
        public async Task<IActionResult> ListarTodos(int tamanhoPagina, int numeroPagina, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // Both paging values come from the query string. Missing ones bind as 0 and are
                // passed to the use case unchanged.
                ResultadoOperacao<ListarTodosOsCuponsOutput> resultado = new ListarTodosOsCupons().Executar(tamanhoPagina, numeroPagina, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                // Only the Cupons collection is sent back, not the whole output object.
                return Ok(resultado.Resultado.Cupons);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        /// <summary>
        /// cpfCnpj, filiais and referenciasProdutos are bound from the query string, with lists
        /// built from repeated keys. For example, ?cpfCnpj=X&amp;filiais=01&amp;filiais=02 yields
        /// Filiais [01, 02].
        /// </summary>
        [HttpGet("listarPorCpfCnpj")]
        public async Task<IActionResult> ListarPorCpf(string cpfCnpj, List<string> filiais, List<string> referenciasProdutos, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                ListarCuponsDescontoPorCpfCnpjInput input = new ListarCuponsDescontoPorCpfCnpjInput
                {
                    Filiais = filiais, Referencias = referenciasProdutos
                };

                ResultadoOperacao<ListarCuponsDescontoPorCpfCnpjOutput> resultado = new ListarCuponsDescontoPorCpfCnpj().Executar(cpfCnpj, input, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado.Cupons);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        [HttpPost]
        public async Task<IActionResult> CadastrarCupom([FromBody] CupomDescontoInput dados, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // The null-forgiving operator only silences the compiler. If OidUsuario has no
                // value, Value throws inside the task and the exception surfaces at the await
                // instead of producing a 400.
                ResultadoOperacao<UseCases.CupomDesconto.Contratos.CupomDescontoOutput> resultado = new CadastrarCupomDesconto().Executar(dados, usuario.OidUsuario!.Value, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado.Cupom);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        [HttpPost("UtilizarCupomPedidoEcommerce")]
        public async Task<IActionResult> UtilizarCupomPedidoECommerce([FromBody] UtilizarCupomDescontoInput dados, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // This use case receives no user id. The response body is just the
                // IdCupomDescontoControle from its output.
                ResultadoOperacao<UtilizarCupomDescontoOutput> resultado = new UtilizarCupomDesconto().Executar(dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado.IdCupomDescontoControle);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        [HttpPatch("{id}")]
        public async Task<IActionResult> AtualizarCupom(int id, [FromBody] CupomDescontoInput dados, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // The route id is passed to the use case separately from the body, alongside the
                // same user id that creation uses.
                ResultadoOperacao<UseCases.CupomDesconto.Contratos.CupomDescontoOutput> resultado = new AtualizarCupomDesconto().Executar(id, dados, usuario.OidUsuario!.Value, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado.Cupom);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Deletar([FromServices] UsuarioLogado usuario, int id)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // The boolean produced by the use case becomes the 200 body.
                ResultadoOperacao<bool> resultado = new DeletarCupomDesconto().Executar(id, usuario.OidUsuario.Value, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);
            });

            tarefa.Start();
            await tarefa;

            return tarefa.Result;
        }
    }
}
