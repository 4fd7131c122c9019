namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso AtualizarPesquisa.
/// </summary>
public record AtualizarPesquisaOutput
{
    /// <summary>
    /// Se a atualização foi realizada com sucesso.
    /// </summary>
    public bool Atualizado { get; set; }
}
