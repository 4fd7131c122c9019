/*
 * Carries the filters for the associated-client listing; the page number, page size and query
 * timestamp are read only by the paged path.
 */
using System;

namespace Enterprise.UseCases.Pessoa;

public record ListarClientesAssociadosInput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string RazaoSocial { get; set; }
    public string CpfCnpj { get; set; }
    public string InscricaoEstadual { get; set; }
    public int? NumeroPagina { get; set; }
    public int? TamanhoPagina { get; set; }
    public DateTime? DataHoraConsulta { get; set; }

}
