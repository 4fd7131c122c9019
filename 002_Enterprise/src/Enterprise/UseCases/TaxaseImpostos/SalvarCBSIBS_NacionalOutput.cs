/*
 * Carries one saved national CBS/IBS rate record back to the caller: the CBS, state IBS and
 * municipal IBS percentages, its validity window, and when and by whom it was last updated.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.LogOperacao;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Diagnostics.Contracts;

namespace Enterprise.UseCases.TaxaseImpostos;
public record SalvarCBSIBS_NacionalOutput : IEquatable<SalvarCBSIBS_NacionalOutput>
{
    public int Id { get; set; }
    public decimal PercentualCBS { get; set; }
    public decimal PercentualIBSEstadual { get; set; }
    public decimal PercentualIBSMunicipal { get; set; }
    public DateTime DataInicioVigencia { get; set; }
    public DateTime DataFimVigencia { get; set; }
    /// <summary>
    /// The audit fields are nullable, and the updater is given both as an Oid and as a name.
    /// </summary>
    public DateTime? AtualizadoEm { get; set; }
    public int? AtualizadoPorOid { get; set; }
    public string? AtualizadoPorNome { get; set; }
}
