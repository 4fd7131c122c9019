using Enterprise.Models;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// Result of registering or updating an address; carries the stored Endereco entity.
    /// </summary>
    public record CadastrarAtualizarEnderecoETLOutput
    {
        public Endereco Endereco { get; set; }
    }
}
