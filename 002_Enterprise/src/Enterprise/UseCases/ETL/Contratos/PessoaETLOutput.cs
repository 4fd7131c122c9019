/*
 * Output record for a person written by the ETL load, holding identification, tax and contact
 * data, plus that person's addresses and classifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Enterprise.UseCases.ETL.Contratos;

/// <summary>
/// Pessoa gravada pela carga ETL (montada por ConversorPessoaETLOutput).
/// </summary>
public record PessoaETLOutput
{
    public int Oid { get; set; }
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public string RazaoSocial { get; set; }
    public string CpfCnpj { get; set; }
    public string InscricaoEstadual { get; set; }
    public string InscricaoSuframa { get; set; }
    /// <summary>
    /// Not nullable here, while the input contract accepts a missing value.
    /// </summary>
    public bool Contribuinte { get; set; }
    public DateTime? DataNascimento { get; set; }
    public string Telefone { get; set; }
    public string Celular { get; set; }
    public string Email { get; set; }
    public ImmutableList<EnderecoETLOutput> Enderecos { get; set; }
    /// <summary>
    /// Holds nullable ints, unlike the input's Classificacoes, which is a List&lt;int&gt;.
    /// </summary>
    public List<int?> Classificacoes { get; set; }
}
