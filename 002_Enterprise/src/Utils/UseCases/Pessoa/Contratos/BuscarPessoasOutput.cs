/*
 * Holds the people a successful search returns, already mapped to PessoaOutput.
 */
using System.Text.Json.Serialization;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa
{
  public record BuscarPessoasOutput
  {
    public List<PessoaOutput> Pessoas { get; set; }
  }
}
