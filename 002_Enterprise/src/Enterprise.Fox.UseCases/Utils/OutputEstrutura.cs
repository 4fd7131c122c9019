/*
 * Holds one structure entry: an integer index, type and name strings, and an integer size.
 */
namespace Enterprise.Fox.UseCases.Utils
{
	public class OutputEstrutura
	{
		public int Indice { get; set; }
		public string Tipo { get; set; }
		public string Nome { get; set; }
		public int Tamanho { get; set; }
	}
}
