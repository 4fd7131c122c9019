/*
 * Extra branch data: an optional address and an optional list of phone numbers.
 */
using Enterprise.Models;
using Newtonsoft.Json;

namespace Enterprise.UseCases.Filial
{
    public record OutrosDadosFilialOutput
    {
        public EnderecoFilialOutput? Endereco { get; set; }
        public List<string>? Telefones { get; set; }
    }
}
