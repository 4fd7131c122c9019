/*
 * Offer-discount flag as two explicit int codes, one without an offer and one with.
 */
namespace Enterprise
{
	public enum DadoAdicionalDescontoOferta : int
	{
		SemOFerta = 29662,
		ComOferta = 29663,
	}
}
