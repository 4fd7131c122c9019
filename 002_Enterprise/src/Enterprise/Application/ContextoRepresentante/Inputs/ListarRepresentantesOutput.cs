/*
 * Output wrapping the list of representatives; the list is null until assigned.
 */
using System.Collections.Generic;

namespace Enterprise.Application.ContextoRepresentante.Inputs;

public record class ListarRepresentanteOutput
{
    public List<RepresentanteOutput> Representantes { get; set; } = default!;
}
