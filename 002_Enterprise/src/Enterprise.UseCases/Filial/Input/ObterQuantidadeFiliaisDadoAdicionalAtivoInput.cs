/*
 * Identifies the additional-data definition whose active branches are counted.
 */
namespace Enterprise.UseCases.Filial;

public record ObterQuantidadeFiliaisDadoAdicionalAtivoInput
{
    public int ItemOid { get; set; }
}
