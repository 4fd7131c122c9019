/*
 * Exposes eight POST endpoints that each turn a JSON filter body into a Jasper report and return
 * it as the HTTP response. Every endpoint follows the same pipeline. It loads the fixed report
 * parameters for the logged-in user, builds and loads a report-specific dataset from the
 * controller's dbContext using the filters and those parameters, then renders that dataset through
 * GerarRelatorioJasper for a Linux container environment. Success returns 200 with the render
 * output, and any other status returns 400 with the operation's error. The work runs inside a
 * manually started Task so the synchronous pipeline runs away from the request's own call path.
 */
using Enterprise.DB;
using Enterprise.Datasets.Comissao.Porfaturamento;
using Enterprise.Datasets.Entrada.DiarioDeEntrada;
using Enterprise.Datasets.Saida.DiarioDeSaida;
using Enterprise.UseCases.Relatorios;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using Enterprise.Datasets.Comissao.Produto;

namespace Enterprise.Web.Controllers;

public partial class RelatoriosController : ControllerBase
{
    
    #region rota:  /api/relatorios/R0036
    /// <summary>
    /// Endpoint R0036 uses the daily outbound per-note dataset. The filter body is bound from JSON
    /// and UsuarioLogado is resolved from dependency injection, not from the request.
    /// </summary>
    [HttpPost("/api/relatorios/R0036")]
    public async Task<IActionResult> GerarRelatorioR0036([FromBody] FiltrosRelatorioR0036 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        // The Task is created cold: the constructor only stores the delegate, and nothing runs
        // until Start is called below. The delegate itself is fully synchronous, including the
        // database reads.
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // A user without an OidUsuario is not rejected here. GetValueOrDefault passes the
            // default of the id's underlying type, so the lookup decides what an absent user
            // means.
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // Each PipeResultado step receives the previous ResultadoOperacao as r and reads its
            // Resultado. The immutable parameters go into the dataset constructor, and the loaded
            // dataset goes into the Jasper input. The type argument must match in all three
            // places, so the Output type names the same dataset.
            ResultadoOperacao<GerarRelatorioJasper<DiarioDeSaidaPorNotaDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new DiarioDeSaidaPorNotaDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<DiarioDeSaidaPorNotaDataSet>()
                                                ._(new GerarRelatorioJasper<DiarioDeSaidaPorNotaDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            // Only StatusOperacao.SUCESSO counts as success. Any other status value becomes a 400,
            // carrying whatever Erro the pipeline produced.
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        // Start queues the delegate on the current task scheduler. Without this call the awaited
        // task would never complete and the request would hang.
        task.Start();
        // Awaiting unwraps the IActionResult. An exception thrown inside the delegate, such as a
        // database failure, is rethrown here instead of becoming a BadRequest.
        return await task;
    }
    #endregion
    
    #region rota:  /api/relatorios/R0037
    /// <summary>
    /// Endpoint R0037 is the inbound counterpart of R0036. It uses the daily inbound per-note
    /// dataset with its own filter type, and the rest of the pipeline is identical.
    /// </summary>
    [HttpPost("/api/relatorios/R0037")]
    public async Task<IActionResult> GerarRelatorioR0037([FromBody] FiltrosRelatorioR0037 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // The dataset constructor takes the raw filters and the parameters produced by the
            // previous step. Load errors surface through Carregar's ResultadoOperacao, not through
            // this method.
            ResultadoOperacao<GerarRelatorioJasper<DiarioDeEntradaPorNotaDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new DiarioDeEntradaPorNotaDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<DiarioDeEntradaPorNotaDataSet>()
                                                ._(new GerarRelatorioJasper<DiarioDeEntradaPorNotaDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
    #region rota:  /api/relatorios/R0038
    /// <summary>
    /// Endpoint R0038 uses the daily inbound per-item dataset, so it lists item lines instead of
    /// one row per note like R0037.
    /// </summary>
    [HttpPost("/api/relatorios/R0038")]
    public async Task<IActionResult> GerarRelatorioR0038([FromBody] FiltrosRelatorioR0038 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // Only the dataset type differs from the other endpoints. Changing it means updating
            // the constructor, the generic argument of GerarRelatorioJasper and the declared
            // Output type together.
            ResultadoOperacao<GerarRelatorioJasper<DiarioDeEntradaPorItemDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new DiarioDeEntradaPorItemDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<DiarioDeEntradaPorItemDataSet>()
                                                ._(new GerarRelatorioJasper<DiarioDeEntradaPorItemDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
    #region rota:  /api/relatorios/R0039
    /// <summary>
    /// Endpoint R0039 uses the daily outbound per-item dataset, the per-item version of R0036.
    /// </summary>
    [HttpPost("/api/relatorios/R0039")]
    public async Task<IActionResult> GerarRelatorioR0039([FromBody] FiltrosRelatorioR0039 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // Ambiente is fixed to CONTAINER_LINUX in every endpoint of this file, so a caller
            // cannot choose the render environment through the request.
            ResultadoOperacao<GerarRelatorioJasper<DiarioDeSaidaPorItemDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new DiarioDeSaidaPorItemDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<DiarioDeSaidaPorItemDataSet>()
                                                ._(new GerarRelatorioJasper<DiarioDeSaidaPorItemDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
    #region rota:  /api/relatorios/R0020
    /// <summary>
    /// Endpoint R0020 loads the normal-or-order sales dataset. It is the only sales report in this
    /// group and has its own filter type.
    /// </summary>
    [HttpPost("/api/relatorios/R0020")]
    public async Task<IActionResult> GerarRelatorioR0020([FromBody] FiltrosRelatorioR0020 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // As in the other endpoints, the parameter lookup runs before the dataset is built,
            // because the dataset constructor needs r.Resultado from that step.
            ResultadoOperacao<GerarRelatorioJasper<VendaNormalOuEncomendaDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new VendaNormalOuEncomendaDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<VendaNormalOuEncomendaDataSet>()
                                                ._(new GerarRelatorioJasper<VendaNormalOuEncomendaDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
   
    #region rota:  /api/relatorios/R003C
    /// <summary>
    /// Endpoint R003C, together with R003D and R003E, binds the shared FiltrosComissaoPorProduto
    /// type. The same request body can therefore be posted to any of the three to get a different
    /// view of product commission.
    /// </summary>
    [HttpPost("/api/relatorios/R003C")]
    public async Task<IActionResult> GerarRelatorioR003C([FromBody] FiltrosComissaoPorProduto filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // R003C uses the analytic commission-per-product dataset, which keeps the detail rows.
            ResultadoOperacao<GerarRelatorioJasper<ComissaoPorProdutoAnaliticoDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new ComissaoPorProdutoAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<ComissaoPorProdutoAnaliticoDataSet>()
                                                ._(new GerarRelatorioJasper<ComissaoPorProdutoAnaliticoDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
    
    #region rota:  /api/relatorios/R003D
    /// <summary>
    /// Endpoint R003D takes the same filters as R003C but uses the analytic dataset grouped by
    /// status.
    /// </summary>
    [HttpPost("/api/relatorios/R003D")]
    public async Task<IActionResult> GerarRelatorioR003D([FromBody] FiltrosComissaoPorProduto filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // Only the dataset class separates this pipeline from R003C. The filter object is
            // passed through unchanged.
            ResultadoOperacao<GerarRelatorioJasper<ComissaoPorProdutoAnaliticoPorStatusDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new ComissaoPorProdutoAnaliticoPorStatusDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<ComissaoPorProdutoAnaliticoPorStatusDataSet>()
                                                ._(new GerarRelatorioJasper<ComissaoPorProdutoAnaliticoPorStatusDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        task.Start();
        return await task;
    }
    #endregion
    
    #region rota:  /api/relatorios/R003E
    /// <summary>
    /// Endpoint R003E takes the same filters as R003C and R003D and renders the synthetic,
    /// summarised commission-per-product dataset.
    /// </summary>
    [HttpPost("/api/relatorios/R003E")]
    public async Task<IActionResult> GerarRelatorioR003E([FromBody] FiltrosComissaoPorProduto filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> _parametros = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
            }, dbContext);
            // On success the response body is the GerarRelatorioJasper Output object itself,
            // serialized by the framework, not a file stream built in this controller.
            ResultadoOperacao<GerarRelatorioJasper<ComissaoPorProdutoSinteticoDataSet>.Output> resultado = _parametros
                                    .PipeResultado(r => new ComissaoPorProdutoSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar() )
                                    .PipeResultado(r =>
                                                new GerarRelatorioJasper<ComissaoPorProdutoSinteticoDataSet>()
                                                ._(new GerarRelatorioJasper<ComissaoPorProdutoSinteticoDataSet>.Input()
                                                {
                                                    Dataset = r.Resultado,
                                                    Ambiente = Ambiente.CONTAINER_LINUX
                                                }));
            
            if (resultado.Status == StatusOperacao.SUCESSO)
                return Ok(resultado.Resultado);
            return BadRequest(resultado.Erro);

        });
        // Start and await keep the same order here as in every endpoint. The request thread is
        // released while the delegate runs, and the result is returned once the whole render
        // finishes.
        task.Start();
        return await task;
    }
    #endregion
}
