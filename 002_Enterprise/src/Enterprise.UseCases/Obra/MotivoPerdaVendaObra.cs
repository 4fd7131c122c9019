/*
 * Links a string codigoMotivoPerdaVenda to a list of int idsFaseObra; neither is checked.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra;
public record MotivoPerdaVendaObra
{
    public string codigoMotivoPerdaVenda { get; set; }
    public IList<int> idsFaseObra { get; set; }
}
