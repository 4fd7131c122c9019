/*
 * Serves the personal-data endpoints for one CPF taken from the route: look up what is stored for
 * it, anonymize it, or download the lookup as a Word report. Each action wraps a synchronous use
 * case call in an unstarted Task, starts it on the thread pool and awaits it. A non-success status
 * becomes 400 with the use case's error, and success becomes 200 with the result or a file. The
 * logged-in user is injected per action, and a missing OidUsuario is passed on as 0. The report
 * action runs the lookup first, then adds the user's company and default branch to it.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.LGPD;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Enterprise.UseCases.LGPD.Contratos;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without the "Controller" suffix, so every
    /// route here starts with api/ConsultasLGPD.
    /// </summary>
    [Route("api/[controller]")]
    public class ConsultasLGPDController : ControllerBase
    {
        private ITransactionContext transactionContext;
        /// <summary>
        /// Set once per request by dependency injection; every use case call in this controller
        /// receives this same context.
        /// </summary>
        private EnterpriseDBContext dbContext;

        public ConsultasLGPDController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpGet("{cpf}")]
        public async Task<IActionResult> Buscar(string cpf, [FromServices] UsuarioLogado usuario)
        {
            // A Task built with the constructor stays idle until Start is called below; the action
            // then awaits it so the request thread is freed while the use case runs.
            var task = new Task<IActionResult>(() =>
            {
                // The user id defaults to 0 when OidUsuario is null, so the use case always
                // receives an int.
                var result = new Enterprise.UseCases.LGPD.ObterDadosLGPD().Executar(cpf, usuario.OidUsuario ?? 0, dbContext);
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });
            task.Start();
            return await task;
        }

        [HttpGet("{cpf}/anonimizar")]
        public async Task<IActionResult> Anonimizar(string cpf, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Argument order differs from ObterDadosLGPD: the context comes before the user id
                // here.
                var result = new Enterprise.UseCases.LGPD.Anonimizar().Executar(cpf, dbContext, usuario.OidUsuario ?? 0);
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }

                return Ok(result.Resultado);
            });
            task.Start();
            return await task;
        }

        [HttpGet("{cpf}/relatorio")]
        public async Task<IActionResult> GerarRelatorio(string cpf, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The report depends on the lookup, so a failed lookup returns 400 before any
                // company query runs.
                var resultConsulta = new Enterprise.UseCases.LGPD.ObterDadosLGPD().Executar(cpf, usuario.OidUsuario ?? 0, dbContext);
                if (resultConsulta.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultConsulta.Erro);
                }
                // The delegate is read twice below, once for the company name and once for the
                // default branch id.
                var obterEmpresaUsuarioLogado = new Utils.MemoizeNoArguments<UseCases.Empresa.ObterEmpresaUsuarioLogadoOutput>(() =>
                {
                    var result = new Enterprise.UseCases.Empresa.ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                    if (result.Status != StatusOperacao.SUCESSO)
                    {
                        // A failed company lookup does not fail the report: the company prints
                        // empty and the branch lookup searches for Oid 0.
                        return new UseCases.Empresa.ObterEmpresaUsuarioLogadoOutput()
                        {
                            NomeEmpresa = "",
                            OidFilialPadraoUsuario = 0
                        };
                    }

                    return result.Resultado;
                }).Memoize();
                var result = new GerarRelatorioLGPD().Executar(new GerarRelatorioLGPDInput() 
                {
                    NomeUsuario = usuario.Nome,
                    Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                    Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.SingleOrDefault()?.Nome,
                    Nomes = string.Join(" | ", resultConsulta.Resultado.Nomes.ToArray()),
                    Enderecos = resultConsulta.Resultado.Enderecos,
                    DadosComunicacao = resultConsulta.Resultado.DadosComunicacao,
                    OutrosDados = resultConsulta.Resultado.OutrosDados,
                    BaseLegal = resultConsulta.Resultado.BaseLegal,
                    Cpf = cpf,
                    DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
                });
                if (result.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(result.Erro);
                }


                // The download name is only the final segment of the generated document's path, so
                // its folders are not sent to the client.
                return File(result.Resultado.BytesRelatorio, "application/msword", Path.GetFileName(result.Resultado.EnderecoArquivoDocGerado));
            });
            task.Start();
            return await task;
        }
    }
}
