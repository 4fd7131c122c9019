/*
 * Exposes POST endpoints that each produce one report and return it as 200 OK, or return 400 with
 * the pipeline's error. Each report first loads per-user fixed report parameters through
 * ObterDadosImutaveisRelatorio. It then builds a dataset from those parameters and the request
 * filters and loads it with Carregar. Finally it renders the loaded dataset with
 * GerarRelatorioJasper for the Linux container environment. Each step's result wrapper is passed
 * to the next through PipeResultado, and the final wrapper's Status picks the response. One
 * endpoint runs an email-sending use case instead, and all work runs inside an explicitly created
 * and started Task.
 */
using System.Threading.Tasks;
using Enterprise.UseCases;
using Enterprise.UseCases.CentralDeRelatorios;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Datasets.Faturamento;
using Enterprise.Datasets.Estoque.GiroDeEstoque;
using Enterprise.Datasets.Compras.ComprasPendentes;
using Enterprise.Datasets.Compras.PedidosCompras;
using Enterprise.Datasets.Lib;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Enterprise.Datasets.LivroFiscal;
using Enterprise.Datasets.LivroFiscal.ResumoDeIcms;
using Enterprise.Datasets.Logistica.MapaCarga;

namespace Enterprise.Web.Controllers
{
    public partial class RelatoriosController : ControllerBase {

