using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Enterprise.UseCases.ETL.Contratos;

/// <summary>
/// Contrato de entrada da carga ETL de pessoa (POST /api/ETL/pessoa). Descrito em ObterContratoEntradaETL._GerarContratoPessoa.
/// </summary>
public record CadastrarPessoaETLInput
{
    public string? Codigo { get; set; }
    public string? Nome { get; set; }
    /// <summary>
    /// Razão social (obrigatória para pessoa jurídica).
    /// </summary>
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }
    /// <summary>
    /// PF ou PJ.
    /// </summary>
    public string? TipoPessoa { get; set; }
    public string? InscricaoEstadual { get; set; }
    public string? InscricaoSuframa { get; set; }
    public bool? Contribuinte { get; set; }
    public DateTime? DataNascimento { get; set; }
    public int? OidEndereComercial { get; set; }
    public string? Telefone { get; set; }
    public string? Celular { get; set; }
    public string? Email { get; set; }
    public int? UsuarioOid { get; set; }
    /// <summary>
    /// OIDs únicos consumidos na ordem de criação do caso de uso.
    /// </summary>
    public ImmutableList<int>? ListaOids { get; set; }
    public List<int>? Classificacoes { get; set; }
    public ImmutableList<PessoaEnderecoETL>? Enderecos { get; set; }
}

/// <summary>
/// Endereço de uma pessoa na carga ETL (subcontrato "PessoaEnderecoETL").
/// </summary>
public record PessoaEnderecoETL
{
    public int CidadeOid { get; set; }
    public string? Bairro { get; set; }
    public string? Complemento { get; set; }
    public string? Numero { get; set; }
    public string? Cep { get; set; }
    public string? Rua { get; set; }
    public string? Referencia { get; set; }
    public string? Uf { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
    public int[]? CategoriasOids { get; set; }
    /// <summary>
    /// Preenchido pelo controller com o usuário validado do contrato da pessoa.
    /// </summary>
    public int UsuarioOid { get; set; }
}
