namespace DradeLia.Wpf.Infra;

/// <summary>Resultado de uma operação do "iniciar com o Windows" (RN-30).</summary>
public sealed record ResultadoDoInicio(bool Sucesso, string Mensagem);
