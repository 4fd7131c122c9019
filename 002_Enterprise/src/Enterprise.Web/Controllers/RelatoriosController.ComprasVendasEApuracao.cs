/*
 * Exposes eight POST endpoints that each build one report the same way: it loads the fixed report
 * parameters for the logged user, passes them with the request filters into a report-specific
 * dataset, loads that dataset, and hands it to the Jasper report generator. PipeResultado chains
 * these steps, and each lambda reads the previous step's Resultado, so the order is always
 * parameters, then dataset, then render. The whole chain runs inside a manually started Task that
 * the action awaits. The final status chooses between a 200 with the generated output and a 400
 * with the error, and the endpoints differ only in filter type and dataset class.
 */
using Enterprise.DB;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Enterprise.Web.Controllers;

public partial class RelatoriosController : ControllerBase
{
    /// <summary>
    /// The leading slash makes this route absolute, so any controller-level route prefix does not
    /// apply. The R0034 filter contract is bound from the JSON body, and the logged user is
    /// resolved from dependency injection.
    /// </summary>
    [HttpPost("/api/relatorios/R0034")]
    public async Task<IActionResult> GerarRelatorioR0034([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR0034 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        // The Task constructor creates a cold task that does nothing until Start is called. Its
        // lambda captures filtros, usuarioLogado and the controller's dbContext.
        var tarefa = new Task<IActionResult>(() =>
        {
            // When OidUsuario is null, GetValueOrDefault passes 0, so a request without a user id
            // asks for the parameters of user 0 instead of failing at this point.
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            // parametrosImutaveis is the first result in the chain, and each PipeResultado lambda
            // receives the result of the step before it as r.
            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // The dataset gets the shared dbContext, the request filters, and the fixed
                // parameters taken from r.Resultado of the first step.
                var dataset = new Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralDataSet(dbContext, filtros, r.Resultado);

                // The next step receives the result of Carregar, not the dataset object. Its
                // r.Resultado is what becomes the Dataset input of the Jasper generator.
                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralDataSet>()._(new GerarRelatorioJasper<Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            // Only StatusOperacao.SUCESSO leads to Ok, and every other status falls through to
            // BadRequest.
            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // The response body is the generator's Resultado from the last step of the chain.
                return Ok(resultado.Resultado);
            }

            // The Erro carried by the chain result becomes the body of the 400 response.
            return BadRequest(resultado.Erro);
        });

        // Start schedules the delegate on the current TaskScheduler. Without this call the await
        // below would never complete and the request would hang.
        tarefa.Start();

        // The await unwraps the IActionResult. An exception thrown inside the lambda is rethrown
        // here rather than turned into a BadRequest.
        return await tarefa;
    }

    /// <summary>
    /// Follows the R0034 flow, but with the R002A filters and ListaDeOfertaDataset from the Venda
    /// namespace.
    /// </summary>
    [HttpPost("/api/relatorios/R002A")]
    public async Task<IActionResult> GerarRelatorioR002A([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002A filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // The R002A filters are forwarded unchanged, together with the parameters from the
                // first step.
                var dataset = new Datasets.Venda.ListaDeOferta.ListaDeOfertaDataset(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Venda.ListaDeOferta.ListaDeOfertaDataset>()._(new GerarRelatorioJasper<Datasets.Venda.ListaDeOferta.ListaDeOfertaDataset>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Follows the same pipeline, using the R002B filters and the ChegadaPedidoSobEncomenda
    /// dataset.
    /// </summary>
    [HttpPost("/api/relatorios/R002B")]
    public async Task<IActionResult> GerarRelatorioR002B([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002B filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // Like every other dataset in this file, it receives the same three constructor
                // arguments.
                var dataset = new Datasets.Compras.ChegadaPedidoSobEncomenda.ChegadaPedidoSobEncomendaDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Compras.ChegadaPedidoSobEncomenda.ChegadaPedidoSobEncomendaDataSet>()._(new GerarRelatorioJasper<Datasets.Compras.ChegadaPedidoSobEncomenda.ChegadaPedidoSobEncomendaDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Follows the same pipeline with the R002C filters. Its dataset shares the ProdutosRemarcados
    /// namespace with the R002F endpoint.
    /// </summary>
    [HttpPost("/api/relatorios/R002C")]
    public async Task<IActionResult> GerarRelatorioR002C([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002C filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // Uses PrecoVendaDataSet, whereas R002F uses PrecoFuturoDataSet from the same
                // namespace.
                var dataset = new Datasets.Venda.ProdutosRemarcados.PrecoVendaDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Venda.ProdutosRemarcados.PrecoVendaDataSet>()._(new GerarRelatorioJasper<Datasets.Venda.ProdutosRemarcados.PrecoVendaDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Follows the same pipeline with the R002D filters, rendering the ApuracaoIbsCbsDataSet from
    /// the ReformaTributaria namespace.
    /// </summary>
    [HttpPost("/api/relatorios/R002D")]
    public async Task<IActionResult> GerarRelatorioR002D([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002D filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // This dataset sits directly under ReformaTributaria, without a deeper
                // sub-namespace.
                var dataset = new Datasets.ReformaTributaria.ApuracaoIbsCbsDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.ReformaTributaria.ApuracaoIbsCbsDataSet>()._(new GerarRelatorioJasper<Datasets.ReformaTributaria.ApuracaoIbsCbsDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            return BadRequest(resultado.Erro);
        });

        // The task has to be started before it is awaited, just as in the other endpoints.
        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Declared before R002E. Declaration order has no effect on attribute routing, because each
    /// route is matched by its own path.
    /// </summary>
    [HttpPost("/api/relatorios/R002F")]
    public async Task<IActionResult> GerarRelatorioR002F([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002F filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // Uses PrecoFuturoDataSet, which sits beside the R002C dataset.
                var dataset = new Datasets.Venda.ProdutosRemarcados.PrecoFuturoDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Venda.ProdutosRemarcados.PrecoFuturoDataSet>()._(new GerarRelatorioJasper<Datasets.Venda.ProdutosRemarcados.PrecoFuturoDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Follows the same pipeline with the R002E filters and the PedidosComLiberacao dataset.
    /// </summary>
    [HttpPost("/api/relatorios/R002E")]
    public async Task<IActionResult> GerarRelatorioR002E([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002E filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // This namespace is Datasets.Vendas, plural, while R002A, R002C and R002F use
                // Datasets.Venda.
                var dataset = new Datasets.Vendas.PedidosComLiberacao.PedidosComLiberacaoDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Vendas.PedidosComLiberacao.PedidosComLiberacaoDataSet>()._(new GerarRelatorioJasper<Datasets.Vendas.PedidosComLiberacao.PedidosComLiberacaoDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            // A failed status returns 400 with Erro, just as in every endpoint here.
            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        return await tarefa;
    }

    /// <summary>
    /// Follows the same pipeline with the R0035 filters. Its dataset comes from the same
    /// MediaTrimestral namespace as R0034.
    /// </summary>
    [HttpPost("/api/relatorios/R0035")]
    public async Task<IActionResult> GerarRelatorioR0035([FromBody] UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR0035 filtros, [FromServices] UsuarioLogado usuarioLogado)
    {
        var tarefa = new Task<IActionResult>(() =>
        {
            var parametrosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input
            {
                OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault()
            }, dbContext);

            var resultado = parametrosImutaveis
            .PipeResultado(r =>
            {
                // Uses the EspecialDeComprasMediaTrimestralSimplificadoDataSet class rather than
                // the R0034 class, and the generic argument of the Jasper generator changes to
                // match.
                var dataset = new Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralSimplificadoDataSet(dbContext, filtros, r.Resultado);

                return dataset.Carregar();
            })
            .PipeResultado(r => new GerarRelatorioJasper<Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralSimplificadoDataSet>()._(new GerarRelatorioJasper<Datasets.Compras.EspecialDeCompras.MediaTrimestral.EspecialDeComprasMediaTrimestralSimplificadoDataSet>.Input
            {
                Dataset = r.Resultado,
                Ambiente = Ambiente.CONTAINER_LINUX,
            }));

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                return Ok(resultado.Resultado);
            }

            // Any status other than SUCESSO ends here with the chain's Erro.
            return BadRequest(resultado.Erro);
        });

        tarefa.Start();

        // As in every action here, the request thread is released while the started task runs.
        return await tarefa;
    }
}
