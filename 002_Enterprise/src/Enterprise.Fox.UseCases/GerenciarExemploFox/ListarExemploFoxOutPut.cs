/*
 * Wraps a list of ExemploFoxOutPut rows in one result record.
 */
namespace Enterprise.Fox.UseCases.Utils;

public record ListarExemploFoxOutPut
{
	public List<ExemploFoxOutPut> Registros { get; set; }
}
