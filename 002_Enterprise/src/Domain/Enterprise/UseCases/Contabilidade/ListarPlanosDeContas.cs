/*
 * Lists charts of accounts for the current user, filtered by category and legal entity. Executar
 * stores the database context in _dbContext, then passes the validation pipeline and the query
 * step to ExecutarParaObterResultadoOperacao, which returns them as a ResultadoOperacao.
 * _ContinuarAposValidacoes reads _dbContext, so it depends on Executar having set it first.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Contabilidade;

public class ListarPlanosDeContas
{
    protected      EnterpriseDBContext                  _dbContext;
    private readonly UseCases.Seguranca.IAutorizacaoUsuarioServices _autorizacaoUsuario;

    public ListarPlanosDeContas(UseCases.Seguranca.IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
    {
        _autorizacaoUsuario = autorizacaoUsuarioServices;
    }

    public ResultadoOperacao<List<ListarPlanosDeContasOutput>> Executar(
        ListarPlanosDeContasInput input, EnterpriseDBContext dbContext)
    {
        _dbContext = dbContext;
        return ExecutarParaObterResultadoOperacao.Executar<ListarPlanosDeContasInput,
            List<ListarPlanosDeContasOutput>>(input, _ => _ExecutarValidacoes(input),
                                              _ => _ContinuarAposValidacoes(input));
    }

    /// <summary>
    /// Fails with a message when input is missing, applies the user's branch-access pipeline, and
    /// checks the requested PessoaJuridicaOid values with
    /// ValidarPermissaoFiliaisOuEmpresaNaEmpresa.
    /// </summary>
    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarPlanosDeContasInput input)
        => new PipelineValidacoes<bool>(true)
           .Adicionar(_ => input != null, "Input não foi informado.")
           .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisPipeline())
           .Adicionar(_ => _autorizacaoUsuario.ValidarPermissaoFiliaisOuEmpresaNaEmpresa(input.PessoaJuridicaOid),
                      "Existe PessoaJuridicaOid não autorizada para o usuário.")
           .Executar();

    public List<ListarPlanosDeContasOutput> _ContinuarAposValidacoes(ListarPlanosDeContasInput input)
    {
        // A null or empty CategoriaOid falls back to the fixed list of four categories.
        var categorias = input.CategoriaOid?.Length > 0         ? input.CategoriaOid :
                         new[] {1917, 1916, 1915, 1918};

        // A null or empty PessoaJuridicaOid falls back to the user's authorized branches plus the
        // current company.
        var pessoasJuridicas = input.PessoaJuridicaOid?.Length > 0 ? input.PessoaJuridicaOid :
                               _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresaMaisEmpresaCorrente();

        // When category 2085 is requested, oid 7 is appended to the entity list, so [3, 4] becomes
        // [3, 4, 7]; the extended list is used both in the main filter and in the subquery below.
        if (categorias.Contains(2085))
            pessoasJuridicas = pessoasJuridicas.Concat(new[] {7}).ToArray();

        var builder = new SqlTextBuilder();

        // The SELECT aliases match the property names of ListarPlanosDeContasOutput. The category
        // and entity filters are joined with AND after the fixed PC.OID > 7 condition.
        var resultado =
            builder.Adicionar("SELECT PC.Oid, PC.Nome, PC.PeriodoInicial, PC.PeriodoFinal, ")
                   .Adicionar("CL.RCategoria CategoriaOid, CA.Nome Categoria,")
                   .Adicionar("PC.RPESSOAJURIDICA PessoaJuridicaOid, PJ.NOME PessoaJuridica")
                   .Adicionar("FROM PLANODECONTAS_R PC")
                   .Adicionar(" JOIN CLASSIFICACAO CL ON CL.RITEM = PC.OID")
                   .Adicionar(" JOIN ITEM CA ON CA.OID = CL.RCATEGORIA")
                   .Adicionar(" JOIN ITEM PJ ON PJ.OID = PC.RPESSOAJURIDICA")
                   .Adicionar("WHERE PC.OID > 7 ")
                   .AdicionarAndCondicao("CL.RCATEGORIA", categorias)
                   .AdicionarAndCondicaoIn("PC.RPESSOAJURIDICA", pessoasJuridicas);
        // Rows of other categories pass unchanged. A row of category 2085 is kept only if an
        // AGRUPAMENTO entry with RGRUPO equal to the plan and RPAPEL 7 links it to a PLANODECONTAS
        // whose entity is in the same list.
        if(categorias.Contains(2085))
        {
            resultado.Adicionar("AND (CL.RCATEGORIA != 2085 OR EXISTS(SELECT 1 ")
                   .Adicionar("                          FROM AGRUPAMENTO A ")
                   .Adicionar("                           JOIN PLANODECONTAS PG ON PG.OID = A.RITEM")
                   .Adicionar("                          WHERE A.RGRUPO = PC.OID AND A.RPAPEL = 7")
                   .Adicionar("                          AND " + SqlHelper.ToSqlWhereIn("PG.RPESSOAJURIDICA",
                                                              pessoasJuridicas) + "))");
        }


        // ORDER BY must be appended after every WHERE condition, including the optional 2085
        // clause.
        resultado.Adicionar("ORDER BY PC.Nome");

        var output = builder.BuscarDados<ListarPlanosDeContasOutput>(_dbContext);

        return output;
    }
}

/// <summary>
///     Classe para dispor os parametros de ListarPlanosDeContas
/// </summary>
public record ListarPlanosDeContasInput
{
    /// <summary>
    /// Both arrays are optional, and a null or empty array selects the defaults in
    /// _ContinuarAposValidacoes.
    /// </summary>
    public int[] CategoriaOid      { get; set; }
    public int[] PessoaJuridicaOid { get; set; }
}

/// <summary>
///     Classe para dispor o retorno de ListarPlanosDeContas
/// </summary>
public record ListarPlanosDeContasOutput
{
    public int    Oid                    { get; set; }
    public string Nome                   { get; set; }
    public string Categoria              { get; set; }
    public int    CategoriaOid           { get; set; }
    public string PessoaJuridica         { get; set; }
    public int    PessoaJuridicaOid      { get; set; }
    public DateTime? PeriodoInicial { get; set; }
    public DateTime? PeriodoFinal   { get; set; }
}
