/*
 * Exposes property-destination records (DestinoImovel) over HTTP, disabling the four inherited
 * CRUD writes and adding endpoints that call use-case classes. Each endpoint wraps synchronous
 * work in an unstarted Task, starts it, awaits it and returns its Result, so the use case and
 * every dbContext query run on the thread pool. Save, update and delete receive the injected
 * transactionContext, while listing does not. Any use-case result whose Status is not SUCESSO
 * becomes a 400 carrying its Erro. The two report endpoints differ only in the generator class and
 * the content type.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.DestinoImovel;
using Enterprise.UseCases.Empresa;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class DestinosImovelController : BaseCRUDController<DestinoImovel, int>
    {
        /// <summary>
        /// Transaction context passed to the save, update and delete use cases; the base class
        /// receives only dbContext.
        /// </summary>
        private ITransactionContext transactionContext;

        public DestinosImovelController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
        {
            this.transactionContext = transactionContext;
        }

        /// <summary>
        /// Bound to the "disabled" route and throws NotSupportedException on every call, so
        /// creation goes through Salvar. The Delete, Patch and Put overrides below do the same for
        /// their verbs.
        /// </summary>
        [HttpPost("disabled")]
        public override Task<IActionResult> Save(DestinoImovel entity)
        {
            throw new NotSupportedException();
        }

        [HttpDelete("disabled")]
        public override Task<IActionResult> Delete(int id)
        {
            throw new NotSupportedException();
        }

        [HttpPatch("disabled")]
        public override Task<IActionResult> Patch(DestinoImovel partialEntity, int id)
        {
            throw new NotSupportedException();
        }

        [HttpPut("disabled")]
        public override Task<IActionResult> Put(DestinoImovel entity, int id)
        {
            throw new NotSupportedException();
        }

        [HttpPost]
        public async Task<IActionResult> Salvar(
            [FromBody] CadastrarAtualizarDestinoImovelInput dados,
            [FromServicesAttribute] UsuarioLogado usuario)
        {
            // The task is created unstarted and must be started before the await, or the await
            // would never complete. Reading task.Result afterwards returns at once, because the
            // await has already finished it.
            var task = new Task<IActionResult>(() =>
            {
                // The owner comes from the injected logged-in user and overwrites any UsuarioOid
                // sent in the body.
                dados.UsuarioOid = usuario.OidUsuario;
                var cadastrarAtualizarDestinoImovel = new CadastrarAtualizarDestinoImovel();
                var resultadoOperacao = cadastrarAtualizarDestinoImovel.Executar(dados, dbContext, transactionContext);
                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }
                return Ok(resultadoOperacao.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpPost("listar")]
        public async Task<IActionResult> Listar(
            [FromBody] ListarDestinoImovelInput dados,
            [FromServicesAttribute] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var listarDestinoImovel = new ListarDestinoImovel();
                var resultadoOperacao = listarDestinoImovel.Executar(dados, dbContext);
                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }
                // Only the DestinosImoveis collection inside the use-case result is sent back, not
                // the whole result object.
                return Ok(resultadoOperacao.Resultado.DestinosImoveis);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Atualizar(
            [FromBody] CadastrarAtualizarDestinoImovelInput dados,
            [FromRoute] int id,
            [FromServicesAttribute] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var cadastrarAtualizarDestinoImovel = new CadastrarAtualizarDestinoImovel();
                // The with expression copies the record with Id taken from the route, leaving
                // dados itself unchanged. A body Id of 5 sent to PUT api/DestinosImovel/7
                // therefore reaches the use case as 7.
                var resultadoOperacao = cadastrarAtualizarDestinoImovel.Executar(dados with { Id = id }, dbContext, transactionContext);
                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }
                return Ok(resultadoOperacao.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Deletar(
            [FromRouteAttribute] int id)
        {
            var task = new Task<IActionResult>(() =>
            {
                var deletarDestinoImovel = new DeletarDestinoImovel();
                // Deletion takes only the route id and the transaction context; no logged-in user
                // is injected for this endpoint.
                var resultadoOperacao = deletarDestinoImovel.Executar(id, dbContext, transactionContext);
                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }
                return Ok(resultadoOperacao.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{idDestinoImovel}/relatorio")]
        public async Task<IActionResult> GeraRelatorioDestinoImovel(
            int idDestinoImovel,
            [FromServicesAttribute] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // SingleOrDefault gives null when no row has this Id, which returns 404 before any
                // company lookup or report work. It throws if more than one row matches.
                var destinoImovel = dbContext.DestinoImoveis.Where(d => d.Id == idDestinoImovel).SingleOrDefault();
                if (destinoImovel == null)
                    return NotFound();

                // The company lookup is wrapped in Utils.MemoizeNoArguments and exposed as a
                // delegate, which Empresa and Filial below both call. If ObterEmpresaUsuarioLogado
                // fails, the fallback supplies an empty company name and filial Oid 0, and the
                // report is still generated.
                Func<ObterEmpresaUsuarioLogadoOutput> obterEmpresaUsuarioLogado = new Utils.MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                {
                    var resultadoOperacao = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                    if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    {
                        return new ObterEmpresaUsuarioLogadoOutput()
                        {
                            NomeEmpresa = "",
                            OidFilialPadraoUsuario = 0
                        };
                    }
                    return resultadoOperacao.Resultado;
                }).Memoize();

                var gerarRelatorioDestinoImovel = new GerarRelatorioDestinoImovel();
                // Filial is the Nome of the filial whose Oid equals the user's default filial, or
                // null when none matches that Oid (the fallback passes 0). DataAtual is the
                // server's local time as day/month/year and 24-hour hours:minutes. Ativo is "Sim"
                // when Inativo is false and "Não" otherwise.
                var resultadoOperacao = gerarRelatorioDestinoImovel.Executar(new GerarRelatorioDestinoImovelInput()
                {
                    NomeUsuario = usuario.Nome,
                    Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                    Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.SingleOrDefault()?.Nome,
                    IdDestinoImovel = idDestinoImovel,
                    DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                    Nome = destinoImovel.Nome,
                    Ativo = !destinoImovel.Inativo ? "Sim" : "Não"
                });

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }

                // Sends the generated bytes as application/msword. The download name is only the
                // file-name part of the generated path, so a path ending in relatorios/destino.doc
                // is offered as destino.doc.
                return File(resultadoOperacao.Resultado.BytesRelatorio, "application/msword", Path.GetFileName(resultadoOperacao.Resultado.EnderecoArquivoDocGerado));
            });
            task.Start();
            await task;
            return task.Result;
        }

        [HttpGet("{idDestinoImovel}/relatorioPDF")]
        public async Task<IActionResult> GeraRelatorioDestinoImovelPDF(
            int idDestinoImovel,
            [FromServicesAttribute] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Follows the same flow as GeraRelatorioDestinoImovel: 404 for an unknown id, the
                // same memoized company lookup with its fallback, and the same input fields.
                var destinoImovel = dbContext.DestinoImoveis.Where(d => d.Id == idDestinoImovel).SingleOrDefault();
                if (destinoImovel == null)
                    return NotFound();

                Func<ObterEmpresaUsuarioLogadoOutput> obterEmpresaUsuarioLogado = new Utils.MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                {
                    var resultadoOperacao = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                    if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    {
                        return new ObterEmpresaUsuarioLogadoOutput()
                        {
                            NomeEmpresa = "",
                            OidFilialPadraoUsuario = 0
                        };
                    }
                    return resultadoOperacao.Resultado;
                }).Memoize();

                // Only the generator changes; GerarRelatorioDestinoImovelPDF receives the same
                // GerarRelatorioDestinoImovelInput.
                var gerarRelatorioDestinoImovel = new GerarRelatorioDestinoImovelPDF();
                var resultadoOperacao = gerarRelatorioDestinoImovel.Executar(new GerarRelatorioDestinoImovelInput()
                {
                    NomeUsuario = usuario.Nome,
                    Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                    Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.SingleOrDefault()?.Nome,
                    IdDestinoImovel = idDestinoImovel,
                    DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                    Nome = destinoImovel.Nome,
                    Ativo = !destinoImovel.Inativo ? "Sim" : "Não"
                });

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoOperacao.Erro);
                }

                // Served as application/pdf under the file-name part of EnderecoArquivoDocGerado.
                return File(resultadoOperacao.Resultado.BytesRelatorio, "application/pdf", Path.GetFileName(resultadoOperacao.Resultado.EnderecoArquivoDocGerado));
            });
            task.Start();
            await task;
            return task.Result;
        }
    }
}
