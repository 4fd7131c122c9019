/*
 * Serves FaseObra records but routes all writes through use cases instead of the generic base
 * controller. The four inherited write overrides sit on "disabled" routes and throw. Salvar,
 * Atualizar and Deletar run the register/update and delete use cases with the transaction context.
 * Two report endpoints load one record, look up the logged-in user's company and default branch,
 * and return a generated Word or PDF document as a download. Each action wraps its work in an
 * unstarted task that is started and awaited, then maps a non-success status to 400 with the
 * error.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.FaseObra;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers;

[Route("api/[controller]")]
public class FasesObraController : BaseCRUDController<FaseObra, int>
{
    /// <summary>
    /// This is passed only to the write use cases; the report endpoints never use it.
    /// </summary>
    private ITransactionContext transactionContext;

    public FasesObraController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
    {
        this.transactionContext = transactionContext;
    }

    [HttpPost("disabled")] //Método desativado e mantido como referência (Pois mesmo que seja setado como NotImplemented, o RouteAttribute[CRUD] do BaseCRUDController sobrepõe isso.)
    public override Task<IActionResult> Save(FaseObra entity)
    {
        // Any request that reaches this override fails with NotSupportedException; new records are
        // saved through Salvar instead.
        throw new NotSupportedException();
    }

    [HttpDelete("disabled")] //Método desativado e mantido como referência
    public override Task<IActionResult> Delete(int id)
    {
        throw new NotSupportedException();
    }

    [HttpPatch("disabled")] //Método desativado e mantido como referência
    public override Task<IActionResult> Patch([FromBody] FaseObra entity, [FromRoute] int id)
    {
        throw new NotSupportedException();
    }

    [HttpPut("disabled")] //Método desativado e mantido como referência
    public override Task<IActionResult> Put([FromBody] FaseObra entity, [FromRoute] int id)
    {
        throw new NotSupportedException();
    }

    [HttpPost]
    public async Task<IActionResult> Salvar([FromBody] CadastrarAtualizarFaseObraInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The user id comes from the logged-in user, never from the body. The same use case
            // also serves Atualizar.
            dados.UsuarioOid = usuario.OidUsuario;
            var output = new CadastrarAtualizarFaseObra().Executar(dados, this.dbContext, transactionContext);
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);
            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Atualizar([FromBody] CadastrarAtualizarFaseObraInput dados, [FromRoute] int id, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            dados.UsuarioOid = usuario.OidUsuario;
            // The with expression makes a copy whose Id is the route id, so an id sent in the body
            // is ignored. UsuarioOid was set before the copy and is carried into it.
            dados = dados with { Id = id };
            var output = new CadastrarAtualizarFaseObra().Executar(dados, this.dbContext, transactionContext);
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);
            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Deletar([FromRoute] int id)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // The route id is passed as-is with no existence check here, so a missing id shows up
            // only through the use case's output status.
            var output = new DeletarFaseObra().Executar(id, this.dbContext, transactionContext);
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);
            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }

    [HttpGet("{idFaseObra}/relatorio")]
    public async Task<IActionResult> GeraRelatorioFaseObra(int idFaseObra, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            // SingleOrDefault returns null when no record has this id, giving 404, and throws if
            // more than one matches.
            var faseObra = dbContext.FasesObras.Where(d => d.Id == idFaseObra).SingleOrDefault();
            if (faseObra == null)
                return NotFound();
            // The lookup is called twice below, for the company name and the default branch id. On
            // failure it yields an empty name and branch 0, so the report is still generated, with
            // a null branch name unless a branch with Oid 0 exists.
            var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
            {
                var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return new ObterEmpresaUsuarioLogadoOutput
                    {
                        NomeEmpresa = "",
                        OidFilialPadraoUsuario = 0
                    };
                }
                return resultado.Resultado;
            }).Memoize();
            // The timestamp is local server time as dd/MM/yyyy HH:mm in 24-hour form. Ativo is
            // "Sim" when Inativo is false and "Não" otherwise.
            var outputRelatorio = new GerarRelatorioFaseObra().Executar(new GerarRelatorioFaseObraInput
            {
                NomeUsuario = usuario.Nome,
                Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.SingleOrDefault()?.Nome,
                IdFaseObra = idFaseObra,
                DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                Nome = faseObra.Nome,
                Ativo = !faseObra.Inativo ? "Sim" : "Não",
            });
            if (outputRelatorio.Status != StatusOperacao.SUCESSO)
                return BadRequest(outputRelatorio.Erro);

            // Only the file-name part of the generated document's path is used as the download
            // name, so the client never sees the server directory.
            return File(outputRelatorio.Resultado.BytesRelatorio, "application/msword", Path.GetFileName(outputRelatorio.Resultado.EnderecoArquivoDocGerado));
        });
        task.Start();
        await task;
        return task.Result;
    }

    [HttpGet("{idFaseObra}/relatorioPDF")]
    public async Task<IActionResult> GeraRelatorioFaseObraPDF(int idFaseObra, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            var faseObra = dbContext.FasesObras.Where(d => d.Id == idFaseObra).SingleOrDefault();
            if (faseObra == null)
                return NotFound();
            var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
            {
                var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return new ObterEmpresaUsuarioLogadoOutput
                    {
                        NomeEmpresa = "",
                        OidFilialPadraoUsuario = 0
                    };
                }
                return resultado.Resultado;
            }).Memoize();
            // The lookup and input are the same as in the Word report; only the generator use case
            // differs.
            var outputRelatorio = new GerarRelatorioFaseObraPDF().Executar(new GerarRelatorioFaseObraInput
            {
                NomeUsuario = usuario.Nome,
                Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                Filial = dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.SingleOrDefault()?.Nome,
                IdFaseObra = idFaseObra,
                DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                Nome = faseObra.Nome,
                Ativo = !faseObra.Inativo ? "Sim" : "Não",
            });
            if (outputRelatorio.Status != StatusOperacao.SUCESSO)
                return BadRequest(outputRelatorio.Erro);

            // This is served as application/pdf, again named after the generated file alone.
            return File(outputRelatorio.Resultado.BytesRelatorio, "application/pdf", Path.GetFileName(outputRelatorio.Resultado.EnderecoArquivoDocGerado));
        });
        task.Start();
        await task;
        return task.Result;
    }
}
