namespace DradeLia.Wpf.ViewModels;

/// <summary>O estado de uma linha da grade, que a tela usa para a cor.</summary>
public enum EstadoDaEtiqueta
{
    Normal,
    Imprimindo,
    Concluido,
    Falha,
    Pausada,
}
