/*
 * Wraps the resulting PessoaOutput, which may be null.
 */
using Enterprise.UseCases.Pessoa.Contratos;
namespace Enterprise.UseCases.Pessoa;


public record CadastrarAtualizarPessoaOutput
{
    public PessoaOutput? Pessoa { get; set; }
}
