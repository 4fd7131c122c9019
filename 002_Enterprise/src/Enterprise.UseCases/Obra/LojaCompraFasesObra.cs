/*
 * Links one idLojaCompra to a list of int idsFaseObra, which may be null.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra;
public record LojaCompraFasesObra
{
    public int idLojaCompra { get; set; }
    public IList<int> idsFaseObra { get; set; }
}
