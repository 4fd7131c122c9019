using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Pessoa.Contratos;

/// <summary>
/// Dados para o cadastro de uma pessoa (POST /api/pessoas/cadastrar).
/// Endereços e comunicações são cadastrados pelas sub-APIs próprias.
/// </summary>
public record CadastrarPessoaInput
{
    public string? Codigo { get; set; }
    public string? Nome { get; set; }
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }

    /// <summary>"PF" ou "PJ".</summary>
    public string? TipoPessoa { get; set; }
    public string? InscricaoEstadual { get; set; }
    public string? InscricaoSuframa { get; set; }
    public bool? Contribuinte { get; set; }
    public DateTime? DataNascimento { get; set; }
    public List<int>? Classificacoes { get; set; }

    /// <summary>Preenchido pelo controller com o usuário do token.</summary>
    public int UsuarioOid { get; set; }
}
