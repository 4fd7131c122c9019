/*
 * Output wrapping a list of option strings; the list is null until assigned.
 */
using System.Collections.Generic;

namespace Enterprise.Application.ContextoOferta.Inputs;

public record class ListaOpcoesOutput
{
    public List<string> Opcoes { get; set; } = default!;
}
