/*
 * Exposes POST endpoints that each turn a filter body into a generated report. For every route,
 * the logged-in user's id fetches report parameters. Those parameters and the filters then load a
 * dataset type specific to that route, and the loaded dataset goes to a Jasper report generator
 * set to the Linux container environment. Every action uses the same three-step chain over the
 * dbContext member. It returns the final step's Resultado as 200 or its Erro as 400. The work runs
 * inside a manually started task, so the chain runs synchronously on a scheduler thread while the
 * request awaits it.
 */
using Enterprise.Datasets;
using Enterprise.Datasets.Compras.PedidosCompras;
using Enterprise.Datasets.Estoque.MovimentacaoDeEstoque;
using Enterprise.Datasets.Estoque.ValorTotalDoEstoque;
using Enterprise.Datasets.Logs;
using Enterprise.Datasets.Venda.PedidosDeVenda;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers;

public partial class RelatoriosController : ControllerBase {

    /// <summary>
    /// Filters are bound from the JSON request body and the user comes from the service container.
    /// The dataset built here is MovimentacaoDeEstoqueDataSet.
    /// </summary>
    [HttpPost("/api/relatorios/R0025")]
    public async Task<IActionResult> GerarRelatorioR0025([FromBody] FiltrosRelatorioR0025 filtros, [FromServices] UsuarioLogado usuarioLogado) { 
        // The task is created cold with the constructor, so nothing runs until Start below. The
        // lambda captures filtros, usuarioLogado and dbContext, and uses them on whatever thread
        // the scheduler picks.
        var task = new Task<IActionResult>(() => { 
            // A null OidUsuario is not rejected here: GetValueOrDefault passes the default value
            // of its underlying type, and the lookup decides what that id yields. The returned
            // value carries Status, Resultado and Erro, which the rest of the method reads.
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            // Each PipeResultado step receives the previous step's value as r and reads
            // r.Resultado. The parameters feed the dataset constructor together with the filters,
            // and Carregar's result becomes the Dataset of the Jasper input.
            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new MovimentacaoDeEstoqueDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<MovimentacaoDeEstoqueDataSet>()._(new GerarRelatorioJasper<MovimentacaoDeEstoqueDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            // Only SUCESSO maps to 200 with the report result; any other status returns 400 with
            // Erro as the body.
            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        // Start is required because a task built with new Task stays in the Created state.
        // Awaiting it unstarted would never complete and would leave the request hanging. Start
        // queues it to the current TaskScheduler.
        task.Start();

        // Awaiting frees the request thread while the report is produced. An exception thrown
        // inside the lambda is rethrown here instead of becoming a 400.
        return await task;
    }

    /// <summary>
    /// Same chain as R0025, but the dataset constructor also receives the Sintetico value of
    /// PedidosComprasDataSet.EnumTipoDeRelatorioPedidosCompras, fixed in code rather than taken
    /// from the filters.
    /// </summary>
    [HttpPost("/api/relatorios/R0026")]
    public async Task<IActionResult> GerarRelatorioR0026([FromBody] FiltrosRelatorioR0026 filtros, [FromServices] UsuarioLogado usuarioLogado) { 
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new PedidosComprasSinteticoDataSet(dbContext, filtros, r.Resultado, PedidosComprasDataSet.EnumTipoDeRelatorioPedidosCompras.Sintetico).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<PedidosComprasSinteticoDataSet>()._(new GerarRelatorioJasper<PedidosComprasSinteticoDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        // As in every action here, removing Start would make the await below wait forever.
        task.Start();

        return await task;
    }

    /// <summary>
    /// R0027 and R0028 differ only in the dataset type, PedidosDeVendaAnaliticoDataSet versus
    /// PedidosDeVendaSinteticoDataSet, each bound to its own filter class.
    /// </summary>
    [HttpPost("/api/relatorios/R0027")]
    public async Task<IActionResult> GerarRelatorioR0027([FromBody] FiltrosRelatorioR0027 filtros, [FromServices] UsuarioLogado usuarioLogado) { 
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new PedidosDeVendaAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<PedidosDeVendaAnaliticoDataSet>()._(new GerarRelatorioJasper<PedidosDeVendaAnaliticoDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        task.Start();

        return await task;
    }

    /// <summary>
    /// Uses PedidosDeVendaSinteticoDataSet with FiltrosRelatorioR0028; the chain and the
    /// status-to-response mapping match the other actions.
    /// </summary>
    [HttpPost("/api/relatorios/R0028")]
    public async Task<IActionResult> GerarRelatorioR0028([FromBody] FiltrosRelatorioR0028 filtros, [FromServices] UsuarioLogado usuarioLogado) { 
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new PedidosDeVendaSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<PedidosDeVendaSinteticoDataSet>()._(new GerarRelatorioJasper<PedidosDeVendaSinteticoDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        task.Start();

        return await task;
    }

    /// <summary>
    /// Builds ValorTotalDoEstoqueDataSet from FiltrosRelatorioR0029. The environment passed to the
    /// generator is again CONTAINER_LINUX, so changing the deployment target means editing every
    /// action.
    /// </summary>
    [HttpPost("/api/relatorios/R0029")]
    public async Task<IActionResult> GerarRelatorioR0029([FromBody] FiltrosRelatorioR0029 filtros, [FromServices] UsuarioLogado usuarioLogado) {
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new ValorTotalDoEstoqueDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<ValorTotalDoEstoqueDataSet>()._(new GerarRelatorioJasper<ValorTotalDoEstoqueDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        task.Start();

        return await task;
    }

        /// <summary>
        /// R0030 and R0033 use the ClientesInadimplentes datasets in their Analitico and Sintetico
        /// forms. Each takes its own filter class through the same constructor shape.
        /// </summary>
        [HttpPost("/api/relatorios/R0030")]
    public async Task<IActionResult> GerarRelatorioR0030([FromBody] FiltrosRelatorioR0030 filtros, [FromServices] UsuarioLogado usuarioLogado) {
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new ClientesInadimplentesAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<ClientesInadimplentesAnaliticoDataSet>()._(new GerarRelatorioJasper<ClientesInadimplentesAnaliticoDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            // The failure path returns only Erro, so a caller cannot tell from the status code
            // which of the three steps produced the failure.
            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        task.Start();

        return await task;
    }

     /// <summary>
     /// Builds OcorrenciasDeLogDataSet from FiltrosRelatorioR0031, with the same parameter lookup
     /// and generator call as the other routes.
     /// </summary>
     [HttpPost("/api/relatorios/R0031")]
    public async Task<IActionResult> GerarRelatorioR0031([FromBody] FiltrosRelatorioR0031 filtros, [FromServices] UsuarioLogado usuarioLogado) {
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new OcorrenciasDeLogDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<OcorrenciasDeLogDataSet>()._(new GerarRelatorioJasper<OcorrenciasDeLogDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        task.Start();

        return await task;
    }

    /// <summary>
    /// Uses ClientesInadimplentesSinteticoDataSet. Like every action here, it creates a new
    /// ObterDadosImutaveisRelatorio and a new generator per request, so no step instance is shared
    /// between requests.
    /// </summary>
    [HttpPost("/api/relatorios/R0033")]
    public async Task<IActionResult> GerarRelatorioR0033([FromBody] FiltrosRelatorioR0033 filtros, [FromServices] UsuarioLogado usuarioLogado) {
        var task = new Task<IActionResult>(() => { 
            var parametrosImutaveis =  new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

            var retorno =
                parametrosImutaveis
                .PipeResultado((r) => new ClientesInadimplentesSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                .PipeResultado((r) => new GerarRelatorioJasper<ClientesInadimplentesSinteticoDataSet>()._(new GerarRelatorioJasper<ClientesInadimplentesSinteticoDataSet>.Input() { Dataset = r.Resultado, Ambiente = Ambiente.CONTAINER_LINUX }));

            if(retorno.Status == StatusOperacao.SUCESSO)
                return Ok(retorno.Resultado);
            else
                return BadRequest(retorno.Erro);
        });

        // The task runs on the scheduler while this method suspends at the await that follows.
        task.Start();

        return await task;
    }
}
