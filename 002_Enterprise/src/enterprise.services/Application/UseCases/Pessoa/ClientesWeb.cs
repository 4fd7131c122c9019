/*
 * Declares plain records: a filter carrying client, segment, code, name, identifier and
 * periodicity, and an output that wraps a list of clients, each with code, name, Oid and
 * identifier.
 */
using Enterprise;
using Enterprise.DB;
using Enterprise.Exceptions;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Generic;

namespace Enterprise.UseCases.Pessoa;

public record ClientesWebInput
{
    public int ClienteOid { get; set; }
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public string Identificador { get; set; }
    public string Periodicidade { get; set; }
    public int SegmentoOid { get; set; }
}


public record ListarClientesOutPut
{
    public List<ClienteOutput> Clientes { get; set; }
}

public record ClienteOutput
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public int Oid { get; set; }
    public string Identificador { get; set; }
}
