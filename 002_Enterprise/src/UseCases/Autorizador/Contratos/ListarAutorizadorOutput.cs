/*
 * Wrapper holding the ordered list of authorizers found by the listing.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Autorizador;

public record ListarAutorizadorOutput
{
  public List<AutorizadorOutput> listaAutorizadores { get; set; }
}
