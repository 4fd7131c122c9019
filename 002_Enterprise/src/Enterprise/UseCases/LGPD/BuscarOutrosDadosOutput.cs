/*
 * Holds one found item: Tipo labels the kind, Valor the text.
 */
namespace Enterprise.UseCases.LGPD
{
	public class BuscarOutrosDadosOutput
	{
		public string Tipo { get; set; }
		public string Valor { get; set; }
	}
}
