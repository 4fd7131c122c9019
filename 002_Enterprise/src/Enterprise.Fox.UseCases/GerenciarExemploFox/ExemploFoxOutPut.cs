/*
 * Defines a flat, mutable record for one example row; only Cid and Preco can be null.
 */
namespace Enterprise.Fox.UseCases.Utils;

public record ExemploFoxOutPut
{
	public int Oid { get; set; }
	public int? Cid { get; set; }
	public int Tipo { get; set; }
	public string Nome { get; set; }
	public DateTime Data { get; set; }
	public bool Logico { get; set; }
	public double? Preco { get; set; }
}
