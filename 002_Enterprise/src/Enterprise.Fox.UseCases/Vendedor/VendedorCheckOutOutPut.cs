/*
 * Defines the flat vendor row that the checkout listing fills, and a record that wraps a list of
 * those rows.
 */
namespace Enterprise.Fox.UseCases.Vendedor;

public record ListarVendedoresParaCheckOutFoxOutPut
{
	public List<VendedorCheckOutFoxOutPut> Registros { get; set; }
}

public record VendedorCheckOutFoxOutPut
{
	public string CodVend { get; set; }
	public string Nome { get; set; }
	public int Oid { get; set; }
	/// <summary>
	/// Marked nullable, but the listing stores a single space here instead of null.
	/// </summary>
	public string? Filial { get; set; }
	public string CodGer { get; set; }
	public int AreaVend { get; set; }
	public int RPessoa { get; set; }
}
