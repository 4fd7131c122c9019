using Enterprise.Models;

namespace Enterprise.UseCases.ETL
{
    public record CadastrarAtualizarEnderecoETLOutput
    {
        public Endereco Endereco { get; set; }
    }
}
