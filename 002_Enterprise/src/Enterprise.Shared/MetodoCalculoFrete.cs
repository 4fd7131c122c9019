/*
 * Freight calculation method; each StringValue holds the integer as a string plus a label, for
 * example "2" and "Por Cubagem" for 2.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
	public enum MetodoCalculoFrete
	{
		[StringValue("1", "Por Peso")]
		PorPeso = 1,

		[StringValue("2", "Por Cubagem")]
		PorCubagem = 2,

		[StringValue("0", "Não Informado")]
		NaoInformado = 0
	}
}
