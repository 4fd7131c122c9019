/*
 * Exposes the property-type (TipoImovel) API under api/TiposImovel. Each action inherited from
 * BaseCRUDController is overridden, bound to a "disabled" route and made to throw, while actions
 * declared here carry the working verbs. Each working action builds a use case (search, save,
 * delete or report) with the shared database context, runs it on a started-and-awaited thread-pool
 * task, and maps a non-SUCESSO status to 400 with the error. Save and delete also pass the
 * transaction context. The two report actions collect the user, company, branch and phase names,
 * hand them to a Word or PDF generator, and send the bytes back as a file.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.TipoImovel;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// The database context goes to the base class, and the transaction context is kept here for
    /// the save and delete use cases.
    /// </summary>
    [Route("api/[controller]")]
    public class TiposImovelController : BaseCRUDController<TipoImovel, int>
    {
        ITransactionContext transactionContext;
        public TiposImovelController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
        {
            this.transactionContext = transactionContext;
        }

        /// <summary>
        /// Bound to the literal "disabled" route and throws NotSupportedException. Reading by id is
        /// done by Get below through BuscarTipoImovel.
        /// </summary>
        [HttpGet("disabled")]
        public override Task<IActionResult> ObterPorId(int id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks the type up through BuscarTipoImovel. Any failed status, including an unknown id
        /// if the use case reports it that way, returns 400 with the use case's error rather than
        /// 404.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> Get(int id, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                var resultado = new BuscarTipoImovel().Executar(id, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Creation is served by Salvar, which goes through CadastrarAtualizarTipoImovel.
        /// </summary>
        [HttpPost("disabled")]
        public override Task<IActionResult> Save(TipoImovel entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Updates go through Atualizar below. This override and Patch only throw.
        /// </summary>
        [HttpPut("disabled")]
        public override Task<IActionResult> Put([FromBody] TipoImovel entity
                                            , [FromRoute] int id)
        {
            throw new NotSupportedException();
        }

        [HttpPatch("disabled")]
        public override Task<IActionResult> Patch([FromBody] TipoImovel entity
                                            , [FromRoute] int id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletion goes through Deletar below.
        /// </summary>
        [HttpDelete("disabled")]
        public override Task<IActionResult> Delete(int id)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Creates a type from the posted input by running CadastrarAtualizarTipoImovel with the
        /// injected transaction context.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Salvar([FromBody] CadastrarAtualizarTipoImovelInput dados, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // Overwrites any UsuarioOid the body carried with the logged-in user's id, so the
                // use case receives the session user rather than one chosen by the client.
                dados.UsuarioOid = usuario.OidUsuario;

                var resultado = new CadastrarAtualizarTipoImovel().Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Shares the CadastrarAtualizarTipoImovel use case with Salvar. It differs only in copying
        /// the route id into the input.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<IActionResult> Atualizar([FromRoute] int id, [FromBody] CadastrarAtualizarTipoImovelInput dados, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                dados.UsuarioOid = usuario.OidUsuario;
                // The route wins over the body. A PUT to api/TiposImovel/7 whose body says Id 3
                // runs the use case with Id 7.
                dados.Id = id;

                var resultado = new CadastrarAtualizarTipoImovel().Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Deletes by route id through DeletarTipoImovel, passing the transaction context. The use
        /// case's result is returned with 200.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<IActionResult> Deletar([FromRoute] int id)
        {

            var task = new Task<IActionResult>(() =>
            {
                var resultado = new DeletarTipoImovel().Executar(id, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Builds a Word report for one property type. It loads the type first, then packs header
        /// data (user, company, branch, timestamp) and the type's own fields into
        /// GerarRelatorioTipoImovelInput.
        /// </summary>
        [HttpGet("{idTipoImovel}/relatorio")]
        public async Task<IActionResult> GeraRelatorioTipoImovel(int idTipoImovel, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                // SingleOrDefault yields null for an unknown id, which is answered with 404. More
                // than one row with that id would throw instead.
                var tipoImovel = dbContext.TiposImoveis.Where(d => d.Id == idTipoImovel).SingleOrDefault();
                if (tipoImovel == null)
                    return NotFound();

                // The company lookup is called twice below, once for the name and once inside the
                // branch filter, so it is wrapped with MemoizeNoArguments(...).Memoize(). When
                // ObterEmpresaUsuarioLogado fails, the report still proceeds with an empty company
                // name and branch Oid 0. Filial then resolves to null unless a branch with Oid 0
                // exists.
                Func<ObterEmpresaUsuarioLogadoOutput> obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(
                        () =>
                        {
                            var empresaUsuarioLogado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                            if (empresaUsuarioLogado.Status != StatusOperacao.SUCESSO)
                            {
                                return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                            }
                            return empresaUsuarioLogado.Resultado;
                        }
                    ).Memoize();

                // DataAtual is the server's local time in day/month/year form with a 24-hour
                // clock. Ativo is "Sim" when Inativo is false and "Não" otherwise. Filial and Fase
                // become null through ?. when no matching branch or phase row is found.
                var resultado = new GerarRelatorioTipoImovel().Executar(new GerarRelatorioTipoImovelInput()
                {
                    NomeUsuario = usuario.Nome,
                    Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                    DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                    Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)
                                              .SingleOrDefault()?.Nome,

                    IdTipoImovel = idTipoImovel,
                    Nome = tipoImovel.Nome,
                    Ativo = !tipoImovel.Inativo ? "Sim" : "Não",
                    Fase = dbContext.FasesObras.Where(fase => fase.Id == tipoImovel.IdFase)
                                                .SingleOrDefault()?.Nome,                    
                });

                // A generator failure returns 400 with its error. The type was already found, so
                // this is not a 404.
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);                                                  

                // Sends the generated bytes as application/msword. Path.GetFileName keeps only the
                // final file name of the generated document's path as the download name, so the
                // server directory is left out.
                return File(resultado.Resultado.BytesRelatorio, "application/msword", Path.GetFileName(resultado.Resultado.EnderecoArquivoDocGerado));
            });

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Same flow as GeraRelatorioTipoImovel, but the input goes to GerarRelatorioTipoImovelPDF
        /// and the bytes are returned as application/pdf. The two actions build the input
        /// separately, so a field added to one report is absent from the other unless copied.
        /// </summary>
        [HttpGet("{idTipoImovel}/relatorioPDF")]
        public async Task<IActionResult> GeraRelatorioTipoImovelPDF(int idTipoImovel, [FromServices] UsuarioLogado usuario)
        {

            var task = new Task<IActionResult>(() =>
            {
                var tipoImovel = dbContext.TiposImoveis.Where(d => d.Id == idTipoImovel)
                                          .SingleOrDefault();
                if (tipoImovel == null)
                    return NotFound();

                Func<ObterEmpresaUsuarioLogadoOutput> obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(
                        () =>
                        {
                            var empresaUsuarioLogado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                            if (empresaUsuarioLogado.Status != StatusOperacao.SUCESSO)
                            {
                                // Same fallback as the Word report: an empty company name and
                                // branch Oid 0.
                                return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                            }
                            return empresaUsuarioLogado.Resultado;
                        }
                    ).Memoize();

                var resultado = new GerarRelatorioTipoImovelPDF().Executar(new GerarRelatorioTipoImovelInput()
                {
                    NomeUsuario = usuario.Nome,
                    DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                    Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                    Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)
                                              .SingleOrDefault()?.Nome,

                    IdTipoImovel = idTipoImovel,
                    Nome = tipoImovel.Nome,
                    Ativo = !tipoImovel.Inativo ? "Sim" : "Não",
                    Fase = dbContext.FasesObras.Where(fase => fase.Id == tipoImovel.IdFase)
                                                .SingleOrDefault()?.Nome,
                });

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);
                return File(resultado.Resultado.BytesRelatorio, "application/pdf", Path.GetFileName(resultado.Resultado.EnderecoArquivoDocGerado));
            });

            task.Start();
            await task;

            return task.Result;
        }

    }
}