        // ==================================
        // ============= R0019 ==============
        // ==================================
        [HttpPost("/api/relatorios/R0019")]
        public async Task<IActionResult> GerarRelatorio0019([FromBody] FiltrosRelatorioR0019 filtros, [FromServices] UsuarioLogado usuarioLogado) {
            // The Task is created cold, so nothing runs until Start below. The lambda captures
            // filtros, usuarioLogado and dbContext, and the request waits on it through the await.
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                // GetValueOrDefault turns a null OidUsuario into 0 rather than throwing, so a user
                // without an id still reaches the parameter lookup with OidUsuario 0.
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                // Types are inferred here: the first step receives the wrapper holding the fixed
                // parameters, and the second receives the wrapper holding the loaded dataset, both
                // read through r.Resultado.
                var relatorioOutput = dadosImutaveis
                    .PipeResultado((r) => {
                        // TipoDeRelatorio.Emitidas selects the emitted-notes variant of the
                        // summarised dataset. R001A uses the same value with the complete dataset
                        // instead.
                        return new NotasFiscaisEmitidasResumidoDataSet(
                            dbContext,
                            filtros,
                            r.Resultado,
                            TipoDeRelatorio.Emitidas
                        ).Carregar();
                    }).PipeResultado(r => {
                        // The generic argument must match the dataset type produced by the
                        // previous step, because r.Resultado is assigned straight to Dataset.
                        return new GerarRelatorioJasper<NotasFiscaisEmitidasResumidoDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                // Only SUCESSO yields 200 with the rendered output. Any other status yields 400
                // carrying Erro from whichever step set it.
                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            // Start is required: awaiting a Task built with the constructor and never started
            // would never complete, and the request would hang.
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R001A ==============
        // ==================================
        [HttpPost("/api/relatorios/R001A")]
        public async Task<IActionResult> GerarRelatorio001A([FromBody] FiltrosRelatorioR001A filtros, [FromServices] UsuarioLogado usuarioLogado) {
            // Same create, start and await pattern as R0019, so the pipeline runs on the current
            // task scheduler while the action awaits it.
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, NotasFiscaisEmitidasCompletoDataSet>(r => {
                        // Same emitted-notes selection as R0019, but with the complete dataset,
                        // which is also the type rendered below.
                        return new NotasFiscaisEmitidasCompletoDataSet(
                            dbContext,
                            filtros,
                            r.Resultado,
                            TipoDeRelatorio.Emitidas).Carregar();
                    }).PipeResultado(r => {
                        return new GerarRelatorioJasper<NotasFiscaisEmitidasCompletoDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                // Status check identical to the other report endpoints: SUCESSO gives
                // Ok(Resultado), anything else gives BadRequest(Erro).
                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R001B ==============
        // ==================================
        [HttpPost("/api/relatorios/R001B")]
        public async Task<IActionResult> GerarRelatorio001B([FromBody] FiltrosRelatorioR001B filtros, [FromServices] UsuarioLogado usuarioLogado) {
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                // The stock-turnover report needs the same per-user fixed parameters as the other
                // reports, loaded before the dataset is built.
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado((r) => {
                        // This dataset takes no report-type argument, only the context, the
                        // filters and the fixed parameters.
                        return new GiroDeEstoqueModeloUmDataSet(
                            dbContext,
                            filtros,
                            r.Resultado
                        ).Carregar();
                    }).PipeResultado(r => {
                        // The render step is typed with the concrete stock-turnover dataset,
                        // matching the type inferred from the previous step.
                        return new GerarRelatorioJasper<GiroDeEstoqueModeloUmDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R000D ==============
        // ==================================
        [HttpPost("/api/relatorios/R000D")]
        public async Task<IActionResult> GerarRelatorio000D([FromBody] FiltrosRelatorioR000D filtros, [FromServices] UsuarioLogado usuarioLogado) {
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                // The result is stored in r, which also names the lambda parameters below. Inside
                // each lambda r means the incoming wrapper, and after the chain it means the final
                // output.
                var r = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, ComprasPendentesDataSet>(r => {
                        // The step is declared as carrying ComprasPendentesDataSet while the
                        // object built here is ComprasPendentesAnaliticoDataSet.
                        return new ComprasPendentesAnaliticoDataSet(
                            dbContext,
                            filtros,
                            r.Resultado
                        ).Carregar();
                    }).PipeResultado(r => {
                        // The generic argument here is the analytic dataset type, while the step
                        // above carries the base ComprasPendentesDataSet.
                        return new GerarRelatorioJasper<ComprasPendentesAnaliticoDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                // This r is the chain's final wrapper, not a lambda parameter.
                if (r.Status == StatusOperacao.SUCESSO) return Ok(r.Resultado);
                return BadRequest(r.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R001E ==============
        // ==================================
        [HttpPost("/api/relatorios/R001E")]
        public async Task<IActionResult> GerarRelatorio00E1([FromBody] FiltrosRelatorioR001E filtros, [FromServices] UsuarioLogado usuarioLogado) {
            // The URL comes from the route attribute (R001E), not from the method name.
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, PedidosComprasDataSet>(r => {
                        // The Analitico enum value picks the analytic variant of the
                        // purchase-orders dataset. The step's declared type is the base
                        // PedidosComprasDataSet.
                        return new PedidosComprasAnaliticoDataSet(
                            dbContext,
                            filtros,
                            r.Resultado,
                            PedidosComprasDataSet.EnumTipoDeRelatorioPedidosCompras.Analitico
                        ).Carregar();
                    }).PipeResultado(r => {
                        // Rendering is typed with the base PedidosComprasDataSet, the same type
                        // the previous step declares.
                        return new GerarRelatorioJasper<PedidosComprasDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R001F ==============
        // ==================================
        [HttpPost("/api/relatorios/R001F")]
        public async Task<IActionResult> GerarRelatorio001F([FromBody] FiltrosRelatorioR001F filtros, [FromServices] UsuarioLogado usuarioLogado) {
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                // Fixed parameters again come from the logged user's id, with 0 when absent.
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, ResumoDeIcmsDataSet>(r => {
                        // ModeloUm is the first of two output ICMS summary datasets. R0021 builds
                        // ModeloDois under the same ResumoDeIcmsDataSet step type.
                        return new ResumoDeIcmsSaidaModeloUmDataSet(
                            dbContext,
                            filtros,
                            r.Resultado
                        ).Carregar();
                    }).PipeResultado(r => {
                        // The render step here is typed with the concrete ModeloUm class, not the
                        // ResumoDeIcmsDataSet the previous step declares.
                        return new GerarRelatorioJasper<ResumoDeIcmsSaidaModeloUmDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        // ==================================
        // ============= R0021 ==============
        // ==================================
        [HttpPost("/api/relatorios/R0021")]
        public async Task<IActionResult> GerarRelatorio0021([FromBody] FiltrosRelatorioR0021 filtros, [FromServices] UsuarioLogado usuarioLogado) {
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, ResumoDeIcmsDataSet>(r => {
                        // Same inputs as R001F but the second model, so the two endpoints differ
                        // only in this class and the render type.
                        return new ResumoDeIcmsSaidaModeloDoisDataSet(
                            dbContext,
                            filtros,
                            r.Resultado
                        ).Carregar();
                    }).PipeResultado(r => {
                        // Typed with ModeloDois, which is the class built in the previous step.
                        return new GerarRelatorioJasper<ResumoDeIcmsSaidaModeloDoisDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            tarefa.Start();
            return await tarefa;
        }

        /// <summary>
        /// Unlike the report endpoints, this one loads no fixed parameters and builds no dataset.
        /// It hands the input, the whole logged user and dbContext to EnviarEmailRelatorio.
        /// </summary>
        [HttpPost("/api/relatorios/EnviarRelatorioPorEmail")]
        public async Task<IActionResult> EnviarRelatorioPorEmail([FromBody] EnviarEmailRelatorioInput dados, [FromServices] UsuarioLogado usuarioLogado) {
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                // Executar returns a wrapper with the same Status, Resultado and Erro shape the
                // report pipelines produce.
                var resultado = new EnviarEmailRelatorio().Executar(dados, usuarioLogado, dbContext);

                // The check is written negated, but the mapping matches the other endpoints:
                // non-success gives 400 with Erro.
                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            });
            
            tarefa.Start();
            // After this await the Task has completed, so Result below returns immediately without
            // blocking. A fault would already have been rethrown by the await.
            await tarefa;
            return tarefa.Result;
        }

        // ==================================
        // ============= R0024 ==============
        // ==================================
        [HttpPost("/api/relatorios/R0024")]
        public async Task<IActionResult> GerarRelatorio0024([FromBody] FiltrosRelatorioR0024 filtros, [FromServices] UsuarioLogado usuarioLogado) {
            // The delivery-address load map follows the same three-step pipeline as the other
            // reports.
            Task<IActionResult> tarefa = new Task<IActionResult>(() => {
                var dadosImutaveis = new ObterDadosImutaveisRelatorio()._(
                    new () { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, 
                    dbContext
                );
            
                var relatorioOutput = dadosImutaveis
                    .PipeResultado<ParametrosImutaveis, MapaCargaEnderecoEntregaDataSet>(r => {
                        return new MapaCargaEnderecoEntregaDataSet(
                            dbContext,
                            filtros,
                            r.Resultado
                        ).Carregar();
                    }).PipeResultado(r => {
                        // Rendering uses the same dataset type the previous step produced.
                        return new GerarRelatorioJasper<MapaCargaEnderecoEntregaDataSet>()._(
                            new ()
                            {
                                Dataset = r.Resultado,
                                Ambiente = Ambiente.CONTAINER_LINUX
                            }
                        );
                    });

                // Success gives 200 with the rendered output, and any other status gives 400 with
                // the error from the pipeline.
                if (relatorioOutput.Status == StatusOperacao.SUCESSO) return Ok(relatorioOutput.Resultado);
                return BadRequest(relatorioOutput.Erro);
            });
            
            // Start must come before the await, otherwise the cold Task never runs.
            tarefa.Start();
            return await tarefa;
        }
    }
}
