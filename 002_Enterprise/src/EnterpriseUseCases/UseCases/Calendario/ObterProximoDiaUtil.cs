/*
 * Finds the first business day on or after a given date for a branch and returns it as a
 * ResultadoOperacao. Executar validates the input, then _ContinuarAposValidacoes steps forward one
 * day at a time, asking _VerificarDiaUtil about each day. A weekend day fails unless ContaReceber
 * is set and the branch parameter for that day allows it. Any other candidate fails if
 * _VerificarFeriado finds it in the branch's current calendar or in one of its parent calendars.
 * The three parameter lookups are instance fields built with MemoizeOneArgument, each taking the
 * branch oid and the context as one tuple.
 */
using System;
using System.Linq;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.Calendario;

public class ObterProximoDiaUtil
	: IObterProximoDiaUtil
{
	public record Input
	{
		public DateTime Data { get; set; }

		public int FilialOid { get; set; }

		public bool ContaReceber { get; set; }
	} // Input

	public record Output
	{
		public DateTime DiaUtil { get; set; }
	} // Output

	/// <summary>
	/// True only when the branch parameter exists and equals "S", ignoring case; a missing value or
	/// a suppressed lookup error gives false.
	/// </summary>
	private readonly Func<(int oidFilial, EnterpriseDBContext dbContext), bool> _ObterParametroConsiderarSabadoDiaUtil =
		new MemoizeOneArgument<(int oidFilial, EnterpriseDBContext dbContext), bool>(p =>
		{
			var (oidFilial, dbContext) = p;

			var input = new ObterParametroInput
			{
				NomeInterno = Parametros.ContasReceber.Filial.CONSIDERAR_SABADO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR,
				OidItem = oidFilial,
			};

			var valor = new ObterParametros().Executar(input, dbContext, suppressError: true)
				.RBang()
				?.Valor;

			if (valor is not null && string.Compare(valor, "S", true) == 0)
				return true;

			return false;
		}).Memoize();

	/// <summary>
	/// Same rule as the Saturday lookup, applied to Sunday.
	/// </summary>
	private readonly Func<(int oidFilial, EnterpriseDBContext dbContext), bool> _ObterParametroConsiderarDomingoDiaUtil =
		new MemoizeOneArgument<(int oidFilial, EnterpriseDBContext dbContext), bool>(p =>
		{
			var (oidFilial, dbContext) = p;

			var input = new ObterParametroInput
			{
				NomeInterno = Parametros.ContasReceber.Filial.CONSIDERAR_DOMINGO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR,
				OidItem = oidFilial,
			};

			var valor = new ObterParametros().Executar(input, dbContext, suppressError: true)
				.RBang()
				?.Valor;

			if (valor is not null && string.Compare(valor, "S", true) == 0)
				return true;

			return false;
		}).Memoize();

	/// <summary>
	/// Returns the branch's current calendar oid when the parameter parses as an integer, and 7
	/// otherwise; with 7, the loop in _VerificarFeriado never runs, so no holiday is found.
	/// </summary>
	private readonly Func<(int oidFilial, EnterpriseDBContext dbContext), int> _ObterParametroCalendarioCorrente =
		new MemoizeOneArgument<(int oidFilial, EnterpriseDBContext dbContext), int>(p =>
		{
			var (oidFilial, dbContext) = p;

			var input = new ObterParametroInput
			{
				NomeInterno = Parametros.NucleoComum.Filial.CALENDARIO_CORRENTE,
				OidItem = oidFilial,
			};

			var valor = new ObterParametros().Executar(input, dbContext, suppressError: true)
				.RBang()
				?.Valor;

			if (valor is not null && Int32.TryParse(valor, out Int32 oid))
				return oid;

			return 7;
		}).Memoize();

	/// <summary>
	/// Any exception from validation or from the day search, database errors included, becomes a
	/// failed result instead of propagating.
	/// </summary>
	public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
	{
		try
		{
			if (!_ExecutarValidacoes(input, dbContext, out var erroSistema)) return ResultadoOperacao<Output>.Falha(erroSistema);

			return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
		}
		catch (Exception ex)
		{
			return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
		}
	} // Executar

	private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
	{
		// The null check comes first so the later rules can dereference p; the last rule queries
		// Filiais to confirm the branch exists.
		var resultValidacao = new PipelineValidacoes<Input>(input)
			.Adicionar(p => !ReferenceEquals(p, null), $"Dados de entrada inválidos.")
			.Adicionar(p => p.FilialOid > 7, $"O Oid da filial deve ser maior que {7}.")
			.Adicionar(p => dbContext.Filiais.Any(q => q.Oid == p.FilialOid), p => $"Filial de Oid [{p.FilialOid}] não encontrada.")
			.Executar();

		if (!resultValidacao.DadosValidos)
		{
			// Every validation failure uses code E000A, with the pipeline's message placed in the
			// %mensagem placeholder.
			erroSistema = new ErroSistema()
			{
				CodigoErro = "E000A",
				Mensagem = new ObterMensagemErro().Executar("E000A", new()
				{
					{ "%mensagem", resultValidacao.Mensagem },
				}),
			};
			return false;
		}

		erroSistema = null;
		return true;
	}

	private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
	{
		Output output = new()
		{
			DiaUtil = input.Data,
		};

		// Starts from the input date itself, so a date that is already a business day comes back
		// unchanged, time of day included. Example: a Saturday with ContaReceber false and no
		// Monday holiday advances twice, to Monday. The loop has no upper bound.
		while (!_VerificarDiaUtil(output.DiaUtil, input.FilialOid, input.ContaReceber, dbContext))
		{
			output.DiaUtil = output.DiaUtil.AddDays(1);
		}

		return output;
	}

	private bool _VerificarDiaUtil(DateTime data, int oidFilial, bool contaReceber, EnterpriseDBContext dbContext)
	{
		bool diaUtil = true;

		if (data.DayOfWeek == DayOfWeek.Saturday) // Verificar se data é sábado.
		{
			// Because of short-circuiting, the parameter is read only when contaReceber is true,
			// so without it a Saturday is never a business day.
			if (!contaReceber || !_ObterParametroConsiderarSabadoDiaUtil((oidFilial, dbContext)))
			{
				diaUtil = false;
			}
		}
		else if (data.DayOfWeek == DayOfWeek.Sunday) // Verificar se data é domingo.
		{
			if (!contaReceber || !_ObterParametroConsiderarDomingoDiaUtil((oidFilial, dbContext)))
			{
				diaUtil = false;
			}
		}

		// Holidays are checked only for days that passed the weekend test, which avoids queries
		// for rejected weekends.
		if (diaUtil)
		{
			if (_VerificarFeriado(data, oidFilial, dbContext)) diaUtil = false;
		}

		return diaUtil;
	} // _VerificarDiaUtil

	private bool _VerificarFeriado(DateTime data, int oidFilial, EnterpriseDBContext dbContext)
	{
		int calendarioOid = _ObterParametroCalendarioCorrente((oidFilial, dbContext));

		// Walks up the calendar hierarchy through OidCalendarioPai, so a holiday in any ancestor
		// counts; a missing calendar makes FirstOrDefault yield 0, which ends the walk.
		while (calendarioOid > 7)
		{
			// Only the date parts are compared, so the time on either side is ignored.
			bool feriado = dbContext.DiasDiferentes.Where(p => p.CalendarioOid == calendarioOid).Where(p => p.Data.Value.Date == data.Date).Any();

			if (feriado)
				return true;

			calendarioOid = dbContext.Calendarios.Where(p => p.Oid == calendarioOid).Select(p => p.OidCalendarioPai).FirstOrDefault();
		}

		return false;
	} // _VerificarFeriado
} // ObterProximoDiaUtil
