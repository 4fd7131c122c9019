/*
 * Carries the person-search filters; a null or empty value leaves its filter off, except Oid,
 * where 7 or less means all oids above 7.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Pessoa
{
  public record BuscarPessoasInput
  {
    public int Oid { get; set; }
    public string? Nome { get; set; }
    public string? RazaoSocial { get; set; }
    public string? CpfCnpj { get; set; }
    public string? TipoPessoa { get; set; }
    public List<int>? Classificacoes { get; set; }
    public int? UsuarioOid { get; set; }
    public bool? SomenteDadosBasicos { get; set; }
    public string? Celular { get; set; }
    public bool? IncluirDadosVendedoresVinculados { get; set; } 
  }
}
