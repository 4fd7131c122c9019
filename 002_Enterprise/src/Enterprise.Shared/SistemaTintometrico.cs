/*
 * Tint system choices, each identified by an explicit, non-contiguous numeric code.
 */
namespace Enterprise
{
	public enum SistemaTintometrico
	{
		Coral = 31780,
		Lukscolor = 31781,
		SherwinWilliams = 31782,
		Suvinil = 31983,
		Dacar = 32265,
		Iquine = 37005,
		Renner = 37220,
		CiaCollor = 39155,
        Qualyvinil = 40989
	}
}
