/*
 * Shapes read from the legacy filial listing. A Filial holds a code, name, phone and two
 * addresses, and each address nests a city and its state abbreviation.
 */
namespace Enterprise.UseCases.Produto
{
    public record Filial
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public Endereco EnderecoComercial { get; set; }
        public Endereco Endereco { get; set; }
        public string Telefone { get; set; }
    }

    public class Cidade
    {
        public string Nome { get; set; }
        public Estado Estado { get; set; }
    }

    public class Estado
    {
        public string Sigla { get; set; }
    }

    public class Endereco
    {
        public Cidade Cidade { get; set; }
        public string Numero { get; set; }
        public string Logradouro { get; set; }
    }
}
