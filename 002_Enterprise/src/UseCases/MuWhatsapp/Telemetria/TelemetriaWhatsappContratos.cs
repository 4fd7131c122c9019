using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

/// <summary>
/// Metadados de UMA mensagem WhatsApp enviada por qualquer sessao.
/// Nao contem o payload da mensagem (apenas tamanhos, destinatarios e identificadores).
/// </summary>
public class MensagemWhatsappTelemetria
{
    /// <summary>
    /// An unset (default) ObjectId is left out of the serialized document rather than written as an
    /// empty id.
    /// </summary>
    [BsonId]
    [BsonIgnoreIfDefault]
    public ObjectId id { get; set; }

    /// <summary>
    /// New documents are written with schema version 1 unless it is set explicitly.
    /// </summary>
    public int schemaVersion { get; set; } = 1;
    public string sessao { get; set; }
    public string tipoSessao { get; set; }
    public string remetente { get; set; }
    public string destinatario { get; set; }
    public string tipoMensagem { get; set; }
    /// <summary>
    /// For text this is a character count; for files it is the estimated decoded byte count.
    /// </summary>
    public long tamanho { get; set; }
    public string origem { get; set; }
    public string documento { get; set; }
    public string evento { get; set; }
    public string messageId { get; set; }
    public string resultado { get; set; }
    public string erro { get; set; }
    /// <summary>
    /// The builder always fills this with UTC time.
    /// </summary>
    public DateTime criadoEm { get; set; }
}

/// <summary>
/// Resumo do ultimo envio e o consumo do mes corrente de uma sessao.
/// </summary>
public class ResumoTelemetriaSessaoWhatsapp
{
    public DateTime? ultimoEnvioAt { get; set; }
    public int enviosNoMes { get; set; }
}

/// <summary>
/// Ultima mensagem enviada de uma sessao.
/// </summary>
public class MensagemWhatsappHistoricoOutput
{
    public string sessao { get; set; }
    public string tipoSessao { get; set; }
    public string destinatario { get; set; }
    public DateTime ocorridoEm { get; set; }
}

/// <summary>
/// Retrato operacional da telemetria do wrapper, usado pelo endpoint de diagnostico.
/// </summary>
public class DiagnosticoTelemetriaWhatsappOutput
{
    public bool habilitada { get; set; }
    public bool coletando { get; set; }
    public bool circuitoAberto { get; set; }
    public DateTime? circuitoAbertoAte { get; set; }
    public int tamanhoFila { get; set; }
    public int limiteFila { get; set; }
    public int ttlDias { get; set; }

    /// <summary>
    /// Message counters; each discarded message is counted under exactly one of the descartadosPor*
    /// reasons.
    /// </summary>
    public long recebidos { get; set; }
    public long enfileirados { get; set; }
    public long gravados { get; set; }
    public long descartadosPorConfig { get; set; }
    public long descartadosPorFila { get; set; }
    public long descartadosPorCircuito { get; set; }
    public long descartadosPorFalhaGravacao { get; set; }

    /// <summary>
    /// These count sessions compared on last-sent time and how many of them disagreed.
    /// </summary>
    public int sessoesComparadasLastSentAt { get; set; }
    public int divergenciasLastSentAt { get; set; }

    public string ultimoErro { get; set; }
}
