/*
 * Holds the number of branches with the item active.
 */
namespace Enterprise.UseCases.Filial;

public record QuantidadeFiliaisDadoAdicionalOutPut
{
    public int Quantidade { get; set; }
}
