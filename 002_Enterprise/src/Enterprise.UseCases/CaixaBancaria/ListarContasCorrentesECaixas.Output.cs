/*
 * Holds one row of a listing of checking accounts and cash boxes, with each row's type and the
 * agency, bank and parent cash box it may point to.
 */
using Enterprise.DB;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;

using GalraRo.Core;

using Npgsql;

using NPOI.SS.Formula.Functions;

namespace Enterprise.UseCases.CaixaBancaria;

public record ListarContasCorrentesECaixasOutput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string Codigo { get; set; }
    public string Tipo { get; set; }
    public string AgenciaNome { get; set; }
    public string AgenciaCodigo { get; set; }
    public string BancoNome { get; set; }
    public string BancoCodigo { get; set; }
    /// <summary>
    /// These Oids are nullable, so a row can have no agency, bank or parent cash box.
    /// </summary>
    public int? AgenciaOid { get; set; }
    public int? BancoOid { get; set; }
    public int? CaixaSuperiorOid { get; set; }
    public string CaixaSuperiorNome { get; set; }
}
