/*
 * Exposes report-generation HTTP POST endpoints, one per report code, that each run the same
 * three-stage pipeline. First it loads per-user report data, then it builds a report-specific
 * dataset from that data plus the request filters, and finally it renders the dataset through
 * GerarRelatorioJasper with Ambiente.CONTAINER_LINUX. Every action wraps this pipeline in a
 * manually created Task that is started and then awaited. All stages use the controller's shared
 * dbContext, and the actions differ only in route, filter type and dataset class. The final status
 * decides between an Ok response carrying the rendered result and a BadRequest carrying the error.
 */
using System;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Enterprise.Datasets.Compras.ComprasPendentes;
using Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda;
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;
using Enterprise.Datasets.Logistica;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;

namespace Enterprise.Web.Controllers
{
    public partial class RelatoriosController : ControllerBase
    {
        /// <summary>
        /// The filters come from the JSON body, but UsuarioLogado is resolved from the
        /// dependency-injection container, so the user id used below is never taken from what the
        /// client sends.
        /// </summary>
        [HttpPost("/api/relatorios/R0008")]
        public async Task<IActionResult> GerarRelatorio0008([FromBody] FiltrosRelatorioR0008 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            // The Task is created cold and nothing runs until Start is called below. Awaiting it
            // without Start would never complete, and calling Start twice throws
            // InvalidOperationException, so keep the create, Start, await order.
            var task = new Task<IActionResult>(() =>
            {
                // A null OidUsuario becomes the default value of its underlying type through
                // GetValueOrDefault, so the lookup still runs instead of throwing. Its returned
                // object is the head of the chain below.
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // Each PipeResultado lambda receives the previous stage's outcome as r and reads
                // its payload from r.Resultado. The per-user data goes to the dataset constructor
                // alongside filtros and dbContext, and the loaded dataset is then handed to the
                // renderer as Dataset.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new ComprasPendentesSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<ComprasPendentesSinteticoDataSet>()
                        ._(new GerarRelatorioJasper<ComprasPendentesSinteticoDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                // Only StatusOperacao.SUCESSO yields Ok with the rendered Resultado. Any other
                // status value maps to BadRequest with Erro as the response body.
                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            // Start queues the lambda on TaskScheduler.Current. An exception thrown inside the
            // lambda is stored on the task and rethrown by the await on the next line, so it
            // surfaces as an unhandled request error rather than a BadRequest.
            task.Start();
            var resultado = await task;
            return resultado;

        }
        
        /// <summary>
        /// This action follows the same pipeline as R0008 but binds FiltrosRelatorioR0009 from the
        /// body.
        /// </summary>
        [HttpPost("/api/relatorios/R0009")]
        public async Task<IActionResult> GerarRelatorio0009([FromBody] FiltrosRelatorioR0009 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // ComprasPendentesVendaSobEncomendaAnaliticoDataSet is both constructed here and
                // used as the generic argument of GerarRelatorioJasper. The two must name the same
                // type for the Dataset assignment to compile.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new ComprasPendentesVendaSobEncomendaAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<ComprasPendentesVendaSobEncomendaAnaliticoDataSet>()
                        ._(new GerarRelatorioJasper<ComprasPendentesVendaSobEncomendaAnaliticoDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            // Same cold-task pattern as the other actions: removing Start would leave the await
            // below waiting forever.
            task.Start();
            var resultado = await task;
            return resultado;
        }

        /// <summary>
        /// R000E, R000F and R0012 are the actions whose dataset constructors take a fourth argument
        /// selecting the report type.
        /// </summary>
        [HttpPost("/api/relatorios/R000E")]
        public async Task<IActionResult> GerarRelatorio000E([FromBody] FiltrosRelatorioR000E filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // The fourth argument fixes PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual for
                // this route, and nothing in FiltrosRelatorioR000E can change it.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new PosicaoFisicaEstoqueAtualModeloUmDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloUmDataSet>()
                        ._(new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloUmDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            task.Start();
            var resultado = await task;
            return resultado;
        }


        /// <summary>
        /// This route pairs FiltrosRelatorioR000F with the ModeloDois stock dataset, which is again
        /// forced to TipoDeRelatorio.Atual.
        /// </summary>
        [HttpPost("/api/relatorios/R000F")]
        public async Task<IActionResult> GerarRelatorio000F([FromBody] FiltrosRelatorioR000F filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // Only the dataset class differs from R000E: the constructor arguments and the
                // Jasper input, including Ambiente.CONTAINER_LINUX, are the same.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new PosicaoFisicaEstoqueAtualModeloDoisDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloDoisDataSet>()
                        ._(new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloDoisDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            task.Start();
            var resultado = await task;
            return resultado;
        }

        /// <summary>
        /// R0010 pairs FiltrosRelatorioR0010 with
        /// ComprasPendentesVendaSobEncomendaSinteticoDataSet, the Sintetico counterpart of the
        /// dataset used by R0009.
        /// </summary>
        [HttpPost("/api/relatorios/R0010")]
        public async Task<IActionResult> GerarRelatorio0010([FromBody] FiltrosRelatorioR0010 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // Like the other purchase datasets, this constructor takes only dbContext, the
                // filters and the per-user data, with no report-type argument.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new ComprasPendentesVendaSobEncomendaSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<ComprasPendentesVendaSobEncomendaSinteticoDataSet>()
                        ._(new GerarRelatorioJasper<ComprasPendentesVendaSobEncomendaSinteticoDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            task.Start();
            var resultado = await task;
            return resultado;
        }
        
        /// <summary>
        /// R0011 binds FiltrosRelatorioR0011 and builds its output from FaturamentoPendenteDataSet.
        /// </summary>
        [HttpPost("/api/relatorios/R0011")]
        public async Task<IActionResult> GerarRelatorio0011([FromBody] FiltrosRelatorioR0011 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // FaturamentoPendenteDataSet has the same three constructor arguments as the
                // purchase datasets, so the chain shape is unchanged.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new FaturamentoPendenteDataSet(dbContext, filtros, r.Resultado).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<FaturamentoPendenteDataSet>()
                        ._(new GerarRelatorioJasper<FaturamentoPendenteDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            task.Start();
            var resultado = await task;
            return resultado;
        }
        
        /// <summary>
        /// R0012 binds FiltrosRelatorioR0012 and renders the ModeloCinco stock-position dataset.
        /// </summary>
        [HttpPost("/api/relatorios/R0012")]
        public async Task<IActionResult> GerarRelatorio0012([FromBody] FiltrosRelatorioR0012 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext);

                // As with ModeloUm and ModeloDois, TipoDeRelatorio.Atual is hard-coded, so this
                // endpoint only produces the Atual variant.
                var resultado = dadosImutaveis
                    .PipeResultado(r =>
                        new PosicaoFisicaEstoqueAtualModeloCincoDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual).Carregar()
                    ).PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloCincoDataSet>()
                        ._(new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloCincoDataSet>.Input
                        {
                            Dataset = r.Resultado,
                            Ambiente = Ambiente.CONTAINER_LINUX
                        }));


                return resultado.Status == StatusOperacao.SUCESSO ? Ok(resultado.Resultado) : BadRequest(resultado.Erro);
            });
            // The IActionResult built inside the task is returned unchanged, and no further
            // mapping happens after the await.
            task.Start();
            var resultado = await task;
            return resultado;
        }
    }
}
