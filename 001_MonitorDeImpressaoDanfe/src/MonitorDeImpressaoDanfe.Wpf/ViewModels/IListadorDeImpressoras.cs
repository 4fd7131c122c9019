namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// As impressoras que este usuário vê nesta estação. Interface porque
/// o ViewModel não enumera nada: quem sabe é o Windows, e o teste não
/// pode depender de qual impressora está instalada na máquina dele.
/// </summary>
public interface IListadorDeImpressoras
{
    /// <summary>
    /// The config screen copies this result into its own list, so returning a shared list is fine.
    /// </summary>
    IReadOnlyList<string> Listar();

    /// <summary>
    /// A impressora que o Windows chama de PADRÃO. Vem por abstração pelo
    /// mesmo motivo de Listar: o ViewModel não enumera sistema nenhum, e o
    /// teste não pode depender de qual impressora está instalada na máquina.
    /// </summary>
    string? ObterPadrao() => null;
}
