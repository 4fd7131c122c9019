/*
 * Carries the data for registering or updating a person: identification, tax data, contacts and
 * the user oid, plus immutable lists of classification ints and nested address inputs. Every
 * member is nullable, so any of them may be left unset.
 */
namespace Enterprise.UseCases.Pessoa;

using System;
using System.Collections.Immutable;
using Enterprise.DB;
using Enterprise.UseCases.Endereco;

public record CadastrarAtualizarPessoaInput
{
    public int? Oid { get; set; }
    public string? Codigo { get; set; }
    public string? Nome { get; set; }
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }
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
    public ImmutableList<int>? Classificacoes { get; set; }
    public ImmutableList<CadastrarAtualizarEnderecoInput>? Enderecos { get; set; }
}
