/*
 * Declares the row shape returned when listing the accounts of a chart of accounts. Each row
 * carries the account's identifiers and name, its hierarchy mask and number, its main group and an
 * analytic flag.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Contabilidade;

/// <summary>
///     Classe para dispor o retorno de ListarContasContabeisPlanos
/// </summary>
public record ListarContasContabeisPlanoOutput
{
    public int    Oid { get; set; }
    public string Nome                   { get; set; }
    public string HierarquiaMascara      { get; set; }
    public string CodigoReduzido         { get; set; }
    public string HierarquiaNumero       { get; set; }
    public int    GrupoPrincipalOid      { get; set; }
    public string GrupoPrincipal         { get; set; }
    public bool   Analitica              { get; set; }
    /// <summary>
    /// Both period bounds are nullable, so a row may have no start or end.
    /// </summary>
    public DateTime? PeriodoInicial { get; set; }
    public DateTime? PeriodoFinal   { get; set; }
}
