/*
 * Mutable record holding two parallel groups of settings, one suffixed ContaRec and one suffixed
 * ContaPag, each with a database host, name, user, password, emitente list, start dates,
 * LocalPortador Oid and Documento Oid.
 */
using System;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Enterprise.UseCases.InterCompany.Contratos;

public record ConfiguracaoInterCompanyInput
{
    public string HostBDContaRec { get; set; }
    public string NomeBDContaRec { get; set; }
    public string UsuarioBDContaRec { get; set; }
    public string SenhaBDContaRec { get; set; }

    public string HostBDContaPag { get; set; }
    public string NomeBDContaPag { get; set; }
    public string UsuarioBDContaPag { get; set; }
    public string SenhaBDContaPag { get; set; }

    /// <summary>
    /// The record keeps this list as one string and does not parse it, so its format is up to the
    /// code that reads it.
    /// </summary>
    public string ListaOidEmitenteContaPag { get; set; }

    public string ListaOidEmitenteContaRec { get; set; }

    /// <summary>
    /// Nullable, so a request that leaves these dates or Oids out leaves them null rather than at a
    /// default date or zero.
    /// </summary>
    public DateTime? EmissaoInicialContaPag { get; set; }
    public DateTime? VencimentoInicialContaPag { get; set; }

    public DateTime? EmissaoInicialContaRec { get; set; }
    public DateTime? VencimentoInicialContaRec { get; set; }

    public int? LocalPortadorContaPagOid { get; set; }

    public int? LocalPortadorContaRecOid { get; set; }

    public int? DocumentoContaPagOid { get; set; }

    public int? DocumentoContaRecOid { get; set; }

    /// <summary>
    /// Operacao and ValidacaoParaGravar carry JsonIgnore, so System.Text.Json neither writes nor
    /// reads them, and they stay null and false unless code sets them.
    /// </summary>
    [JsonIgnore]
    public Operacao? Operacao { get; set; }
    [JsonIgnore]
    public bool ValidacaoParaGravar { get; set; }
}
