/*
 * Exposes POST endpoints that each turn a filter body into a rendered report through the same
 * three-step chain. First ObterDadosImutaveisRelatorio runs for the logged-in user against the
 * controller's dbContext. Its Resultado is then handed, with the filters, to a dataset whose
 * Carregar loads the report data, and GerarRelatorioJasper renders that dataset for the
 * CONTAINER_LINUX environment. The steps are linked with PipeResultado, so each lambda reads the
 * previous step's Resultado, and only the Status of the last result decides the response: SUCESSO
 * returns 200 with its Resultado, anything else returns 400 with its Erro. Each chain runs
 * synchronously inside a task that is started explicitly and then awaited.
 */
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;
using Enterprise.Datasets.Lib;
using Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;
using Enterprise.Datasets.LivroFiscal.RegistroDeSaida;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    public partial class RelatoriosController : ControllerBase
    {
        /// <summary>
        /// Current stock position report; the filter body is bound from the JSON request, while the
        /// user is resolved from dependency injection rather than from the request.
        /// </summary>
        [HttpPost("/api/relatorios/R0013")]
        public async Task<IActionResult> GerarRelatorio0013([FromBody] FiltrosRelatorioR0013 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            // The constructor creates a cold task that holds the whole chain, and nothing runs
            // until Start is called below, on the current scheduler, which in ASP.NET Core is
            // normally the thread pool.
            var task = new Task<IActionResult>(() =>
            {
                // OidUsuario is nullable here: GetValueOrDefault turns a missing id into the
                // type's default value instead of throwing, so the query runs with that default
                // rather than failing early.
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        // r.Resultado is the fixed report data from the first step;
                        // TipoDeRelatorio.Atual selects the current-position variant of the stock
                        // dataset, and Carregar returns the next result in the chain.
                        return new PosicaoFisicaEstoqueAtualModeloSeisDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloSeisDataSet>()._(new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloSeisDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            // Without Start the await below would never complete, because a task built with its
            // constructor is not scheduled on its own.
            task.Start();
            // Awaiting yields the IActionResult chosen by the switch; an exception thrown inside
            // the chain is rethrown here to the caller instead of becoming a BadRequest.
            return await task;
        }

        /// <summary>
        /// Same flow as R0013, differing only in the filter type and the model-seven stock dataset.
        /// </summary>
        [HttpPost("/api/relatorios/R0014")]
        public async Task<IActionResult> GerarRelatorio0014([FromBody] FiltrosRelatorioR0014 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The trailing switch tests the property pattern on Status first, and the var
                // pattern after it catches every other status, so every result maps to either Ok
                // or BadRequest.
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        // The dataset type is also the generic argument of GerarRelatorioJasper
                        // below, so both must change together when swapping the dataset.
                        return new PosicaoFisicaEstoqueAtualModeloSeteDataSet(dbContext, filtros, r.Resultado, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio.Atual).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloSeteDataSet>()._(new GerarRelatorioJasper<PosicaoFisicaEstoqueAtualModeloSeteDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Synthetic summary of outgoing sales; the dataset is named by its
        /// Datasets.Venda.ResumoDeSaida path because that namespace has no using directive in this
        /// file.
        /// </summary>
        [HttpPost("/api/relatorios/R0015")]
        public async Task<IActionResult> GerarRelatorio0015([FromBody] FiltrosRelatorioR0015 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        // Unlike the stock datasets, this constructor takes no TipoDeRelatorio;
                        // only dbContext, the filters and the fixed data are passed.
                        return new Datasets.Venda.ResumoDeSaida.ResumoDeSaidaSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<Datasets.Venda.ResumoDeSaida.ResumoDeSaidaSinteticoDataSet>()._(new GerarRelatorioJasper<Datasets.Venda.ResumoDeSaida.ResumoDeSaidaSinteticoDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Analytic counterpart of R0015, sharing its namespace path and its three-argument dataset
        /// constructor.
        /// </summary>
        [HttpPost("/api/relatorios/R0016")]
        public async Task<IActionResult> GerarRelatorio0016([FromBody] FiltrosRelatorioR0016 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        return new Datasets.Venda.ResumoDeSaida.ResumoDeSaidaAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<Datasets.Venda.ResumoDeSaida.ResumoDeSaidaAnaliticoDataSet>()._(new GerarRelatorioJasper<Datasets.Venda.ResumoDeSaida.ResumoDeSaidaAnaliticoDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Outgoing fiscal register, model one; the dataset comes from the RegistroDeSaida
        /// namespace imported at the top.
        /// </summary>
        [HttpPost("/api/relatorios/R0017")]
        public async Task<IActionResult> GerarRelatorio0017([FromBody] FiltrosRelatorioR0017 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        // Carregar uses the same dbContext as the first step, so both queries in
                        // this task go through one context.
                        return new RegistroDeSaidaModeloUmDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<RegistroDeSaidaModeloUmDataSet>()._(new GerarRelatorioJasper<RegistroDeSaidaModeloUmDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Incoming fiscal register, model one; R000A and R000B below use other models of the same
        /// register, each with its own filter type.
        /// </summary>
        [HttpPost("/api/relatorios/R0018")]
        public async Task<IActionResult> GerarRelatorio0018([FromBody] FiltrosRelatorioR0018 filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        return new RegistroDeEntradaModeloUmDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<RegistroDeEntradaModeloUmDataSet>()._(new GerarRelatorioJasper<RegistroDeEntradaModeloUmDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            // Each endpoint starts and awaits its own task, so concurrent requests each run a
            // separate chain.
            task.Start();
            return await task;
        }
        
        /// <summary>
        /// Incoming register, model two; the route and the method name carry the same R000A code,
        /// so renaming one does not rename the other.
        /// </summary>
        [HttpPost("/api/relatorios/R000A")]
        public async Task<IActionResult> GerarRelatorio000A([FromBody] FiltrosRelatorioR000A filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        return new RegistroDeEntradaModeloDoisDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<RegistroDeEntradaModeloDoisDataSet>()._(new GerarRelatorioJasper<RegistroDeEntradaModeloDoisDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Incoming register, model five; adding another report means copying one of these methods
        /// and changing the route, the filter type and both dataset references together.
        /// </summary>
        [HttpPost("/api/relatorios/R000B")]
        public async Task<IActionResult> GerarRelatorio000B([FromBody] FiltrosRelatorioR000B filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var task = new Task<IActionResult>(() =>
            {
                return new ObterDadosImutaveisRelatorio()._(
                     new ObterDadosImutaveisRelatorio.Input() { OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault() }, dbContext)
                    .PipeResultado(r =>
                    {
                        // Ambiente is fixed to CONTAINER_LINUX in every endpoint, including this
                        // one, so no request can choose another rendering environment.
                        return new RegistroDeEntradaModeloCincoDataSet(dbContext, filtros, r.Resultado).Carregar();
                    })
                    .PipeResultado(r => new GerarRelatorioJasper<RegistroDeEntradaModeloCincoDataSet>()._(new GerarRelatorioJasper<RegistroDeEntradaModeloCincoDataSet>.Input()
                    {
                        Dataset = r.Resultado,
                             Ambiente = Ambiente.CONTAINER_LINUX
                    })) switch
                {
                    {
                        Status : StatusOperacao.SUCESSO
                    }
                    r1 => Ok(r1.Resultado), var r2 => BadRequest(r2.Erro)
                };
            });
            task.Start();
            // The request stays open until rendering finishes, since the response is built only
            // from the task's result.
            return await task;
        }
    }
}
