/*
 * Pairs a name string with a type string in a plain mutable class.
 */
namespace Enterprise.Fox.UseCases.Utils;

public class OutputPropriedade
{
	public string Nome { get; set; }
	public string Tipo { get; set; }
}
