/*
 * Searches incoming invoices by invoice number and series and returns a summary row for each
 * match. Executar validates the input first and runs the query only when validation passes. A
 * validation failure comes back as a failed result with error E000A. Any exception is converted by
 * ObterResultadoOperacaoParaExcecao instead of being thrown to the caller.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public class PesquisarNotasFiscaisEntrada : IPesquisarNotasFiscaisEntrada
{
	public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
	{
		try
		{
			// On false, erroSistema has been set by the validator, so the null-forgiving operator
			// holds.
			if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
			{
				return ResultadoOperacao<Output>.Falha(erroSistema!);
			}

			return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
		}
		catch (Exception exception)
		{
			return ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
		}
	}

	/// <summary>
	/// Runs the null, NumeroNota and Serie checks through one pipeline. On failure, the pipeline
	/// message is placed into the E000A template under the "%mensagem" key.
	/// </summary>
	private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
	{
		ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
			.Adicionar(p => p != null, "Dados de entrada inválidos.")
			.Adicionar(p => !String.IsNullOrWhiteSpace(p.NumeroNota), p => $"Campo \"NumeroNota\" é obrigatório.")
			.Adicionar(p => !String.IsNullOrWhiteSpace(p.Serie), p => $"Campo \"Serie\" é obrigatório.")
			.Executar();

		if (!resultadoValidacao.DadosValidos)
		{
			erroSistema = new ErroSistema()
			{
				CodigoErro = "E000A",
				Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
				{
					{ "%mensagem", resultadoValidacao.Mensagem! }
				})
			};

			return false;
		}

		// The out parameter must be assigned on every path, so the success path sets it to null.
		erroSistema = null;
		return true;
	}

	private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
	{
		// Both filters use exact equality, so the number and series must match the stored values
		// exactly. An invoice number appearing under several branches or orders yields several
		// rows.
		IQueryable<NotaFiscalEntrada> notasFiscaisEntradaQueryable = dbContext.NotasFiscaisEntradas
			.Where(p => p.NumeroNota == input.NumeroNota)
			.Where(p => p.Serie == input.Serie);

		// The supplier name is taken from the first Pessoa whose Oid equals OidFornecedor, looked
		// up inside the same projection. No match gives an empty Itens list, not null.
		List<OutputItem> itens = notasFiscaisEntradaQueryable.Select(p => new OutputItem()
		{
			NumeroOrdem = p.NumeroOrdem,
			CodigoFilial = p.CodigoFilial,
			Tpo = p.TPO,
			Fornecedor = dbContext.Pessoas.First(q => q.Oid == p.OidFornecedor).Nome,
			DataChegada = p.DataChegada
		}).ToList();

		return new Output()
		{
			Itens = itens
		};
	}

	public record Output
	{
		public List<OutputItem>? Itens { get; set; } = null;
	}

	public record OutputItem
	{
		public int NumeroOrdem { get; set; }
		public string? CodigoFilial { get; set; }
		public string? Tpo { get; set; }
		public string? Fornecedor { get; set; }
		public DateTime? DataChegada { get; set; }
	}

	public record Input
	{
		public string? NumeroNota { get; set; }
		public string? Serie { get; set; }
	}
}
