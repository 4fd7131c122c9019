/*
 * NF-e purpose codes 1 to 6, so the default value 0 has no member.
 */
namespace Enterprise
{
	public enum FinalidadeNFe
	{
		NFeNormal = 1,
		NFeComplementar = 2,
		NFeAjuste = 3,
		NFeDevolucaoRetorno = 4,
		NotaCredito = 5,
		NotaDebito = 6
	}
}
