using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Vendedor;

namespace Enterprise.UseCases.Pessoa.Contratos;

/// <summary>
/// Pessoa (cliente, fornecedor...) devolvida pelos casos de uso de pessoa
/// (montada por ConversorPessoaOutput).
/// </summary>
public record PessoaOutput
{
    public int Oid { get; set; }
    public string? Codigo { get; set; }
    public string? Nome { get; set; }
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }
    public string? InscricaoEstadual { get; set; }
    public string? InscricaoSuframa { get; set; }
    public bool Contribuinte { get; set; }
    public DateTime? DataNascimento { get; set; }
    public string? Telefone { get; set; }
    public string? Celular { get; set; }
    public string? Email { get; set; }

    /// <summary>Oids das comunicações da pessoa.</summary>
    public List<int>? Comunicacoes { get; set; }
    public ImmutableList<EnderecoOutput>? Enderecos { get; set; }

    /// <summary>Oids das categorias em que a pessoa está classificada.</summary>
    public List<int?>? Classificacoes { get; set; }

    /// <summary>Vendedores vinculados (preenchido quando IncluirDadosVendedoresVinculados).</summary>
    public List<VendedorOutput>? Vendedores { get; set; }
}
