/*
 * Data shapes for WhatsApp diagnostics: per-session status, idle time and memory figures,
 * container memory readings, orphan-process counts, and summary counts from a last reading. The
 * classes suffixed Raw, with the container and orphan classes they reference, nest into one tree
 * under DiagnosticoMuWhatsappRaw. SessaoDiagnosticoWhatsappOutput adds entity code, name and
 * number to the per-session fields. No behaviour lives here beyond Newtonsoft attributes and list
 * defaults.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp;

public class SessaoDiagnosticoWhatsappOutput
{
    public string sessao { get; set; }
    public string tipoSessao { get; set; }
    /// <summary>
    /// With NullValueHandling.Include, Newtonsoft writes this property as an explicit null even
    /// when serializer settings ignore nulls, so consumers always see the key; properties without
    /// the attribute follow the serializer's global setting.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string codigo { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string nomeEntidade { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string numero { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string numeroWhatsappSessao { get; set; }
    public string status { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public DateTime? lastSentAt { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public long? idleSeconds { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public long? pssBytes { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public int? enviosNoMes { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string motivoEncerramento { get; set; }
    /// <summary>
    /// A non-nullable bool, so it defaults to false when never set and is always present in output.
    /// </summary>
    public bool preservada { get; set; }
}

public class UltimaLeituraDiagnosticoWhatsappOutput
{
    public DateTime coletadoEm { get; set; }
    public int sessoesAtivas { get; set; }
    public int orfaos { get; set; }
}

public class DiagnosticoMuWhatsappRaw
{
    public long? uptimeSeconds { get; set; }
    public string version { get; set; }
    public string versao { get; set; }
    public DiagnosticoContainerMuWhatsappOutput container { get; set; }
    /// <summary>
    /// Starts as an empty list, so an instance built without session data can be enumerated without
    /// a null check.
    /// </summary>
    public List<SessaoDiagnosticoMuWhatsappRaw> sessions { get; set; } = [];
    public OrfaosMuWhatsappOutput orphans { get; set; }
}

public class DiagnosticoContainerMuWhatsappOutput
{
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public long? memoryCurrentBytes { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public long? memoryMaxBytes { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public long? memorySwapCurrentBytes { get; set; }
}

public class SessaoDiagnosticoMuWhatsappRaw
{
    public string session { get; set; }
    public string status { get; set; }
    public DateTime? lastSentAt { get; set; }
    public long? idleSeconds { get; set; }
    public int? processCount { get; set; }
    public long? pssBytes { get; set; }
}

public class OrfaosMuWhatsappOutput
{
    public int foraDoUserDataDir { get; set; }
    public int processCount { get; set; }
    public long pssBytes { get; set; }
    /// <summary>
    /// Also starts empty, for the same reason as sessions.
    /// </summary>
    public List<string> semToken { get; set; } = [];
}
