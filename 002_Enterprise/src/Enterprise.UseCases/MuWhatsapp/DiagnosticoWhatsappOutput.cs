/*
 * Shapes the JSON body of the WhatsApp diagnostic: when it was collected, the ERP side, the
 * MuWhatsapp API side, telemetry and the last reading. Properties marked NullValueHandling.Include
 * are always written by Newtonsoft.Json, as null when unset, even if the serializer settings drop
 * nulls. This keeps the response shape fixed.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp;

/// <summary>
/// Diagnóstico do WhatsApp (GET api/Whatsapp/diagnostico): lado ERP, MuWhatsapp Api e telemetria.
/// </summary>
public class DiagnosticoWhatsappOutput
{
    public DateTime coletadoEm { get; set; }
    public DiagnosticoErpOutput erpo { get; set; }
    public DiagnosticoMuWhatsappOutput muWhatsapp { get; set; }
    public Telemetria.DiagnosticoTelemetriaWhatsappOutput telemetria { get; set; }
    /// <summary>
    /// Stays in the JSON as null when there is no last reading, instead of the key disappearing.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public UltimaLeituraDiagnosticoWhatsappOutput ultimaLeitura { get; set; }
}

public class DiagnosticoErpOutput
{
    public bool whatsappPorFilialAtivo { get; set; }
    /// <summary>
    /// String keys with int values, serialized as a JSON object.
    /// </summary>
    public Dictionary<string, int> configuradas { get; set; }
}

public class DiagnosticoMuWhatsappOutput
{
    public bool respondeu { get; set; }
    /// <summary>
    /// Same rule as in the outer class: erro, versao, container, sessoes and orfaos always appear,
    /// as null when unset.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string erro { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public string versao { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public DiagnosticoContainerMuWhatsappOutput container { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public List<SessaoDiagnosticoWhatsappOutput> sessoes { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public OrfaosMuWhatsappOutput orfaos { get; set; }
}
