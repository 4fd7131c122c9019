/*
 * Builds a read-only messaging summary from the message control table, joined with the event
 * table, and reports counts, percentages and average times overall, for email and for WhatsApp.
 * Executar validates the context, then _ContinuarAposValidacao loads every control row into memory
 * as ResumoMensageriaItem. Each item's channel is then resolved by _ResolverCanalResumo. The
 * general list and each channel subset go to a builder that counts statuses through
 * MensageriaControleUtils and converts them with _CalcularPercentual and _CalcularTempoMedio.
 * Failures come back as a ResultadoOperacao instead of an exception.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Mensageria.EventoMensageria;

namespace Enterprise.UseCases.Mensageria.Gerenciador;

/// <summary>
/// Keeps no state between calls; all data comes from the context passed to Executar.
/// </summary>
public class ObterResumoMensageria
{
    /// <summary>
    /// Any exception thrown by the query or the aggregation is caught and turned into an operation
    /// result, so callers always receive a ResultadoOperacao.
    /// </summary>
    public ResultadoOperacao<ResumoMensageriaOutput> Executar(EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoValidacao<object> resultadoValidacao = _ExecutarValidacoes(dbContext);
            if (!resultadoValidacao.DadosValidos)
            {
                return EventoMensageriaUtils.ErroValidacao<ResumoMensageriaOutput>(resultadoValidacao.Mensagem);
            }

            return _ContinuarAposValidacao(dbContext);
        }
        catch (Exception excecao)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<ResumoMensageriaOutput>.Obter(excecao);
        }
    }

    /// <summary>
    /// The only rule checked is that the context is not null; a null context returns the message
    /// below and no query runs.
    /// </summary>
    public ResultadoValidacao<object> _ExecutarValidacoes(EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<object>(null)
            .Adicionar(_ => dbContext != null
                , _ => "Não foi possível obter o DBContext.")
            .Executar();
    }

    /// <summary>
    /// The GroupJoin followed by SelectMany over DefaultIfEmpty acts as a left outer join. A
    /// control row with no matching event still produces an item, and both event flags are false
    /// for it. ToList runs the query once, so all later grouping and counting happens in memory.
    /// </summary>
    private ResultadoOperacao<ResumoMensageriaOutput> _ContinuarAposValidacao(EnterpriseDBContext dbContext)
    {
        // O resumo combina controle com eventos para resolver o canal de cada mensagem.
        List<ResumoMensageriaItem> itens = dbContext.ControleMensageria
            .AsNoTracking()
            .GroupJoin(
                dbContext.EventosMensagerias.AsNoTracking(),
                controle => controle.IdEvento,
                eventoMensageria => eventoMensageria.Id,
                (controle, eventos) => new { controle, eventos })
            .SelectMany(
                consulta => consulta.eventos.DefaultIfEmpty(),
                (consulta, evento) => new ResumoMensageriaItem
                {
                    Canal = consulta.controle.Canal,
                    Status = consulta.controle.Status,
                    CriadoEm = consulta.controle.CriadoEm,
                    EnviadoEm = consulta.controle.EnviadoEm,
                    EntregueEm = consulta.controle.EntregueEm,
                    EventoEnviarEmail = evento != null && evento.EnviarEmail,
                    EventoEnviarWhatsapp = evento != null && evento.EnviarWhatsapp
                })
            .ToList();

        // TotalMensagens covers every item, including items whose channel cannot be resolved.
        // Email and the overall total use the general builder, so their delivered, read and
        // delivery-time fields stay at zero. Only WhatsApp fills those fields.
        return new ResultadoOperacao<ResumoMensageriaOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new ResumoMensageriaOutput
            {
                TotalMensagens = _MontarResumoGeral(itens),
                TotalEmail = _MontarResumoGeral(itens.Where(item => _PertenceAoCanal(item, "EMAIL"))),
                TotalWhatsapp = _MontarResumoWhatsapp(itens.Where(item => _PertenceAoCanal(item, "WHATSAPP")))
            }
        };
    }

    /// <summary>
    /// The resolver already returns uppercase text, so the case-insensitive comparison also accepts
    /// expected channels written in lowercase.
    /// </summary>
    private static bool _PertenceAoCanal(ResumoMensageriaItem item, string canalEsperado)
    {
        return string.Equals(_ResolverCanalResumo(item), canalEsperado, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A recorded channel is trimmed and uppercased first, so " email " resolves to "EMAIL". The
    /// event flags are used only when the recorded value is not one of the two known channels.
    /// </summary>
    private static string _ResolverCanalResumo(ResumoMensageriaItem item)
    {
        // Sem canal gravado no controle, o canal é deduzido das flags do evento.
        string canal = (item.Canal ?? string.Empty).Trim().ToUpperInvariant();
        if (canal == "EMAIL" || canal == "WHATSAPP")
        {
            return canal;
        }

        if (item.EventoEnviarWhatsapp && !item.EventoEnviarEmail)
        {
            return "WHATSAPP";
        }

        if (item.EventoEnviarEmail && !item.EventoEnviarWhatsapp)
        {
            return "EMAIL";
        }

        // When both flags are set, or neither is, the channel is ambiguous. The item then counts
        // only in TotalMensagens and in no channel.
        return string.Empty;
    }

    /// <summary>
    /// Sent here means ENVIADO, ENTREGUE or LIDO together. A message that was already read
    /// therefore also counts as sent. A status matching none of the lists adds to Total only.
    /// </summary>
    private static ResumoCanalMensageriaOutput _MontarResumoGeral(IEnumerable<ResumoMensageriaItem> itens)
    {
        List<ResumoMensageriaItem> itensLista = itens.ToList();

        int total = itensLista.Count;
        int quantidadeEnviado = itensLista.Count(item =>
        {
            string status = MensageriaControleUtils.NormalizarStatusBanco(item.Status);
            return status == "ENVIADO"
                || status == "ENTREGUE"
                || status == "LIDO";
        });
        int quantidadeErro = itensLista.Count(item => MensageriaControleUtils.StatusEhErro(item.Status));
        int quantidadePendente = itensLista.Count(item =>
        {
            string status = MensageriaControleUtils.NormalizarStatusBanco(item.Status);
            return status == "EM_FILA"
                || status == "ENFILEIRADO"
                || status == "REPROCESSAR";
        });
        int quantidadeCancelado = itensLista.Count(item => MensageriaControleUtils.NormalizarStatusBanco(item.Status) == "CANCELADO");

        return new ResumoCanalMensageriaOutput
        {
            Total = total,
            QuantidadeEnviado = quantidadeEnviado,
            QuantidadeErro = quantidadeErro,
            QuantidadePendente = quantidadePendente,
            QuantidadeCancelado = quantidadeCancelado,
            PercentualEnviado = _CalcularPercentual(quantidadeEnviado, total),
            PercentualErro = _CalcularPercentual(quantidadeErro, total),
            PercentualPendente = _CalcularPercentual(quantidadePendente, total),
            PercentualCancelado = _CalcularPercentual(quantidadeCancelado, total),
            TempoMedioEnvioMinutos = _CalcularTempoMedio(
                itensLista
                    .Where(item => item.EnviadoEm is not null)
                    .Select(item => (item.EnviadoEm!.Value - item.CriadoEm)))
        };
    }

    /// <summary>
    /// Unlike the general builder, each delivery stage is counted on its own here. A LIDO message
    /// adds to QuantidadeLido but not to QuantidadeEnviado.
    /// </summary>
    private static ResumoCanalMensageriaOutput _MontarResumoWhatsapp(IEnumerable<ResumoMensageriaItem> itens)
    {
        List<ResumoMensageriaItem> itensLista = itens.ToList();

        int total = itensLista.Count;
        int quantidadeEnviado = itensLista.Count(item => MensageriaControleUtils.NormalizarStatusBanco(item.Status) == "ENVIADO");
        int quantidadeEntregue = itensLista.Count(item => MensageriaControleUtils.NormalizarStatusBanco(item.Status) == "ENTREGUE");
        int quantidadeLido = itensLista.Count(item => MensageriaControleUtils.NormalizarStatusBanco(item.Status) == "LIDO");
        int quantidadeErro = itensLista.Count(item => MensageriaControleUtils.StatusEhErro(item.Status));
        int quantidadePendente = itensLista.Count(item =>
        {
            string status = MensageriaControleUtils.NormalizarStatusBanco(item.Status);
            return status == "EM_FILA"
                || status == "ENFILEIRADO"
                || status == "REPROCESSAR";
        });
        int quantidadeCancelado = itensLista.Count(item => MensageriaControleUtils.NormalizarStatusBanco(item.Status) == "CANCELADO");

        return new ResumoCanalMensageriaOutput
        {
            Total = total,
            QuantidadeEnviado = quantidadeEnviado,
            QuantidadeEntregue = quantidadeEntregue,
            QuantidadeLido = quantidadeLido,
            QuantidadeErro = quantidadeErro,
            QuantidadePendente = quantidadePendente,
            QuantidadeCancelado = quantidadeCancelado,
            PercentualEnviado = _CalcularPercentual(quantidadeEnviado, total),
            PercentualEntregue = _CalcularPercentual(quantidadeEntregue, total),
            PercentualLido = _CalcularPercentual(quantidadeLido, total),
            PercentualErro = _CalcularPercentual(quantidadeErro, total),
            PercentualPendente = _CalcularPercentual(quantidadePendente, total),
            PercentualCancelado = _CalcularPercentual(quantidadeCancelado, total),
            TempoMedioEnvioMinutos = _CalcularTempoMedio(
                itensLista
                    .Where(item => item.EnviadoEm is not null)
                    .Select(item => (item.EnviadoEm!.Value - item.CriadoEm))),
            TempoMedioEntregaMinutos = _CalcularTempoMedio(
                itensLista
                    .Where(item => item.EntregueEm is not null)
                    .Select(item => (item.EntregueEm!.Value - item.CriadoEm)))
        };
    }

    /// <summary>
    /// A zero total returns 0 instead of dividing by zero. Otherwise 2 of 3 gives 66.666..., which
    /// is rounded to 66.67.
    /// </summary>
    private static decimal _CalcularPercentual(int quantidade, int total)
    {
        if (total <= 0)
        {
            return 0M;
        }

        return Math.Round((decimal)quantidade * 100M / total, 2);
    }

    private static decimal _CalcularTempoMedio(IEnumerable<TimeSpan> diferencas)
    {
        List<TimeSpan> diferencasLista = diferencas.ToList();
        // An empty list returns 0 because Average throws on an empty sequence.
        if (!diferencasLista.Any())
        {
            return 0M;
        }

        // TotalMinutes is a double, so the average is cast to decimal before rounding to two
        // places.
        return Math.Round((decimal)diferencasLista.Average(item => item.TotalMinutes), 2);
    }

    /// <summary>
    /// Flattened row of the join. The two event flags default to false when no event matched.
    /// </summary>
    private class ResumoMensageriaItem
    {
        public string? Canal { get; set; }
        public string? Status { get; set; }
        public DateTime CriadoEm { get; set; }
        public DateTime? EnviadoEm { get; set; }
        public DateTime? EntregueEm { get; set; }
        public bool EventoEnviarEmail { get; set; }
        public bool EventoEnviarWhatsapp { get; set; }
    }
}

/// <summary>
/// The three summaries are filled together on success: overall, email and WhatsApp.
/// </summary>
public class ResumoMensageriaOutput
{
    public ResumoCanalMensageriaOutput? TotalMensagens { get; set; }
    public ResumoCanalMensageriaOutput? TotalEmail { get; set; }
    public ResumoCanalMensageriaOutput? TotalWhatsapp { get; set; }
}

/// <summary>
/// The same shape serves both builders. Fields a builder does not set keep their default of zero.
/// </summary>
public class ResumoCanalMensageriaOutput
{
    public int Total { get; set; }
    public int QuantidadeEnviado { get; set; }
    public int QuantidadeEntregue { get; set; }
    public int QuantidadeLido { get; set; }
    public int QuantidadeErro { get; set; }
    public int QuantidadePendente { get; set; }
    public int QuantidadeCancelado { get; set; }
    public decimal PercentualEnviado { get; set; }
    public decimal PercentualEntregue { get; set; }
    public decimal PercentualLido { get; set; }
    public decimal PercentualErro { get; set; }
    public decimal PercentualPendente { get; set; }
    public decimal PercentualCancelado { get; set; }
    public decimal TempoMedioEnvioMinutos { get; set; }
    public decimal TempoMedioEntregaMinutos { get; set; }
}
