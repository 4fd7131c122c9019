/*
 * Exposes HTTP endpoints for StatusObra records: create, update, delete and two report downloads.
 * The inherited generic CRUD actions are overridden onto "disabled" routes and throw. Create,
 * update and delete pass their input to use cases together with the injected database context and
 * the stored transaction context. They map non-success to 400 and success to 200 with the use case
 * result. The report actions load the record, resolve the user's company and default branch
 * through a memoized lookup, build one input, and return the generated bytes as a Word or PDF
 * download.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Caixa;
using Enterprise.UseCases.Categoria;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.StatusObra;
using Enterprise.Utils;
using GalraRo.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
	[Route("api/[controller]")]
    public class StatusObraController : BaseCRUDController<Enterprise.Models.StatusObra, int>
	{
		/// <summary>
		/// This is kept here because the base constructor receives only the database context; every
		/// write use case below is given it.
		/// </summary>
		private ITransactionContext transactionContext;

		public StatusObraController(Enterprise.DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext)
			: base(dbContext)
		{
			this.transactionContext = transactionContext;
		}

		/// <summary>
		/// Each inherited write action is routed under "disabled" and throws NotSupportedException;
		/// writes go through Salvar, Atualizar and Deletar instead.
		/// </summary>
		[HttpPost("disabled")]
		public override Task<IActionResult> Save(Models.StatusObra entity)
		{
			throw new NotSupportedException();
		}

		[HttpDelete("disabled")]
		public override Task<IActionResult> Delete(int id)
		{
			throw new NotSupportedException();
		}

		[HttpPatch("disabled")]
		public override Task<IActionResult> Patch([FromBody] Models.StatusObra entity, [FromRoute] int id)
		{
			throw new NotSupportedException();
		}

		[HttpPut("disabled")]
		public override Task<IActionResult> Put([FromBody] Models.StatusObra entity, [FromRoute] int id)
		{
			throw new NotSupportedException();
		}

		[HttpPost()]
		public async Task<IActionResult> Salvar([FromBody] CadastrarAtualizarStatusObraInput dados, [FromServices] UsuarioLogado usuario)
		{
			var task = new Task<IActionResult>(() =>
			{
				// The user id is overwritten from the logged-in user, so any value sent in the
				// body is ignored.
				dados.UsuarioOid = usuario.OidUsuario;

				var result = new CadastrarAtualizarStatusObra().Executar(dados, this.dbContext, this.transactionContext);

				if (result.Status != StatusOperacao.SUCESSO)
					return BadRequest(result.Erro);

				return Ok(result.Resultado);
			});
			task.Start();
			await task;
			return task.Result;
		}

		[HttpPut("{id}")]
		public async Task<IActionResult> Atualizar([FromBody] CadastrarAtualizarStatusObraInput dados, [FromRoute] int id, [FromServices] UsuarioLogado usuario)
		{
			var task = new Task<IActionResult>(() =>
			{
				dados.UsuarioOid = usuario.OidUsuario;

				// The with-expression copies the input with the route id, so the route wins: a
				// body Id of 5 on PUT /7 saves id 7. UsuarioOid was set on the original before the
				// copy, so the copy carries it.
				var result = new CadastrarAtualizarStatusObra().Executar(dados with { Id = id }, this.dbContext, this.transactionContext);

				if (result.Status != StatusOperacao.SUCESSO)
					return BadRequest(result.Erro);

				return Ok(result.Resultado);
			});
			task.Start();
			await task;
			return task.Result;
		}

		[HttpDelete("{id}")]
		public async Task<IActionResult> Deletar([FromRoute] int id)
		{
			var task = new Task<IActionResult>(() =>
			{
				var result = new DeletarStatusObra().Executar(id, this.dbContext, this.transactionContext);

				if (result.Status != StatusOperacao.SUCESSO)
					return BadRequest(result.Erro);

				return Ok(result.Resultado);
			});
			task.Start();
			await task;
			return task.Result;
		}

		[HttpGet("{idStatusObra}/relatorio")]
		public async Task<IActionResult> GeraRelatorioStatusObra(int idStatusObra, [FromServices] UsuarioLogado usuario)
		{
			var task = new Task<IActionResult>(() =>
			{
				// A missing record returns 404 before any company lookup runs; more than one match
				// makes SingleOrDefault throw.
				Models.StatusObra obj = dbContext.StatusObras.Where(d => d.Id == idStatusObra).SingleOrDefault();
				if (obj == null)
					return NotFound();

				// Memoizing means the company use case runs at most once, although it is read
				// twice for Empresa and Filial. On failure it falls back to an empty name and
				// branch 0, so the report is still generated; the branch query then searches for
				// Oid 0 and gives a null name if none exists.
				var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
				{
					var resultadoEmpresaLogada = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
					if (resultadoEmpresaLogada.Status != StatusOperacao.SUCESSO)
					{
						return new ObterEmpresaUsuarioLogadoOutput()
						{
							NomeEmpresa = "",
							OidFilialPadraoUsuario = 0
						};
					}

					return resultadoEmpresaLogada.Resultado;
				}).Memoize();

				var useCaseGerarRelatorio = new GerarRelatorioStatusObra();
				// DataAtual uses server local time in "dd/MM/yyyy HH:mm" format. Ativo is "Sim"
				// only when Inativo equals false and "Não" otherwise.
				var resultadoRelatorio = useCaseGerarRelatorio.Executar(new GerarRelatorioStatusObraInput()
				{
					NomeUsuario = usuario.Nome,
					Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
					Filial = this.dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario).SingleOrDefault()?.Nome,

					IdStatusObra = idStatusObra,
					DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
					Nome = obj.Nome,
					Ativo = obj.Inativo == false ? "Sim" : "Não",

				});

				if (resultadoRelatorio.Status != StatusOperacao.SUCESSO)
					return BadRequest(resultadoRelatorio.Erro);

				var mimeType = "application/msword";
				// The download name is the file-name part of the generated document path, while
				// the content is sent from the returned bytes.
				var nomeArquivo = Path.GetFileName(resultadoRelatorio.Resultado.EnderecoArquivoDocGerado);

				return File(resultadoRelatorio.Resultado.BytesRelatorio, mimeType, nomeArquivo);
			});
			task.Start();
			await task;
			return task.Result;
		}

		[HttpGet("{idStatusObra}/relatorioPDF")]
		public async Task<IActionResult> GeraRelatorioStatusObraPDF(int idStatusObra, [FromServices] UsuarioLogado usuario)
		{
			var task = new Task<IActionResult>(() =>
			{
				Models.StatusObra obj = dbContext.StatusObras.Where(d => d.Id == idStatusObra).SingleOrDefault();
				if (obj == null)
					return NotFound();

				var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
				{
					var resultadoEmpresaLogada = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
					if (resultadoEmpresaLogada.Status != StatusOperacao.SUCESSO)
					{
						return new ObterEmpresaUsuarioLogadoOutput()
						{
							NomeEmpresa = "",
							OidFilialPadraoUsuario = 0
						};
					}

					return resultadoEmpresaLogada.Resultado;
				}).Memoize();

				// This is the same flow as the Word report; only the use case and the MIME type
				// differ.
				var useCaseGerarRelatorioPDF = new GerarRelatorioStatusObraPDF();
				var resultadoRelatorioPDF = useCaseGerarRelatorioPDF.Executar(new GerarRelatorioStatusObraInput()
				{
					NomeUsuario = usuario.Nome,
					Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
					Filial = this.dbContext.Filiais.Where(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario).SingleOrDefault()?.Nome,

					IdStatusObra = idStatusObra,
					DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
					Nome = obj.Nome,
					Ativo = obj.Inativo == false ? "Sim" : "Não",

				});

				if (resultadoRelatorioPDF.Status != StatusOperacao.SUCESSO)
					return BadRequest(resultadoRelatorioPDF.Erro);

				var mimeType = "application/pdf";
				var nomeArquivo = Path.GetFileName(resultadoRelatorioPDF.Resultado.EnderecoArquivoDocGerado);

				return File(resultadoRelatorioPDF.Resultado.BytesRelatorio, mimeType, nomeArquivo);
			});
			task.Start();
			await task;
			return task.Result;
		}
	}
}
