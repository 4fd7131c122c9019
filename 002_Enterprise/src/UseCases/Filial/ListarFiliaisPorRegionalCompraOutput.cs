/*
 * Result of the regional listing, with one item per matching FILIALCAD row.
 */
namespace Enterprise.UseCases.Filial;

using System.Collections.Generic;
public record ListarFiliaisPorRegionalCompraOutput
{
    public List<FilialPorRegionalCompraOutPut> Filiais { get; set; }
}

public record FilialPorRegionalCompraOutPut
{
    /// <summary>
    /// This is null when the row's FILIAL column is NULL.
    /// </summary>
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public int Oid { get; set; }

}
