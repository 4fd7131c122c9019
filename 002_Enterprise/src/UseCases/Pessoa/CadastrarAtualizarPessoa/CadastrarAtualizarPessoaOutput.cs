namespace Enterprise.UseCases.Pessoa;

using Enterprise.UseCases.Pessoa.Contratos;

public record CadastrarAtualizarPessoaOutput
{
    public PessoaOutput? Pessoa { get; set; }
}
