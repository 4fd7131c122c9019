/*
 * Returns the route locations of a city, optionally narrowed to one neighbourhood, for a user.
 * Executar runs a validation pipeline and then filters LocalRoteiro rows in the database. A
 * company-level "automatic route" parameter decides whether a non-unique match is replaced by a
 * broader city-wide set. Each result is mapped to a flat RoteiroOutput. User data and parameter
 * lookups go through the function fields at the end. The validation messages and the filter step
 * call these fields again with the same arguments.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Oid = Enterprise.Oids.Oid;
using Parametros = Enterprise.Utils.Parametros;

namespace Enterprise.UseCases.Roteiro
{
  #region 
  public class BuscarRoteiros
  {

    public ResultadoOperacao<BuscarRoteirosOutput> Executar(BuscarRoteirosInput dados, EnterpriseDBContext dbContext)
    {
      try
      {
        // A null input becomes an empty one, so it fails validation with a message instead of
        // throwing.
        dados = dados ?? new BuscarRoteirosInput();

        var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

        return resultadoValidacao.DadosValidos
          ? _ContinuarAposValidacoes(dados, dbContext)
          : new ResultadoOperacao<BuscarRoteirosOutput>
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
              CodigoErro = "E000A",
              Mensagem = new ObterMensagemErro()
                      .Executar(
                        "E000A",
                        new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        }
                      ),
            }
          };

      }
      catch (Exception excecao)
      {
        // Any exception, including ones from the database, is turned into an error result rather
        // than rethrown.
        return ObterResultadoOperacaoParaExcecao<BuscarRoteirosOutput>.Obter(excecao);
      }
    }

    #region Validações

    private ResultadoValidacao<BuscarRoteirosInput> _ExecutarValidacoes(BuscarRoteirosInput dados, EnterpriseDBContext dbContext)
    {
      // When the pre-registered-neighbourhoods parameter is "S", Bairro must be present and match
      // a category under BAIRRO, compared after uppercasing the input. A missing parameter value
      // counts as "N", and the check then passes.
      Func<bool> ValidarBairroJaCadastrado = () =>
      {
        var usarBairrosPreCadastrados = (_BuscarParametroUsarBairrosPreCadastrados(dbContext).Resultado.Valor ?? "N") == "S";

        return usarBairrosPreCadastrados
          ? dados.Bairro != null && dbContext.Categorias
          .Where(c => c.CategoriaPaiOid == Oid.Categoria.BAIRRO && c.Nome == dados.Bairro.ToUpper())
          .FirstOrDefault() != null
          : true;
      };

      Func<bool> ValidarCidadeExistente = () =>
      {
        return dbContext.Cidades.Where(x => x.Oid == dados.OidCidade).SingleOrDefault() != null;
      };

      return new PipelineValidacoes<BuscarRoteirosInput>(dados)
        .Adicionar(_ => {
          // The message lambda repeats this same lookup, so both go through the _ObterDadosUsuario
          // field with identical arguments.
          return ValidarResultadoOperacao.Executar<ObterDadosUsuarioOutput>(_ObterDadosUsuario(new ValueTuple<int?, EnterpriseDBContext>(dados.UsuarioOid, dbContext)));
          },
        _ => {
          return _ObterDadosUsuario(new ValueTuple<int?, EnterpriseDBContext>(dados.UsuarioOid, dbContext)).Erro.Mensagem;
          })
        .Adicionar(_ => {
          return ValidarResultadoOperacao.Executar<Parametro.ObterParametroOutput>(_BuscarParametroUsarBairrosPreCadastrados(dbContext));
          },
        _ => {
          return _BuscarParametroUsarBairrosPreCadastrados(dbContext).Erro.Mensagem;
          })
        .Adicionar(_ => dados.OidCidade > 7, "É necessário informar o Oid da Cidade.")
        .Adicionar(_ => ValidarBairroJaCadastrado(), _ => $"O \u0027Bairro\u0027 informado ({dados.Bairro}) não foi encontrado no registro de bairros pré-cadastrados [parâmetro \u0027Utilizar no Orçamento bairros pré-cadastrados\u0027 ativado].")
        .Adicionar(_ => ValidarCidadeExistente(), _ => $"Não foi encontrada cidade para o oid da cidade informada ({dados.OidCidade}).")
        .Executar();
    }
    #endregion

    #region  Continuar Operações
    private ResultadoOperacao<BuscarRoteirosOutput> _ContinuarAposValidacoes(BuscarRoteirosInput dados, EnterpriseDBContext dbContext)
    {
      var roteiro = _ObterRoteirosComFiltro(dados, dbContext);

      // The output list is produced by a fresh call to the filter, mapped one RoteiroOutput per
      // location, in CodigoRoteiro order.
      return new ResultadoOperacao<BuscarRoteirosOutput>
      {
        Resultado = new BuscarRoteirosOutput
        {
          Roteiros = _ConverterLocalRoteiroParaRoteiroOutput(_ObterRoteirosComFiltro(dados, dbContext))
        },
        Status = StatusOperacao.SUCESSO,
        Erro = null
      };
    }
    #endregion

    #region Obter Dados no Banco
    private List<Models.LocalRoteiro> _ObterRoteirosComFiltro(BuscarRoteirosInput dados, EnterpriseDBContext dbContext)
    {
      // Base query: all locations of the requested city, with Cidade, CategoriaBairro and Roteiro
      // loaded so the converter can read their names.
      var queryLocalRoteiro = dbContext.LocaisRoteiro
        .Select(x => x)
        .Include(x => x.Cidade)
        .Include(x => x.CategoriaBairro)
        .Include(x => x.Roteiro)
        .Where(x => x.CidadeOid == dados.OidCidade);

      // The automatic-route parameter is looked up per company, using the OidEmpresa of the
      // requesting user; a null value counts as off.
      var roteiroAutomatico = (_BuscarParametroRoteiroAutomatico(new ValueTuple<int, EnterpriseDBContext>(_ObterDadosUsuario(new ValueTuple<int?, EnterpriseDBContext>(dados.UsuarioOid, dbContext)).Resultado.OidEmpresa, dbContext)).Resultado.Valor ?? "N") == "S";

      // The neighbourhood match ignores case and surrounding spaces on both sides, unlike the
      // validation above, which only uppercases the input.
      var queryLocalRoteirosComFiltroCompleto = dados.Bairro != null ? queryLocalRoteiro
          .Where(x => x.CategoriaBairro.Nome.ToUpper().Trim() == dados.Bairro.ToUpper().Trim())
          : queryLocalRoteiro;

      // If the neighbourhood filter matches nothing, the whole city is used instead. Example:
      // Bairro "Centro" with no rows gives every location of the city.
      queryLocalRoteirosComFiltroCompleto = queryLocalRoteirosComFiltroCompleto.ToList().Count == 0 ? queryLocalRoteiro : queryLocalRoteirosComFiltroCompleto;

      // With automatic route on, anything other than exactly one match is replaced by city
      // locations with CategoriaBairroOid <= 7. Example: two "Centro" rows give that replacement
      // set, while one row keeps just that row. With the parameter off, the result from the
      // previous step is kept.
      var queryLocalRoteirosComFiltroCompleto2 = roteiroAutomatico && queryLocalRoteirosComFiltroCompleto.ToList().Count != 1
          ? queryLocalRoteiro
              .Where(x => x.CategoriaBairroOid <= 7)
          : queryLocalRoteirosComFiltroCompleto;

      var localRoteiro = queryLocalRoteirosComFiltroCompleto2.OrderBy(x => x.CodigoRoteiro).ToList();

      if (roteiroAutomatico && ((localRoteiro.Count == 1 && roteiroAutomatico) == false))
      {
        return queryLocalRoteirosComFiltroCompleto2.OrderBy(x => x.CodigoRoteiro).ToList();
      }
      else
      {
        return localRoteiro;
      }
    }
    #endregion

    #region Converter
    /// <summary>
    /// Reads Roteiro, Cidade and CategoriaBairro on every row, so it depends on the Include calls
    /// in the filter query.
    /// </summary>
    private List<RoteiroOutput> _ConverterLocalRoteiroParaRoteiroOutput(List<LocalRoteiro> roteiros)
    {
      List<RoteiroOutput> roteirosOutput = new();
      roteiros.ForEach(roteiro =>
      {
        roteirosOutput.Add(new RoteiroOutput
        {
          Codigo = roteiro.CodigoRoteiro,
          Descricao = roteiro.Roteiro.Descricao,
          OidCidade = roteiro.CidadeOid,
          Cidade = roteiro.Cidade.Nome,
          OidBairro = roteiro.CategoriaBairroOid,
          Bairro = roteiro.CategoriaBairro.Nome
        });
      });
      return roteirosOutput;
    }
    #endregion


    #region Consultas Utilizadas pelas subs rotinas
    /// <summary>
    /// Parameter lookup for pre-registered neighbourhoods under the GERAL category. It is used both
    /// by validation and by ValidarBairroJaCadastrado.
    /// </summary>
    private Func<EnterpriseDBContext, ResultadoOperacao<UseCases.Parametro.ObterParametroOutput>> _BuscarParametroUsarBairrosPreCadastrados = new MemoizeOneArgument<EnterpriseDBContext, ResultadoOperacao<UseCases.Parametro.ObterParametroOutput>>(
      (dbContext) =>
      {
        var filtrar = new Parametro.ObterParametroInput { NomeInterno = Parametros.SistemaVendas.Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS, OidItem = Oid.Categoria.GERAL };
        return new Parametro.ObterParametros().Executar(filtrar, dbContext, true);
      }).Memoize();

    /// <summary>
    /// Keyed by company oid and context, so each company's automatic-route setting is fetched
    /// separately.
    /// </summary>
    private Func<(int, EnterpriseDBContext), ResultadoOperacao<Parametro.ObterParametroOutput>> _BuscarParametroRoteiroAutomatico = new MemoizeOneArgument<(int oidEmpresa, EnterpriseDBContext dbContext), ResultadoOperacao<Parametro.ObterParametroOutput>>(
      input =>
      {
        var filtrar = new Parametro.ObterParametroInput { NomeInterno = Parametros.SistemaVendas.Empresa.ROTEIRO_AUTOMATICO_ORCAMENTO, OidItem = input.oidEmpresa };
        return new Parametro.ObterParametros().Executar(filtrar, input.dbContext, true);
      }).Memoize();

    private Func<(string codigoRoteiro, EnterpriseDBContext dbContext), List<LocalRoteiro>> _ObterRoteiros = new MemoizeOneArgument<(string codigoRoteiro, EnterpriseDBContext dbContext), List<LocalRoteiro>>(
      input =>
      {
        return input.dbContext.LocaisRoteiro
          .Select(x => x)
          .Include(x => x.Cidade)
          .Include(x => x.CategoriaBairro)
          .Include(x => x.Roteiro)
          .Where(x => x.CodigoRoteiro == input.codigoRoteiro)
          .ToList();
      }).Memoize();

    /// <summary>
    /// Keyed by the nullable user oid and context. Its Resultado.OidEmpresa feeds the
    /// automatic-route lookup in the filter.
    /// </summary>
    private Func<(int? usuarioOid, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario =
        new MemoizeOneArgument<(int? usuarioOid, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(
      (input) =>
      {
        return new ObterDadosUsuario().Executar(input.usuarioOid, input.dbContext);
      }).Memoize();
    #endregion
  }
  #endregion
}
