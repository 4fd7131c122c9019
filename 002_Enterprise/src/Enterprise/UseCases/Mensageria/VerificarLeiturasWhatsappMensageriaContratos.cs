/*
 * Data shapes for checking the WhatsApp read and delivery status of messaging controls. The input
 * has an optional lookback and record limit; the output has the values used, the date window,
 * per-outcome counters and per-message results. The request identifies one message and its session
 * and carries a database context.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Mensageria;

public class VerificarLeiturasWhatsappMensageriaInput
{
    /// <summary>
    /// Quantos dias para trás consultar (padrão 7).
    /// </summary>
    public int? DiasParaConsultar { get; set; }

    /// <summary>
    /// Máximo de controles consultados (padrão 500).
    /// </summary>
    public int? LimiteRegistros { get; set; }
}

public class VerificarLeiturasWhatsappMensageriaOutput
{
    /// <summary>
    /// Non-nullable here, unlike the input, so the output always carries a number for the lookback
    /// and the limit.
    /// </summary>
    public int DiasParaConsultar { get; set; }
    public int LimiteRegistros { get; set; }
    public DateTime DataInicialConsulta { get; set; }
    public DateTime DataFinalConsulta { get; set; }
    public int TotalEncontrados { get; set; }
    public int ItensProcessados { get; set; }
    public int ItensLidos { get; set; }
    public int ItensEntregues { get; set; }
    public int ItensSemAlteracao { get; set; }
    public int ItensComErro { get; set; }
    /// <summary>
    /// No initializer, so this list is null until a caller assigns it.
    /// </summary>
    public List<VerificarLeituraWhatsappMensageriaItemOutput> Resultados { get; set; }
}

public class VerificarLeituraWhatsappMensageriaItemOutput
{
    public int IdControleMensageria { get; set; }
    public string IdMensagemWhatsapp { get; set; }
    public string StatusAnterior { get; set; }
    public string StatusAtual { get; set; }
    /// <summary>
    /// Nullable, so a message with no ack reported can be told apart from ack 0.
    /// </summary>
    public int? Ack { get; set; }
    public string DescricaoAck { get; set; }
    public bool Viewed { get; set; }
    public bool Lida { get; set; }
    public bool Entregue { get; set; }
    public bool Erro { get; set; }
    public string Mensagem { get; set; }
}

/// <summary>
/// Pedido de consulta do status de uma mensagem (pela sessão gravada ou pelo tipo/código da sessão).
/// </summary>
public class ConsultaStatusMensagemWhatsappRequest
{
    public int OidUsuario { get; set; }
    public string IdMensagemWhatsapp { get; set; }
    public string Sessao { get; set; }
    public string Codigo { get; set; }
    public string Tipo { get; set; }
    public EnterpriseDBContext DbContext { get; set; }
}
