/*
 * Serves HTTP endpoints under api/NotasFiscaisEntrada for incoming invoices identified by
 * numeroOrdem. Its actions register, move and delete product lots, list lots and items, switch
 * conference status, manage the exclusivity control, list invoices awaiting stock update, and
 * confirm stock. Each action builds a cold Task around a use case, starts it on the thread pool
 * and awaits it, then returns 200 with Resultado when Status is SUCESSO and 400 with Erro
 * otherwise. Write actions receive the injected ITransactionContext and the caller's OidUsuario,
 * which falls back to 0 when null, except in the two stock actions, where the fallback is 7. The
 * two lot-changing POST actions chain a second use case that reloads the order's lots, so a
 * successful response carries the current list.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Microsoft.AspNetCore.Mvc;
using Enterprise.UseCases.LoteProduto;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.NotasFiscaisEntrada;
using Enterprise.UseCases.Usuario;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class NotasFiscaisEntradaController : ControllerBase
    {
        /// <summary>
        /// Handed to every use case that writes: lot registration, movement and deletion, status
        /// changes, exclusivity control and stock confirmation.
        /// </summary>
        private ITransactionContext transactionContext;
        /// <summary>
        /// Shared by every action; the task bodies use it from thread-pool threads rather than the
        /// request thread.
        /// </summary>
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken; 

        public NotasFiscaisEntradaController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// numeroOrdem comes from the route and the lots to register come from the JSON body; for
        /// example, POST api/NotasFiscaisEntrada/123/lote gives numeroOrdem 123.
        /// </summary>
        [HttpPost("{numeroOrdem}/lote")]
        public async Task<IActionResult> Gravar(int numeroOrdem, [FromBody] CadastrarLotesProdutoNotaEntradaInput dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // A caller without OidUsuario is passed to the use case as user 0.
                var cadastrarLotesProduto = new CadastrarLotesProdutoNotaEntrada().Executar(numeroOrdem, dados, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                // Registration and reload are folded into one result. If registration fails, a new
                // ResultadoOperacao<List<LoteProdutoOutput>> carrying ERRO and the registration's
                // Erro is used instead and no reload runs. Otherwise BuscarLotesProdutoNotaEntrada
                // reads the order's lots again. For example, a registration error "X" ends as a
                // 400 with "X".
                var buscarLotesProduto = cadastrarLotesProduto.Status != StatusOperacao.SUCESSO ? new ResultadoOperacao<List<LoteProdutoOutput>> { Status = StatusOperacao.ERRO, Erro = cadastrarLotesProduto.Erro } : new BuscarLotesProdutoNotaEntrada().Executar(numeroOrdem, dbContext);

                // This one check covers a failure in either step; on success the body is the
                // reloaded lot list, not the registration result.
                if (buscarLotesProduto.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarLotesProduto.Erro);


                return Ok(buscarLotesProduto.Resultado);
            });
           
            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("{numeroOrdem}/MovimentarFluxoLote")]
        public async Task<IActionResult> MovimentarFluxoLote(int numeroOrdem, [FromBody] MovimentarFluxoLoteInput dados, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var movimentarFluxoLote = new MovimentarFluxoLote().Executar(numeroOrdem, dados, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                // Same chaining as Gravar: a failed movement short-circuits to ERRO with its own
                // Erro, and a successful one is followed by a fresh read of the order's lots.
                var buscarLotesProduto = movimentarFluxoLote.Status != StatusOperacao.SUCESSO ? new ResultadoOperacao<List<LoteProdutoOutput>> { Status = StatusOperacao.ERRO, Erro = movimentarFluxoLote.Erro } : new BuscarLotesProdutoNotaEntrada().Executar(numeroOrdem, dbContext);

                if (buscarLotesProduto.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarLotesProduto.Erro);


                return Ok(buscarLotesProduto.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Shares its C# name with the POST action above but is a separate overload on its own
        /// route; for example, DELETE api/NotasFiscaisEntrada/123/produto/ABC/lotes binds
        /// numeroOrdem 123 and codigoProduto "ABC".
        /// </summary>
        [HttpDelete("{numeroOrdem}/produto/{codigoProduto}/lotes")]
        public async Task<IActionResult> MovimentarFluxoLote(int numeroOrdem, string codigoProduto, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Unlike the lot-changing POST actions, no reload follows, so the response carries
                // the delete use case's own Resultado.
                var resultado = new DeletarLotesProdutoNotaEntrada().Executar(numeroOrdem, codigoProduto, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }


        /// <summary>
        /// Read-only: only numeroOrdem and dbContext reach the use case, and the resolved usuario
        /// is not passed on.
        /// </summary>
        [HttpGet("{numeroOrdem}/lote")]
        public async Task<IActionResult> Buscar(int numeroOrdem, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var buscarLotesProduto = new BuscarLotesProdutoNotaEntrada().Executar(numeroOrdem, dbContext);

                if (buscarLotesProduto.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarLotesProduto.Erro);

                return Ok(buscarLotesProduto.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpDelete("{numeroOrdem}/ControleExclusividade")]
        public async Task<IActionResult> ControleExclusividade(int numeroOrdem, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Clears the exclusivity control of the order in the route, acting as the caller's
                // id or as 0 when it is missing.
                var excluirControleExclusividadeNotaFiscalEntrada = new ExcluirControleExclusividadeNotaFiscalEntrada().Executar(numeroOrdem, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                if (excluirControleExclusividadeNotaFiscalEntrada.Status != StatusOperacao.SUCESSO)
                    return BadRequest(excluirControleExclusividadeNotaFiscalEntrada.Erro);

                return Ok(excluirControleExclusividadeNotaFiscalEntrada.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("{numeroOrdem}/SinalizarEmUsoParaConferenciaNoColetor")]
        public async Task<IActionResult> AlterarStatusConferencia(int numeroOrdem, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // This use case takes transactionContext before the user id, an argument order
                // different from the lot use cases above.
                var alterarStatusParaEmConferenciaColetor = new AlterarStatusParaEmConferenciaColetor().Executar(numeroOrdem, dbContext, transactionContext, usuario.OidUsuario ?? 0);

                if (alterarStatusParaEmConferenciaColetor.Status != StatusOperacao.SUCESSO)
                    return BadRequest(alterarStatusParaEmConferenciaColetor.Erro);

                return Ok(alterarStatusParaEmConferenciaColetor.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("{numeroOrdem}/AlterarStatusParaAgConferencia")]
        public async Task<IActionResult> AlterarStatusParaAguardandoConferencia(int numeroOrdem, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var alterarStatusParaAguardandoConferencia = new AlterarStatusParaAguardandoConferencia().Executar(numeroOrdem, dbContext, transactionContext, usuario.OidUsuario ?? 0);

                if (alterarStatusParaAguardandoConferencia.Status != StatusOperacao.SUCESSO)
                    return BadRequest(alterarStatusParaAguardandoConferencia.Erro);

                return Ok(alterarStatusParaAguardandoConferencia.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// filtros has no source attribute, so MVC binds its properties from route, query string or
        /// form values.
        /// </summary>
        [HttpGet("ListarNFConferidaENaoConfirmada")]
        [ModelStateValidate]
        public async Task<IActionResult> ListarNFConferidaENaoConfirmada(ListarConferidaENaoConfirmadaNotaFiscalEntradaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var buscarConferenciasConsolidadas = new ListarConferidaENaoConfirmadaNotaFiscalEntrada().Executar(filtros, dbContext);

                if (buscarConferenciasConsolidadas.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarConferenciasConsolidadas.Erro);

                return Ok(buscarConferenciasConsolidadas.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{numeroOrdem}/Itens")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarItens(int numeroOrdem, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // numeroOrdem is wrapped in the use case's nested Input type rather than passed to
                // Executar directly.
                var buscarItensNotaFiscalEntrada = new BuscarItensNotaFiscalEntrada()
                    .Executar(new BuscarItensNotaFiscalEntrada.Input { NumeroOrdem = numeroOrdem }, dbContext);

                if (buscarItensNotaFiscalEntrada.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarItensNotaFiscalEntrada.Erro);

                return Ok(buscarItensNotaFiscalEntrada.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// The input type is fully qualified, which pins down the
        /// AdicionarControleExclusividadeNotaFiscalEntradaInput that the JSON body binds to.
        /// </summary>
        [HttpPost("GerarControleExclusividade")]
        [ModelStateValidate]
        public async Task<IActionResult> GerarControleExclusividadeNotaFiscalEntrada([FromBody] UseCases.NotasFiscaisEntrada.AdicionarControleExclusividadeNotaFiscalEntradaInput input, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The caller's id, or 0 when missing, is recorded together with the control entry
                // created from the input.
                var adicionarControleExclusividade = new AdicionarControleExclusividadeNotaFiscalEntrada().Executar(input, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                if (adicionarControleExclusividade.Status != StatusOperacao.SUCESSO)
                    return BadRequest(adicionarControleExclusividade.Erro);

                return Ok(adicionarControleExclusividade.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("RemoverControleExclusividade")]
        [ModelStateValidate]
        public async Task<IActionResult> RemoverControleExclusividadeNotaFiscalEntrada([FromBody] RemoverControleExclusividadeNotaFiscalEntradaInput input, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var removerControleExclusividadeNotaFiscalEntrada = new RemoverControleExclusividadeNotaFiscalEntrada().Executar(input, usuario.OidUsuario ?? 0, dbContext, transactionContext);

                if (removerControleExclusividadeNotaFiscalEntrada.Status != StatusOperacao.SUCESSO)
                    return BadRequest(removerControleExclusividadeNotaFiscalEntrada.Erro);

                return Ok(removerControleExclusividadeNotaFiscalEntrada.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Every filter is a simple parameter bound by name from the request; the three flags
        /// become false when absent, and the dates, branch code and paging values stay null when
        /// omitted.
        /// </summary>
        [HttpGet("AguardandoAtualizacaoEstoque")]
        public async Task<IActionResult> ListarNotasFiscaisAguardandoAtualizacaoEstoque(
            DateTime? dataInicial,
            DateTime? dataFinal,
            string? codigoFilial,
            bool aguardandoConferencia,
            bool aguardandoConfirmacao,
            bool crossDocking,
            int? numeroPagina,
            int? tamanhoPagina,
            [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Copies the query values into the use case Input; UsuarioOid takes the caller's
                // OidUsuario, or 7 when it is null.
                var dados = new ListarNotasFiscaisAguardandoAtualizacaoEstoque.Input
                {
                    DataInicial = dataInicial,
                    DataFinal = dataFinal,
                    CodigoFilial = codigoFilial,
                    AguardandoConferencia = aguardandoConferencia,
                    AguardandoConfirmacao = aguardandoConfirmacao,
                    CrossDocking = crossDocking,
                    UsuarioOid = usuario.OidUsuario ?? 7,
                    NumeroPagina = numeroPagina,
                    TamanhoPagina = tamanhoPagina
                };

                var buscarNotasFiscaisAguardandoAtualizacaoEstoque = new ListarNotasFiscaisAguardandoAtualizacaoEstoque().Executar(dados, dbContext);

                if (buscarNotasFiscaisAguardandoAtualizacaoEstoque.Status != StatusOperacao.SUCESSO)
                    return BadRequest(buscarNotasFiscaisAguardandoAtualizacaoEstoque.Erro);

                return Ok(buscarNotasFiscaisAguardandoAtualizacaoEstoque.Resultado);
            });

            task.Start();

            // Awaiting the task yields its IActionResult directly, so task.Result is not needed
            // here.
            var retorno = await task;

            return retorno;
        }

        [HttpPost("{numeroOrdem}/ConfirmacaoEstoque")]
        public async Task<IActionResult> ConfirmarEstoque(
            int numeroOrdem,
            [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // UsuarioOid falls back to 7 when the caller has no OidUsuario, as in the listing
                // above.
                var dados = new ConfirmarEstoque.Input
                {
                    NumeroOrdem = numeroOrdem,
                    UsuarioOid = usuario.OidUsuario ?? 7
                };

                // Confirmation runs with the transaction context, since it changes stock for the
                // order given in the route.
                var confirmarEstoque = new ConfirmarEstoque().Executar(dados, dbContext, transactionContext);

                if (confirmarEstoque.Status != StatusOperacao.SUCESSO)
                    return BadRequest(confirmarEstoque.Erro);

                // Only the Sucesso member of Resultado goes into the response, not the whole
                // result object.
                return Ok(confirmarEstoque.Resultado.Sucesso);
            });

            task.Start();

            var retorno = await task;

            return retorno;
        }
    }
}
