/*
 * Carries one ledger account's data: identity, names and codes, analytical flag, validity period,
 * and the id plus label of its main group, parent account and chart of accounts.
 */
using System;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Contabilidade;

public record BuscarContaContabilOutput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string HierarquiaMascara { get; set; }
    public string CodigoReduzido { get; set; }
    public string HierarquiaNumero { get; set; }
    public int GrupoPrincipalOid { get; set; }
    public string GrupoPrincipal { get; set; }
    public bool Analitica { get; set; }
    /// <summary>
    /// Both period bounds are nullable, so either end of the account's validity range can be
    /// absent.
    /// </summary>
    public DateTime? PeriodoInicial { get; set; }
    public DateTime? PeriodoFinal { get; set; }
    public int ContaSuperiorOid { get; set; }
    public string ContaSuperiorNome { get; set; }
    public string ContaSuperiorHierarquiaMascara { get; set; }
    public string PlanoDeContas { get; set; }
    public int PlanoDeContasOid { get; set; }
}
