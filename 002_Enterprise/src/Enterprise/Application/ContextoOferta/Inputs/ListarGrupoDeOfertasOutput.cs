/*
 * Output listing offer groups, each pairing an integer Oid with a name; the wrapper's list is null
 * until assigned.
 */
using System.Collections.Generic;

namespace Enterprise.Application.ContextoOferta.Inputs;

public record class ListarGrupoDeOfertasOutput
{
    public List<GrupoDeOfertasOutput> ListaGrupoDeOfertas { get; set; } = default!;
}

public record class GrupoDeOfertasOutput
{
    public int Oid { get; set; } = default!;
    public string Nome { get; set; } = default!;
}
