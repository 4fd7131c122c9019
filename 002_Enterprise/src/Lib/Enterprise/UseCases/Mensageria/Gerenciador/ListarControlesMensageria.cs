/*
 * Lists message-control records filtered by comma-separated text parameters. Executar first turns
 * the raw strings into a FiltrosListarControlesMensageria, returning an error result at the first
 * invalid value. It then left-joins controls to events and applies the channel, event and date
 * filters in the database query. Status filtering, newest-first ordering and mapping to
 * ListarControlesMensageriaOutput happen in memory. Both steps use the same dbContext, and any
 * exception is returned as an operation result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Enterprise.Models;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.Gerenciador;

public class ListarControlesMensageria
{
    public ResultadoOperacao<List<ListarControlesMensageriaOutput>> Executar(string canais, string status,
	    string eventos, string criadoDe, string criadoAte, EnterpriseDBContext dbContext)
    {
	try {
	    var resValidacao = _ExecutarValidacoes(canais, status, eventos, criadoDe, criadoAte, dbContext);

	    if (!resValidacao.DadosValidos) {
		return EventoMensageriaUtils.ErroValidacao<List<ListarControlesMensageriaOutput>>(resValidacao.Mensagem);
	    }

	    return _ContinuarAposValidacao(resValidacao.Dados, dbContext);
	} catch (Exception e) {
	    return Utils.ObterResultadoOperacaoParaExcecao<List<ListarControlesMensageriaOutput>>.Obter(e);
	}
    }

    /// <summary>
    /// Checks run in a fixed order (context, status, events, start date, end date, range), and the
    /// first failure is returned. Channels are only parsed and never checked against any allowed
    /// list.
    /// </summary>
    public ResultadoValidacao<FiltrosListarControlesMensageria> _ExecutarValidacoes(string canais, string status,
	    string eventos, string criadoDe, string criadoAte, EnterpriseDBContext dbContext)
    {
	if (dbContext == null) {
	    return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		DadosValidos = false, Mensagem = $"Não foi possível obter o DBContext."
	    };
	}

	var filtros = new FiltrosListarControlesMensageria {
	    Canais = _LerValoresCsv(canais), Status = _LerValoresCsv(status), Eventos = new()
	};

	// Statuses are already upper-cased by _LerValoresCsv. The error message lists every status
	// given, not only the invalid ones.
	if (filtros.Status.Any(item => MensageriaControleUtils.StatusResumoPermitidos.Contains(item) == false)) {
	    return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		DadosValidos = false,
		Mensagem = $"Status [{string.Join(", ", filtros.Status)}] inválido(s). Utilize: {string.Join(", ", MensageriaControleUtils.StatusResumoPermitidos)}."
	    };
	}

	if (string.IsNullOrWhiteSpace(eventos) == false) {
	    foreach (var eventoTexto in _LerValoresCsv(eventos)) {
		// Rejects non-numeric and non-positive entries such as "abc", "0" or "-3". Text like "01"
		// and "1" both parse to 1, so Eventos can hold repeats.
		if (int.TryParse(eventoTexto, out var idEvento) == false || idEvento <= 0) {
		    return new ResultadoValidacao<FiltrosListarControlesMensageria> {
			DadosValidos = false, Mensagem = $"Evento [{eventoTexto}] inválido."
		    };
		}

		filtros.Eventos.Add(idEvento);
	    }

	    // A single query fetches the IDs that exist, and Except reports the rest. For example,
	    // Eventos [3, 7] with only 3 stored gives "Evento(s) [7] não cadastrado(s)."
	    var eventosExistentes = dbContext.EventosMensagerias.AsNoTracking().Where(item => filtros.Eventos.Contains(item.Id))
		    .Select(item => item.Id).ToList();
	    var eventosInexistentes = filtros.Eventos.Except(eventosExistentes).ToList();

	    if (eventosInexistentes.Any()) {
		return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		    DadosValidos = false, Mensagem = $"Evento(s) [{string.Join(", ", eventosInexistentes)}] não cadastrado(s)."
		};
	    }
	}

	if (string.IsNullOrWhiteSpace(criadoDe) == false) {
	    filtros.CriadoDe = MensageriaControleUtils.TentarConverterParaData(criadoDe);

	    if (filtros.CriadoDe == null) {
		return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		    DadosValidos = false, Mensagem = $"Data inicial [{criadoDe}] inválida."
		};
	    }
	}

	if (string.IsNullOrWhiteSpace(criadoAte) == false) {
	    filtros.CriadoAte = MensageriaControleUtils.TentarConverterParaData(criadoAte);

	    if (filtros.CriadoAte == null) {
		return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		    DadosValidos = false, Mensagem = $"Data final [{criadoAte}] inválida."
		};
	    }
	}

	// The range is compared only when both bounds were given. Equal dates pass.
	if (filtros.CriadoDe != null && filtros.CriadoAte != null && filtros.CriadoDe.Value > filtros.CriadoAte.Value) {
	    return new ResultadoValidacao<FiltrosListarControlesMensageria> {
		DadosValidos = false, Mensagem = $"Período de criação inválido. A data inicial deve ser menor ou igual à data final."
	    };
	}

	return new ResultadoValidacao<FiltrosListarControlesMensageria> {
	    DadosValidos = true, Dados = filtros
	};
    }

    private ResultadoOperacao<List<ListarControlesMensageriaOutput>> _ContinuarAposValidacao(
	    FiltrosListarControlesMensageria filtros, EnterpriseDBContext dbContext)
    {
	var controlesQuery = dbContext.ControleMensageria.AsNoTracking();
	var eventosQuery = dbContext.EventosMensagerias.AsNoTracking();

	// The left join keeps controls whose IdEvento has no matching event. For those rows NomeEvento
	// is empty, and it is later shown as "--".
	var query =
		from controle in controlesQuery
		join evento in eventosQuery on controle.IdEvento equals evento.Id into eventos
		from evento in eventos.DefaultIfEmpty()
		select new {
		    controle.Id, controle.Status, controle.Tentativas, controle.Canal, controle.CriadoEm,
		    controle.EnviadoEm, controle.EntregueEm, controle.Observacao, controle.PayloadEnvio,
		    controle.IdEvento, NomeEvento = evento != null ? evento.Nome : string.Empty
		};

	if (filtros.Canais.Any()) {
	    // The stored channel is trimmed and upper-cased so it can match the filter values, which
	    // _LerValoresCsv has already trimmed and upper-cased.
	    query = query.Where(item => filtros.Canais.Contains((item.Canal ?? string.Empty).Trim().ToUpper()));
	}

	if (filtros.Eventos.Any()) {
	    query = query.Where(item => filtros.Eventos.Contains(item.IdEvento));
	}

	if (filtros.CriadoDe != null) {
	    // Only calendar dates are compared. A control created late on the CriadoAte day is still
	    // included.
	    query = query.Where(item => item.CriadoEm.Date >= filtros.CriadoDe.Value.Date);
	}

	if (filtros.CriadoAte != null) {
	    query = query.Where(item => item.CriadoEm.Date <= filtros.CriadoAte.Value.Date);
	}

	// ToList runs the database query here. The status filter comes after it because it compares
	// the result of MapearStatusParaInterface, which is evaluated in memory. An empty Status list
	// keeps every row.
	var controles = query.ToList().Where(item => filtros.Status.Any() == false ||
		filtros.Status.Contains(MensageriaControleUtils.MapearStatusParaInterface(item.Status))).OrderByDescending(item => item.CriadoEm)
		.Select(item => new ListarControlesMensageriaOutput {
		    Id = item.Id, Status = MensageriaControleUtils.MapearStatusParaInterface(item.Status),
		    StatusDetalhado = MensageriaControleUtils.NormalizarStatusBanco(item.Status), Tentativas = item.Tentativas,
		    Evento = string.IsNullOrWhiteSpace(item.NomeEvento) ? "--" : item.NomeEvento, IdEvento = item.IdEvento,
		    Canal = (item.Canal ?? string.Empty).Trim().ToUpperInvariant(), CriadoEm = item.CriadoEm,
		    EnviadoEm = item.EnviadoEm, EntregueEm = item.EntregueEm, Observacao = item.Observacao ?? string.Empty,
		    PayloadEnvio = item.PayloadEnvio ?? string.Empty,
		    Mensagem = MensageriaControleUtils.ResumirPayloadParaExibicao(item.Canal, item.PayloadEnvio),
		    PodeCancelar = MensageriaControleUtils.PodeCancelar(item.Status),
		    PodeReprocessar = MensageriaControleUtils.PodeReprocessar(item.Status, item.Canal)
		}).ToList();

	return new ResultadoOperacao<List<ListarControlesMensageriaOutput>> {
	    Status = StatusOperacao.SUCESSO, Resultado = controles
	};
    }

    /// <summary>
    /// Null gives an empty list. For example, " a, ,b,A " gives ["A", "B"]: entries are trimmed and
    /// upper-cased, blanks are dropped, and duplicates are removed after upper-casing.
    /// </summary>
    private static List<string> _LerValoresCsv(string valoresCsv)
    {
	return (valoresCsv ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
		.Select(item => (item ?? string.Empty).Trim().ToUpperInvariant()).Where(item => string.IsNullOrWhiteSpace(item) == false)
		.Distinct().ToList();
    }

    /// <summary>
    /// An empty list or a null date means that criterion is not applied. Canais and Status are
    /// always set by _ExecutarValidacoes, and Eventos starts empty.
    /// </summary>
    public class FiltrosListarControlesMensageria
    {
	public List<string> Canais { get; set; }
	public List<string> Status { get; set; }
	public List<int> Eventos { get; set; }
	public DateTime? CriadoDe { get; set; }
	public DateTime? CriadoAte { get; set; }
    }
}

/// <summary>
/// One row of the listing. Status holds the mapped interface status and StatusDetalhado the
/// normalized stored status. Evento falls back to "--", and the null text fields become empty
/// strings.
/// </summary>
public class ListarControlesMensageriaOutput
{
    public int Id { get; set; }
    public string Status { get; set; }
    public string StatusDetalhado { get; set; }
    public int Tentativas { get; set; }
    public string Evento { get; set; }
    public int? IdEvento { get; set; }
    public string Canal { get; set; }
    public DateTime CriadoEm { get; set; }
    public DateTime? EnviadoEm { get; set; }
    public DateTime? EntregueEm { get; set; }
    public string Observacao { get; set; }
    public string PayloadEnvio { get; set; }
    public string Mensagem { get; set; }
    public bool PodeCancelar { get; set; }
    public bool PodeReprocessar { get; set; }
}
