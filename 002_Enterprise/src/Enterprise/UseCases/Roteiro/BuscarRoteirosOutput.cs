/*
 * Wraps the list of RoteiroOutput entries that a route search returns.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Roteiro
{
	public record BuscarRoteirosOutput
	{
		public List<RoteiroOutput> Roteiros { get; set; }
	}
}
