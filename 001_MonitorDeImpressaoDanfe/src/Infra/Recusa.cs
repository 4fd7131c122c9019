namespace DradeLia.Wpf.Infra;

/// <summary>
/// Recusa do monitor: o texto mostrado, o código de saída, o motivo e se a resposta
/// sai com tempo limite.
/// </summary>
public sealed record Recusa(string Texto, int CodigoDeSaida, string Motivo, bool ComTempoLimite = false);
