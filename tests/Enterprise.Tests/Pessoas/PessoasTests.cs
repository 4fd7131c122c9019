/*
 * Drives PessoasController and the person use cases against SQLite. DadosDeReferencia.NovoContexto
 * supplies a context with foreign-key checks off, plus helper rows for people and cities.
 * Controller calls return IActionResult; Erro unwraps a BadRequestObjectResult carrying an
 * ErroSistema, so each rejection test asserts on a fragment of its message. Cases that would go on
 * to the save step are checked through _ExecutarValidacoes directly. A rejected registration is
 * confirmed by counting rows through a second context.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Pessoa;
using Enterprise.UseCases.Pessoa.Contratos;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Tests.Pessoas;

/// <summary>
/// /api/Pessoas. O cadastro (pessoa, endereço, comunicação) gera o OID por GerarOid, que lê o parâmetro
/// GERAR_OID_METODO_REAPROVEITAMENTO por ExecutarSQL (SqlConnection, T-SQL): essa gravação só roda no SQL Server.
/// Aqui: a busca sobre linhas gravadas e as validações que vêm antes da gravação.
/// </summary>
[Collection("ambiente")]
public class PessoasTests
{
    /// <summary>
    /// Logged-in user 1, the same id NovoContexto uses by default.
    /// </summary>
    private static readonly UsuarioLogado Usuario = new() { OidUsuario = 1 };

    /// <summary>
    /// Each call gets a new controller over the given context and a new TransactionContext.
    /// </summary>
    private static PessoasController NovoController(EnterpriseDBContext db) => new(db, new TransactionContext());

    /// <summary>
    /// Fails the test unless the response is a 400 whose value is an ErroSistema, then returns that
    /// error's message.
    /// </summary>
    private static string Erro(IActionResult resposta)
        => Assert.IsType<ErroSistema>(Assert.IsType<BadRequestObjectResult>(resposta).Value).Mensagem;

    [Fact]
    public async Task BuscarPessoasPorNomeEPorOid()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        // Both CPFs are stored with punctuation. The duplicate case later submits the unformatted
        // 11144477735 and still gets "já cadastrado", so the comparison ignores formatting.
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");
        DadosDeReferencia.CriarPessoaFisica(db, 5002, "JOAO PEREIRA", "111.444.777-35");

        var porNome = Assert.IsType<OkObjectResult>(await NovoController(db).Buscar(new BuscarPessoasInput { Nome = "MARIA" }, Usuario));
        var porOid = Assert.IsType<OkObjectResult>(await NovoController(db).Get(5002, Usuario));

        // Searching for "MARIA" must match exactly one person, oid 5001.
        Assert.Equal(5001, Assert.Single((IEnumerable<PessoaOutput>)porNome.Value).Oid);
        Assert.Equal("JOAO PEREIRA", ((PessoaOutput)porOid.Value).Nome);
    }

    /// <summary>
    /// Each row fails one rule. An empty type is refused; "123" has the wrong length; 52998224700
    /// fails the CPF check digits; a letter makes the CPF invalid; a company with a valid CNPJ but
    /// no razão social is refused; 11144477735 is already stored.
    /// </summary>
    [Theory]
    [InlineData("", "52998224725", null, "É obrigatório informar o Tipo de Pessoa")]
    [InlineData("PF", "123", null, "número de caracteres inconsistente")]
    [InlineData("PF", "52998224700", null, "CPF [52998224700] inválido")]
    [InlineData("PF", "5299822472A", null, "CPF [5299822472A] inválido")]
    [InlineData("PJ", "11222333000181", null, "Razão Social deve ser informada")]
    [InlineData("PF", "11144477735", null, "já cadastrado")]
    public async Task CadastrarPessoaRecusaDadosInvalidosSemGravar(string tipo, string cpfCnpj, string razaoSocial, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        DadosDeReferencia.CriarPessoaFisica(db, 5002, "JOAO PEREIRA", "111.444.777-35");

        var resposta = await NovoController(db).Cadastrar(new CadastrarPessoaInput { TipoPessoa = tipo, Nome = "X", CpfCnpj = cpfCnpj, RazaoSocial = razaoSocial }, Usuario);

        Assert.Contains(mensagem, Erro(resposta));
        // A fresh context counts the rows in the database rather than entities tracked by db. One
        // row means only the seeded person exists.
        Assert.Equal(1, DadosDeReferencia.NovoContexto().Pessoas.Count());
    }

    [Fact]
    public void CadastroValidoPassaPelasValidacoes()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();

        // A formatted CNPJ with a razão social passes every validation rule. Only validation runs
        // here, so nothing is written.
        var validacao = new CadastrarPessoa()._ExecutarValidacoes(
            new CadastrarPessoaInput { TipoPessoa = "PJ", Nome = "LOJA X", RazaoSocial = "LOJA X LTDA", CpfCnpj = "11.222.333/0001-81" }, db);

        Assert.True(validacao.DadosValidos, validacao.Mensagem);
    }

    [Fact]
    public void EdicaoDePessoaFisicaComOMesmoCpfERazaoSocialVaziaPassaPelasValidacoes()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");

        // Editing 5001 with its own CPF, unformatted, must not count as a duplicate, and an empty
        // RazaoSocial is accepted for this person.
        var validacao = new EditarPessoa()._ExecutarValidacoes(
            new EditarPessoaInput { Oid = 5001, Nome = "MARIA DA SILVA SANTOS", RazaoSocial = "", CpfCnpj = "52998224725" }, db);

        Assert.True(validacao.DadosValidos, validacao.Mensagem);
    }

    /// <summary>
    /// City 9001 and person 5001 exist; 4242 and 7777 do not. Each row breaks exactly one of three
    /// requirements: a user id other than 0, an existing person, an existing city.
    /// </summary>
    [Theory]
    [InlineData(0, 9001, 1, "Não foi possível obter o OidUsuario")]
    [InlineData(1, 9001, 7777, "Pessoa de oid 7777 não encontrada")]
    [InlineData(1, 4242, 5001, "Cidade não encontrada para o Oid de Cidade informado [4242]")]
    public async Task EnderecoDaPessoaExigeUsuarioPessoaECidade(int oidUsuario, int cidadeOid, int oidPessoa, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        DadosDeReferencia.CriarCidade(db, 9001, "CURITIBA");
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");

        var resposta = await NovoController(db).CadastrarEndereco(oidPessoa,
            new CadastrarEnderecoPessoaInput { CidadeOid = cidadeOid, Rua = "RUA XV", Numero = "100", Bairro = "CENTRO" },
            new UsuarioLogado { OidUsuario = oidUsuario });

        Assert.Contains(mensagem, Erro(resposta));
    }

    /// <summary>
    /// Category 9999 is refused. With 1073 the value is required and then checked as an e-mail
    /// address, so an empty value and an address without "@" are both refused.
    /// </summary>
    [Theory]
    [InlineData(9999, "maria@exemplo.com.br", "Categoria [9999] não é permitida")]
    [InlineData(1073, "", "O valor da comunicação é obrigatório")]
    [InlineData(1073, "maria.exemplo.com.br", "E-mail [maria.exemplo.com.br] inválido")]
    public async Task ContatoDaPessoaValidaCategoriaEValor(int categoria, string valor, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");

        var resposta = await NovoController(db).CadastrarComunicacao(5001, new CadastrarComunicacaoPessoaInput { CategoriaOid = categoria, Valor = valor }, Usuario);

        Assert.Contains(mensagem, Erro(resposta));
    }
}
