using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Pessoa.Contratos;

/// <summary>
/// Dados para a edição de uma pessoa (PATCH /api/pessoas/{oid}).
/// Campos nulos mantêm o valor gravado.
/// </summary>
public record EditarPessoaInput
{
    /// <summary>Preenchido pelo controller com o oid da rota.</summary>
    public int Oid { get; set; }
    public string? Codigo { get; set; }
    public string? Nome { get; set; }
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }
    public string? InscricaoEstadual { get; set; }
    public string? InscricaoSuframa { get; set; }
    public bool? Contribuinte { get; set; }
    public DateTime? DataNascimento { get; set; }

    /// <summary>Quando informada, substitui as classificações da pessoa.</summary>
    public List<int>? Classificacoes { get; set; }

    /// <summary>Preenchido pelo controller com o usuário do token.</summary>
    public int UsuarioOid { get; set; }
}
