using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Generic;
using Enterprise.UseCases.Seguranca;

namespace Enterprise.UseCases.Financeiro
{
  /// <summary>
  /// Lista as pessoasbancarias(bancos) e caixas(caixasbancarias) das filiais informadas
  /// </summary>
  public class ListarLocaisPortadores
  {
    protected EnterpriseDBContext _dbContext;
    /// <summary>
    /// Used both to validate the requested filiais and to resolve which of them are authorized.
    /// </summary>
    private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

    public ListarLocaisPortadores(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
    {
      _autorizacaoUsuario = autorizacaoUsuarioServices;
    }

    public ResultadoOperacao<List<ListarLocaisPortadoresOutput>> Executar(ListarLocaisPortadoresInput input, EnterpriseDBContext dbContext)
    {
      // The context is kept in an instance field, so one instance should not run concurrent calls
      // with different contexts.
      _dbContext = dbContext;
      return ExecutarParaObterResultadoOperacao.Executar(input, _ => _ExecutarValidacoes(input), _ => _ContinuarAposValidacoes(input));
    }

    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarLocaisPortadoresInput input)
    {
      return new PipelineValidacoes<bool>(true)
            .Adicionar(_ => (input != null), "Input não foi informado.")
            .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input.FilialOid))
            .Executar();
    }

    /// <summary>
    /// Busca os dados das Pessoas bancarias(Bancos) e CaixaBancarias(Caixas) das filiais autorizadas
    /// </summary>
    public List<ListarLocaisPortadoresOutput> _ContinuarAposValidacoes(ListarLocaisPortadoresInput input)
    {
      // Buscar as filiais que o usuário tem acesso e que são informadas no input
      int[] filiais = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(input.FilialOid);
      var bd = new SqlTextBuilder();
      bd.Adicionar("SELECT P.Oid, P.Nome AS Nome, 'Banco' AS Tipo");
      // NOLOCK allows reading uncommitted rows, so results may include data from transactions
      // later rolled back.
      bd.Adicionar("FROM PESSOABANCARIA_R P (NOLOCK)");
      bd.Adicionar("WHERE P.OID > 7 AND P.TIPO = 1");
      // UNION ALL keeps duplicates; an Oid may appear in both branches, and Tipo tells them apart.
      bd.Adicionar("UNION ALL ");
      bd.Adicionar("SELECT C.Oid, C.Nome AS Nome, 'Caixa' AS Tipo");
      bd.Adicionar("FROM CAIXABANCARIA_R C (NOLOCK)");
      bd.Adicionar("WHERE C.OID > 7 AND C.TIPO = 2");
      bd.AdicionarAndCondicaoIn("C.RITEM", filiais);
      // Sorts the combined result, so banks and caixas are interleaved by name.
      bd.Adicionar("ORDER BY Nome");
      var dados = bd.BuscarDados<ListarLocaisPortadoresOutput>(_dbContext);
      return dados;
    }
  }

  public record ListarLocaisPortadoresInput
  {
    /// <summary>
    /// Usado para verificar se o usuario tem permissao para esta filial o retorno foi validado
    /// </summary>
    public int[] FilialOid { get; set; }
  }
}
