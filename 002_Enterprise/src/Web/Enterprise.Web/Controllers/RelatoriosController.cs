/*
 * Exposes HTTP endpoints for the report centre: listing menu permissions and report names,
 * managing a user's favourite reports and saved filters, fetching filter and sort options, running
 * a cleanup script, and generating the R0002, R0005, R0006 and R0007 reports. Every action wraps
 * its work in a cold Task, starts it on the current scheduler, awaits it and returns the
 * IActionResult the task produced. Each action instantiates a use-case class, calls its Executar
 * or _ method, and maps StatusOperacao.SUCESSO to Ok and any other status to BadRequest with the
 * operation's Erro. The injected database context is shared by all data-touching actions, while
 * the transaction context is passed only to the operations that write (favourite, unfavourite,
 * save, delete and change filter). Report generation chains dataset loading and Jasper rendering
 * through PipeResultado.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Datasets.Custo.CustoMedio;
using Enterprise.Datasets.Danfe;
using Enterprise.Datasets.Estoque;
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque.PorData;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios;
using Enterprise.UseCases.CentralDeRelatorios.Filtros;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos;
using Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos.Contratos;
using Enterprise.UseCases.Relatorios;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Sistema;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public partial class RelatoriosController : ControllerBase
    {
        /// <summary>
        /// Request-scoped database context handed to every use case that reads or writes data.
        /// </summary>
        private readonly EnterpriseDBContext dbContext;
        /// <summary>
        /// Handed only to the write operations, alongside dbContext.
        /// </summary>
        private ITransactionContext transactionContext;

        public RelatoriosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.dbContext = dbContext;
            this.transactionContext = transactionContext;
        }

        /// <summary>
        /// Turns a Base64 string into text by decoding it to bytes and reading those bytes as
        /// UTF-8; Convert.FromBase64String throws FormatException on input that is not valid
        /// Base64.
        /// </summary>
        private static string decodifica(string url)
        {
            byte[] b = Convert.FromBase64String(url);
            return System.Text.Encoding.UTF8.GetString(b);
        }

        [HttpGet("/api/relatorios/permissao")]
        public async Task<IActionResult> ListarPermissaoRelatorios([FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The user id falls back to 0 when the logged-in user has no OidUsuario; 41509 is
                // passed through unchanged as the domain id.
                var resultado = new ObterPermissoesMenus().Executar(new ObterPermissoesMenusInput
                {
                    OidDominio = 41509,
                    OidUsuario = usuarioLogado.OidUsuario ?? 0
                }, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            
            // The task is created cold, so it does nothing until Start schedules it; awaiting an
            // unstarted task would never complete.
            task.Start();
            
            await task;

            // The task has already finished at this point, so reading Result does not block; an
            // exception inside the lambda surfaces at the await above instead.
            return task.Result;
        }


        [HttpPost("/api/relatorios/{codigoRelatorio}/favorito")]
        public async Task<IActionResult> SalvarRelatorioFavorito([FromRoute] string codigoRelatorio, [FromBody] FavoritarRelatorioInput input, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Passes both the logged-in user's id and the body's OidUsuario, so the target
                // user of the favourite can differ from the caller.
                var operacao = new FavoritarRelatorio().Executar(codigoRelatorio, usuarioLogado.OidUsuario ?? 0, input.OidUsuario, dbContext, transactionContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpDelete("/api/relatorios/{codigoRelatorio}/favorito/{idFavorito}")]
        public async Task<IActionResult> ExcluirRelatorioFavorito([FromRoute] string codigoRelatorio, [FromRoute] int idFavorito, [FromServices] UsuarioLogado usuarioLogado)
        {
            // Calling Start on a stopwatch that StartNew already started has no effect, so timing
            // begins here and covers scheduling plus execution of the task.
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

            stopwatch.Start();

            var task = new Task<IActionResult>(() =>
            {
                var operacao = new DesfavoritarRelatorio().Executar(idFavorito, codigoRelatorio, usuarioLogado.OidUsuario ?? 0, dbContext, transactionContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });

             task.Start();
            
            await task;
            
            // The elapsed time is written to the console only after the task completes; an
            // exception thrown from the awaited task skips this log.
            stopwatch.Stop();

            long tempoExecucao = stopwatch.ElapsedMilliseconds;

            Console.WriteLine($"Tempo decorrido para 'Deletar Filtro Relatorio do relatorio  de código {codigoRelatorio} e do usuario' e de identificador {idFavorito}: {tempoExecucao} ms");

            return task.Result;
        }

        [HttpGet("/api/relatorios/favorito")]
        public async Task<IActionResult> ListarRelatoriosFavoritos([FromServices] UsuarioLogado usuarioLogado, [FromQuery] int? oidUsuario, [FromQuery] string? codigoRelatorio)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The queried user defaults to the caller: with no oidUsuario in the query and a
                // caller whose OidUsuario is 5, both user arguments are 5; with no query value and
                // a null caller id, both are 0.
                var relatoriosFavoritos = new ListarRelatoriosFavoritos().Executar(codigoRelatorio, usuarioLogado.OidUsuario ?? 0, oidUsuario ?? usuarioLogado.OidUsuario ?? 0, dbContext);


                if (relatoriosFavoritos.Status != StatusOperacao.SUCESSO) return BadRequest(relatoriosFavoritos.Erro);

                return Ok(relatoriosFavoritos.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpGet("/api/relatorios/listarNomes")]
        public async Task<IActionResult> ListarNomesRelatorios()
        {
            var task = new Task<IActionResult>(() =>
            {
                var operacao = new ListarNomesRelatorios().Executar();

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                // Only the Relatorios collection is returned; a null Resultado yields Ok with a
                // null body.
                return Ok(operacao.Resultado?.Relatorios);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpPost("/api/relatorios/{codigoRelatorio}/filtro")]
        public async Task<IActionResult> SalvarFiltroRelatorio([FromRoute] string codigoRelatorio, [FromBody] DadosSalvarFiltroRelatorioInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Name, filter payload and target user come from the body, while the caller's id
                // is passed separately as the acting user.
                var operacao = new SalvarFiltroRelatorio().Executar(dados.nome, codigoRelatorio, dados.filtro, dados.oidUsuario, usuarioLogado.OidUsuario ?? 0, dbContext, transactionContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpDelete("/api/relatorios/{codigoRelatorio}/filtro/{idFiltro}")]
        public async Task<IActionResult> ExcluirFiltroRelatorio([FromRoute] string codigoRelatorio, [FromRoute] int idFiltro, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Deletes by idFiltro within codigoRelatorio, acting as the logged-in user.
                var operacao = new ExcluirFiltroRelatorio().Executar(idFiltro, codigoRelatorio, usuarioLogado.OidUsuario ?? 0, dbContext, transactionContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpPut("/api/relatorios/{codigoRelatorio}/filtro/{idFiltro}")]
        public async Task<IActionResult> AlterarFiltroRelatorio([FromRoute] string codigoRelatorio, [FromRoute] int idFiltro, [FromServices] UsuarioLogado usuarioLogado, [FromBody] DadosAlterarFiltroRelatorioInput dados)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Only the name and filter content are taken from the body; id and report code
                // come from the route.
                var operacao = new AlterarFiltroRelatorio().Executar(idFiltro, codigoRelatorio, dados.nome, dados.filtro, usuarioLogado.OidUsuario ?? 0, dbContext, transactionContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpGet("/api/relatorios/{codigoRelatorio}/filtro/{idFiltro}")]
        public async Task<IActionResult> ObterFiltroRelatorio([FromRoute] string codigoRelatorio, [FromRoute] int idFiltro, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Reuses the list operation with a concrete idFiltro and the caller's id for both
                // user arguments, so only the caller's own filter is looked up.
                var operacao = new ListarFiltrosRelatorio().Executar(idFiltro, codigoRelatorio, usuarioLogado.OidUsuario ?? 0, usuarioLogado.OidUsuario ?? 0, dbContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                // Returns the first match or null; an empty list therefore produces Ok with no
                // value, which the default ASP.NET Core formatters send as 204 No Content.
                return Ok(operacao.Resultado?.FirstOrDefault());
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpGet("/api/relatorios/{codigoRelatorio}/filtro")]
        public async Task<IActionResult> ListarFiltroRelatorio([FromRoute] string codigoRelatorio, [FromQuery] int? oidUsuario, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // A null first argument lists every filter of the report; the listed user defaults
                // to the caller, and the caller's id is also passed as the acting user.
                var operacao = new ListarFiltrosRelatorio().Executar(null, codigoRelatorio, oidUsuario ?? usuarioLogado.OidUsuario ?? 0, usuarioLogado.OidUsuario ?? 0, dbContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpGet("/api/relatorios/{codigoRelatorio}/filtro/opcoes")]
        public async Task<IActionResult> ObterOpcoesFitrosRelatorio([FromRoute] string codigoRelatorio)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Report-specific filter options, looked up only by codigoRelatorio without user
                // context.
                var operacao = new ObterOpcoesFiltrosRelatorio().Executar(codigoRelatorio, dbContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }


        [HttpGet("/api/relatorios/{codigoRelatorio}/ordenacao")]
        public async Task<IActionResult> ObterOrdenacaoRelatorio([FromRoute] string codigoRelatorio)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Sort options for the report, also independent of the caller.
                var operacao = new ListarOpcoesOrdenacaoRelatorio().Executar(codigoRelatorio, dbContext);

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }

        [HttpPost("/api/relatorios/Limpar")]
        public async Task<IActionResult> ExecutarLimpezaRelatorios([FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Runs the fixed cleanup script path, passing the caller's id and the integer list
                // exactly as written.
                var operacao = new ExecutarScriptShell().Executar("/executar-limpeza-relatorios.sh", usuarioLogado.OidUsuario ?? 0, new List<int>(){1, 10});

                if (operacao.Status != StatusOperacao.SUCESSO) return BadRequest(operacao.Erro);

                return Ok(operacao.Resultado);
            });
            
            task.Start();
            
            await task;

            return task.Result;
        }


        /// <summary>
        /// numeroOrdem, filialOid and numeroCasasDecimaisQuantidade have no binding attribute, so
        /// they are bound from the query string or form, and the logo arrives as an uploaded form
        /// file.
        /// </summary>
        [HttpPost("/api/relatorios/R0002")]
        public async Task<IActionResult> GerarRelatorioR0002(int numeroOrdem, int filialOid, int numeroCasasDecimaisQuantidade, IFormFile arquivoLogotipo, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {

                byte[]? arquivoLogotipoBytes = null;

                // A missing or zero-length upload leaves arquivoLogotipoBytes null, and the
                // dataset receives null instead of an empty array.
                if (arquivoLogotipo?.Length > 0)
                {
                    // The upload is buffered into memory in full so the dataset receives a byte
                    // array; the stream is disposed when this block ends.
                    using var ms = new MemoryStream();

                    arquivoLogotipo.CopyTo(ms);
                    arquivoLogotipoBytes = ms.ToArray();
                }

                // The dataset is loaded first, and its result is piped into the Jasper generator
                // configured for the Linux container environment; the final Status decides the
                // response.
                var output = new DanfeSimplificadoDataSet(dbContext, numeroOrdem, filialOid, numeroCasasDecimaisQuantidade, arquivoLogotipoBytes)
                            .Carregar()
                            .PipeResultado(r =>  new GerarRelatorioJasper<DanfeSimplificadoDataSet>()._(new GerarRelatorioJasper<DanfeSimplificadoDataSet>.Input { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

                if (output.Status == StatusOperacao.SUCESSO)
                {
                    Response.Headers.Add("Content-Type", "text/plain"); // this should indicate guid string to the client
                    Response.Headers.Add("Cache-Control", "no-cache");
                      
                    // Unlike R0005 to R0007, only the generated report's GUID is returned, not the
                    // whole result object.
                    return Ok(output.Resultado.GUIDRelatorio);
                }

                return BadRequest(output.Erro);
            });
            
            task.Start();
            
            var result = await task;

            return result;
        }

        [HttpPost("/api/relatorios/R0005")]
        public async Task<IActionResult> GerarRelatorio0005([FromBody] FiltrosRelatorioR0005 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {

                // Loads per-user data that the report dataset needs, keyed by the caller's id or 0
                // when the caller has none.
                var outputObterDados = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario ?? 0 }, dbContext);

                // Three stages run in order: fixed data for the user, then the dataset built from
                // the filters and that data as a by-date physical stock position, then Jasper
                // rendering of the loaded dataset.
                var output = outputObterDados
                            .PipeResultado(r =>  new PosicaoFisicaEstoquePorDataModeloUmDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.PorData).Carregar())
                            .PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoquePorDataModeloUmDataSet>()._(new GerarRelatorioJasper<PosicaoFisicaEstoquePorDataModeloUmDataSet>.Input { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX}));

                if (output.Status == StatusOperacao.SUCESSO)
                {
                    // The whole rendering result is returned, in contrast to R0002, which returns
                    // only the GUID.
                    return Ok(output.Resultado);
                }

                return BadRequest(output.Erro);
            });
            
            task.Start();
            
            var result = await task;

            return result;
        }

        [HttpPost("/api/relatorios/R0006")]
        public async Task<IActionResult> GerarRelatorio0006([FromBody] FiltrosRelatorioR0006 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {

                // Same first stage as R0005: per-user fixed data feeding the dataset.
                var outputObterDados = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario ?? 0 }, dbContext);

                // The inventory-register dataset is built from the R0006 filters and the fixed
                // data, loaded, then piped to Jasper rendering for the Linux container.
                var output = outputObterDados
                            .PipeResultado(r =>  new RegistroDeInventarioDataSet(dbContext, filtros, r.Resultado).Carregar())
                            .PipeResultado(r => new GerarRelatorioJasper<RegistroDeInventarioDataSet>()._(new GerarRelatorioJasper<RegistroDeInventarioDataSet>.Input { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX}));

                if (output.Status == StatusOperacao.SUCESSO)
                {
                    return Ok(output.Resultado);
                }

                // A failure at any stage is reported through the Erro of the final piped output.
                return BadRequest(output.Erro);
            });
            
            task.Start();
            
            var result = await task;

            return result;
        }

        [HttpPost("/api/relatorios/R0007")]
        public async Task<IActionResult> GerarRelatorio0007([FromBody] FiltrosRelatorioR0007 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {

                // Same first stage as R0005 and R0006, keyed by the caller's id.
                var outputObterDados = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario ?? 0 }, dbContext);

                // The average-cost dataset is built from the R0007 filters and the fixed data,
                // loaded, and then rendered by the Jasper generator typed to CustoMedioDataSet.
                var output = outputObterDados
                            .PipeResultado(r =>  new CustoMedioDataSet(dbContext, filtros, r.Resultado).Carregar())
                            .PipeResultado(r => new GerarRelatorioJasper<CustoMedioDataSet>()._(new GerarRelatorioJasper<CustoMedioDataSet>.Input { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX}));

                if (output.Status == StatusOperacao.SUCESSO)
                {
                    return Ok(output.Resultado);
                }

                return BadRequest(output.Erro);
            });
            
            task.Start();
            
            // Awaiting directly yields the IActionResult, so Result is not read here as it is in
            // the non-report actions.
            var result = await task;

            return result;
        }

    }
}
