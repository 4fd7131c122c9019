/*
 * Exposes POST endpoints that produce reports on commission by product, receivables and payables
 * (analytic and synthetic), settlements of each, financial fact postings and sales that follow
 * construction work. Every action follows one sequence. It builds a report context for the
 * logged-in user, then passes that context and the request filters to a dataset whose Carregar
 * loads the data through the controller's dbContext. The loaded dataset then goes to
 * GerarRelatorioJasper with the Linux container environment. This runs synchronously inside a task
 * the action starts and awaits; SUCESSO yields 200 with the generated report, and any other status
 * yields 400 with the error.
 */
using Enterprise.DB;
using Enterprise.Datasets.Comissao.Produto;
using Enterprise.Datasets.ContaPagar;
using Enterprise.Datasets.ContaReceber;
using Enterprise.Datasets.Estoque;
using Enterprise.Datasets.Lib;
using Enterprise.Datasets.Obras;
using Enterprise.Datasets.Tesouraria;
using Enterprise.Datasets.Venda;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Enterprise.Web.Controllers
{
    public partial class RelatoriosController : ControllerBase
    {
        /// <summary>
        /// Combines the commission-by-product filters with the dataset that summarizes commission
        /// by status. The rest of this body is the pattern every action below repeats, changing
        /// only the filter and dataset types.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R003F")]
        public async Task<IActionResult> GerarRelatorioR003F([FromBody] FiltrosComissaoPorProduto filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            // The task is created cold, so none of the lambda runs until Start is called below.
            // The lambda captures filtros, usuarioLogado and the controller's dbContext, so they
            // must stay usable until the task finishes.
            var R0046Task = new Task<IActionResult>(() =>
            {
                // The context depends only on the user id. A null OidUsuario is not rejected here:
                // GetValueOrDefault turns it into the default value of its underlying type.
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Each PipeResultado step receives the previous step's result as r and reads
                // r.Resultado. The context feeds the dataset constructor, and the loaded dataset
                // then feeds the Jasper generator.
                var result = contextoImutavel
                             .PipeResultado(r => new ComissaoPorProdutoSinteticoPorStatusDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<ComissaoPorProdutoSinteticoPorStatusDataSet>()._(
                                    new GerarRelatorioJasper<ComissaoPorProdutoSinteticoPorStatusDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                // Only SUCESSO counts as success, and result.Resultado, which is whatever the
                // generator returned, becomes the 200 response body.
                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                // Every status other than SUCESSO maps to 400, with result.Erro as the body.
                return BadRequest(result.Erro);
            });

            // Start must come before the await: a task built with its constructor never completes
            // until started, so awaiting it unstarted would leave the request waiting forever.
            R0046Task.Start();
            // The await yields the IActionResult built inside the task. If any step throws instead
            // of returning a failed status, the exception is rethrown here rather than turned into
            // a 400.
            return await R0046Task;
        }

        /// <summary>
        /// Analytic receivables report. It takes the same filter type as R0044 and differs from it
        /// only in the dataset class.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0043")]
        public async Task<IActionResult> GerarRelatorioR0043([FromBody] FiltrosAnaliticoSinteticoContaReceber filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0043Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Loads the analytic receivables dataset; R0044 runs the same filters through the
                // synthetic one.
                var result = contextoImutavel
                             .PipeResultado(r => new ContaReceberAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<ContaReceberAnaliticoDataSet>()._(
                                    new GerarRelatorioJasper<ContaReceberAnaliticoDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            // Same start-then-await order as the first action; skipping Start would hang the
            // request.
            R0043Task.Start();
            return await R0043Task;
        }

        /// <summary>
        /// Synthetic receivables report, sharing its filter type with R0043.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0044")]
        public async Task<IActionResult> GerarRelatorioR0044([FromBody] FiltrosAnaliticoSinteticoContaReceber filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0044Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Only the dataset class differs from R0043: ContaReceberSinteticoDataSet instead
                // of the analytic one.
                var result = contextoImutavel
                             .PipeResultado(r => new ContaReceberSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<ContaReceberSinteticoDataSet>()._(
                                    new GerarRelatorioJasper<ContaReceberSinteticoDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0044Task.Start();
            return await R0044Task;
        }

        /// <summary>
        /// Analytic payables report. It takes the same filter type as R0046, just as R0043 and
        /// R0044 share theirs for receivables.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0045")]
        public async Task<IActionResult> GerarRelatorioR0045([FromBody] FiltrosAnaliticoSinteticoContaPagar filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0045Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Loads the analytic payables dataset from the payables filters and the user's
                // report context.
                var result = contextoImutavel
                             .PipeResultado(r => new ContaPagarAnaliticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<ContaPagarAnaliticoDataSet>()._(
                                    new GerarRelatorioJasper<ContaPagarAnaliticoDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0045Task.Start();
            return await R0045Task;
        }

        /// <summary>
        /// Synthetic payables report, sharing its filter type with R0045.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0046")]
        public async Task<IActionResult> GerarRelatorioR0046([FromBody] FiltrosAnaliticoSinteticoContaPagar filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0046Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Only the dataset class differs from R0045: ContaPagarSinteticoDataSet instead of
                // the analytic one.
                var result = contextoImutavel
                             .PipeResultado(r => new ContaPagarSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<ContaPagarSinteticoDataSet>()._(
                                    new GerarRelatorioJasper<ContaPagarSinteticoDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0046Task.Start();
            return await R0046Task;
        }

        /// <summary>
        /// Analytic report of receivable settlements. It uses its own filter type,
        /// FiltrosAnaliticoBaixasContaReceber, rather than the analytic/synthetic receivables
        /// filters.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0047")]
        public async Task<IActionResult> GerarRelatorioR0047([FromBody] FiltrosAnaliticoBaixasContaReceber filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0045Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // The settlements dataset is built and rendered through the same two piped steps
                // as every other action.
                var result = contextoImutavel
                             .PipeResultado(r => new AnaliticoBaixasContaReceberDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<AnaliticoBaixasContaReceberDataSet>()._(
                                    new GerarRelatorioJasper<AnaliticoBaixasContaReceberDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0045Task.Start();
            return await R0045Task;
        }

        /// <summary>
        /// Analytic report of payable settlements, the payables counterpart of R0047, with its own
        /// filter type.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0048")]
        public async Task<IActionResult> GerarRelatorioR0048([FromBody] FiltrosAnaliticoBaixasContaPagar filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0048Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Loads AnaliticoBaixasContaPagarDataSet and passes it to the generator typed with
                // the same dataset class.
                var result = contextoImutavel
                             .PipeResultado(r => new AnaliticoBaixasContaPagarDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<AnaliticoBaixasContaPagarDataSet>()._(
                                    new GerarRelatorioJasper<AnaliticoBaixasContaPagarDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0048Task.Start();
            return await R0048Task;
        }

        /// <summary>
        /// Report of financial fact postings, filtered by FiltrosLancamentosFatoFinanceiro.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0049")]
        public async Task<IActionResult> GerarRelatorioR0049([FromBody] FiltrosLancamentosFatoFinanceiro filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0049Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Builds LancamentosFatoFinanceiroDataSet from the filters and context, then
                // renders it with the generator for that dataset type.
                var result = contextoImutavel
                             .PipeResultado(r => new LancamentosFatoFinanceiroDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<LancamentosFatoFinanceiroDataSet>()._(
                                    new GerarRelatorioJasper<LancamentosFatoFinanceiroDataSet>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            R0049Task.Start();
            return await R0049Task;
        }

        /// <summary>
        /// Synthetic report of sales that follow construction work, filtered by
        /// FiltrosVendaAcompanhaObra.
        /// </summary>
        [HttpPost]
        [Route("/api/relatorios/R0051")]
        public async Task<IActionResult> GerarRelatorioR0051([FromBody] FiltrosVendaAcompanhaObra filtros, [FromServices] UsuarioLogado usuarioLogado)
        {
            var R0051Task = new Task<IActionResult>(() =>
            {
                var contextoImutavel = new ObterDadosImutaveisRelatorio()._(new ObterDadosImutaveisRelatorio.Input()
                {
                    OidUsuario = usuarioLogado.OidUsuario.GetValueOrDefault(),
                }, dbContext);

                // Unlike the other actions, the generator here is typed with
                // VendaAcompanhaObraDataSetBase rather than the loaded class. The
                // VendaAcompanhaObraSinteticoDataSet from Carregar is assigned to the Dataset
                // property through that base type.
                var result = contextoImutavel
                             .PipeResultado(r => new VendaAcompanhaObraSinteticoDataSet(dbContext, filtros, r.Resultado).Carregar())
                             .PipeResultado(r => new GerarRelatorioJasper<VendaAcompanhaObraDataSetBase>()._(
                                    new GerarRelatorioJasper<VendaAcompanhaObraDataSetBase>.Input
                                    {
                                        Dataset = r.Resultado,
                                        Ambiente = Ambiente.CONTAINER_LINUX
                                    }));

                // As in every action, only SUCESSO returns 200 with the generated report; anything
                // else falls through to the 400 below.
                if (result.Status == StatusOperacao.SUCESSO)
                    return Ok(result.Resultado);

                return BadRequest(result.Erro);
            });

            // Starts the cold task so the await below can complete.
            R0051Task.Start();
            return await R0051Task;
        }
    }
}
