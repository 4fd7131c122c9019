/*
 * Registers a new offer inside a database transaction. Executar opens the transaction, replaces a
 * null input with an empty one and runs the validation pipeline. If validation passes, it inserts
 * the Promocao row and then writes an operation log entry. The transaction is rolled back when the
 * final status is ERRO or an exception occurs, and committed otherwise. Validation depends on a
 * per-company parameter that is read through a memoized lookup.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta;
public interface ICadastrarOferta
{
  public ResultadoOperacao<DadosOfertaOutput> Executar(CadastrarOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}

public class CadastrarOferta : ICadastrarOferta
{
  private Log log = new Log("CadastrarOferta", null, false, false);
  /// <summary>
  /// Company and context are packed into one tuple so the lookup fits the one-argument memoizer,
  /// which then wraps it for reuse.
  /// </summary>
  private Func<(int empresa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroUtilizarGruposProdutosOferta = new MemoizeOneArgument<(int empresa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>((input) =>
  {
    var filtrosParametro = new ObterParametroInput { NomeInterno = Parametros.SistemaVendas.Empresa.GRUPO_OFERTAS, OidItem = input.empresa };
    return new ObterParametros().Executar(filtrosParametro, input.dbContext, true);

  }).Memoize();

  public ResultadoValidacao<CadastrarOfertaInput> _ExecutarValidacoes(
    CadastrarOfertaInput dados,
    EnterpriseDBContext dbContext)
  {
    // The null-forgiving operator covers only the wrapper; its Resultado and Valor can still be
    // null, which the first rule handles with null-conditional access.
    var parametroUtilizarGruposProdutosOferta = _ObterParametroUtilizarGruposProdutosOferta((dados.OidEmpresa, dbContext))!;

    // TimeSpan.Parse throws on malformed text, so this helper relies on the earlier TryParse
    // rules; an exception here is caught by Executar and turned into an error result.
    var hora1menor2 = (string hora1, string hora2) =>
    {
      var horario1 = TimeSpan.Parse(hora1);
      var horario2 = TimeSpan.Parse(hora2);
      return horario1 < horario2;
    };

    var informouHora = (string hora1, string hora2) =>
    {
      return !string.IsNullOrWhiteSpace(hora1) && !string.IsNullOrWhiteSpace(hora2);
    };

    var naoInformouHora = (string hora1, string hora2) =>
    {
      return string.IsNullOrWhiteSpace(hora1) && string.IsNullOrWhiteSpace(hora2);
    };
    // Each rule pairs a predicate with the message reported when it fails, in the order added.
    return new PipelineValidacoes<CadastrarOfertaInput>(dados)
      .Adicionar(
      x => parametroUtilizarGruposProdutosOferta.Resultado?.Valor?.Trim() == "S",
      $"O parâmetro [Utilizar grupos de produtos em oferta] está desligado na empresa {dados.OidEmpresa}. Operação não permitida."
    )
      .Adicionar(
      x => !string.IsNullOrEmpty(dados.Nome?.Trim()),
      "Nome deve ser informado."
    )
      .Adicionar(
        x => dados.DataInicio != null,
        "DataInicio deve ser informada."
      )
      .Adicionar(
        x => dados.DataTermino != null,
        "DataTermino deve ser informada."
      )
      .Adicionar(
        x => dados.DataInicio <= dados.DataTermino,
        "DataInicio deve ser menor ou igual DataTermino."
      )
      .Adicionar(
        x =>
          string.IsNullOrWhiteSpace(dados.HoraInicio) ||
          (!string.IsNullOrWhiteSpace(dados.HoraInicio) && TimeSpan.TryParse(dados.HoraInicio, out _)),
        "HoraInicio deve ser um horário válido."
      )
      .Adicionar(
        x =>
          string.IsNullOrWhiteSpace(dados.HoraTermino) ||
          (!string.IsNullOrWhiteSpace(dados.HoraTermino) && TimeSpan.TryParse(dados.HoraTermino, out _)),
        "HoraTermino deve ser um horário válido."
      )
     .Adicionar(
       x =>
         naoInformouHora(dados.HoraInicio, dados.HoraTermino) || informouHora(dados.HoraInicio, dados.HoraTermino),
       "HoraInicio e HoraTermino devem ser informados."
     )
     .Adicionar(
       x =>
        {
          // Times are compared only when at least one was given and both dates are the same day.
          // For example, 08:00 to 18:00 on one date passes and 18:00 to 08:00 fails. Across
          // different dates the times are not compared.
          if (!naoInformouHora(dados.HoraInicio, dados.HoraTermino))
          {
            // True whenever the two dates differ, including when only one of them is null.
            var dataInicioMaiorDataTermino = dados.DataInicio != dados.DataTermino;
            if (!dataInicioMaiorDataTermino)
            {
              // Checking informouHora first keeps a one-sided time from reaching Parse with a
              // blank value.
              return informouHora(dados.HoraInicio, dados.HoraTermino) && hora1menor2(dados.HoraInicio, dados.HoraTermino);
            }
          }
          return true;
        },
       "HoraInicio deve ser menor que HoraTermino."
     )
      .Executar();
  }

  /// <summary>
  /// The five-minute command timeout applies to later commands on this context. The transaction
  /// starts before validation, so the parameter read also runs inside it.
  /// </summary>
  public ResultadoOperacao<DadosOfertaOutput> Executar(CadastrarOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
  {
    try
    {
      dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5)); 
      transactionContext.BeginTransaction(dbContext);

      // A null body becomes an empty record, so the caller gets validation messages instead of a
      // null reference.
      filtros = filtros ?? new();
      var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

      ResultadoOperacao<DadosOfertaOutput> resultado;
      if (resultadoValidacao.DadosValidos)
      {
        resultado = _ContinuarAposValidacoes(filtros, dbContext, transactionContext);
      }
      else
      {
        // The joined validation message fills the %mensagem placeholder of the E000A template.
        resultado = new ResultadoOperacao<DadosOfertaOutput>()
        {
          Resultado = null,
          Status = StatusOperacao.ERRO,
          Erro = new ErroSistema
          {
            CodigoErro = "E000A",
            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){{
              "%mensagem",resultadoValidacao.Mensagem
            }})
          }
        };
      }
      // Only ERRO triggers rollback; any other status, including success, commits.
      if (resultado.Status == StatusOperacao.ERRO)
        transactionContext.Rollback();
      else
        transactionContext.Commit();
      return resultado;
    }
    catch (Exception ex)
    {

      var resultado = Utils.ObterResultadoOperacaoParaExcecao<DadosOfertaOutput>.Obter(ex);

      // Interpolating the record uses its generated ToString, which lists every property value.
      log.Error($"Erro ao obter cadastrar oferta {filtros}: {resultado.Erro.Mensagem}");

      log.Info("Rollback transaction");
      transactionContext.Rollback();

      return resultado;
    }
  }

  /// <summary>
  /// The promotion is saved before the log is written. If the log status is not SUCESSO, Resultado
  /// is null and the log's error and status are passed through.
  /// </summary>
  public ResultadoOperacao<DadosOfertaOutput> _ContinuarAposValidacoes(
    CadastrarOfertaInput dados,
    EnterpriseDBContext dbContext,
    ITransactionContext transactionContext)
  {
    // GERAR PROMOÇÃO
    var promocao = _GerarPromocao(dados, dbContext);

    // GRAVAR LOG OPERAÇÃO

    string nome = dados.Nome?.Trim().Length > 100 ? dados.Nome.Substring(0, 100) : dados.Nome;

    GravarLogOperacao logOperacao = new GravarLogOperacao();

    // If the user's branch is not found, Find returns null and reading CodigoFilial throws, which
    // Executar catches and rolls back.
    var resultadoGravarLog = logOperacao.Executar(new GravarLogOperacaoInput
    {
      Tipo = Operacao.INCLUSAO,
      Filial = dbContext.Filiais.Find(dados.OidFilialUsuario).CodigoFilial ?? "",
      Historico = $"Inclusão {nome} - {dados.DataInicio?.ToString("dd/MM/yyyy")} {dados.HoraInicio} a {dados.DataTermino?.ToString("dd/MM/yyyy")} {dados.HoraTermino} V:{ObterVersao.@_()}",
      UsuarioOid = dados.OidUsuario,
      Opcao = "API Enterprise - POST - Oferta",
      Arquivo = "PROMOCAO"
    }, dbContext, transactionContext);

    return new ResultadoOperacao<DadosOfertaOutput>()
    {
      Resultado = resultadoGravarLog.Status != StatusOperacao.SUCESSO ? null : new DadosOfertaOutput { Promocao = promocao },
      Erro = resultadoGravarLog.Erro,
      Status = resultadoGravarLog.Status
    };
  }

  /// <summary>
  /// The dates are cast without checks and the times are parsed without TryParse, both relying on
  /// the validation already passed. Boolean flags are stored as 1 or 0, and blank times become
  /// null.
  /// </summary>
  private Models.Promocao _GerarPromocao(CadastrarOfertaInput dados,
    EnterpriseDBContext dbContext)
  {
    var oid = new GerarOidAtualOidProcedure().Executar(dbContext);

    var promocao = new Models.Promocao
    {
      Oid = oid,
      Inicio = (DateTime)dados.DataInicio!,
      Termino = (DateTime)dados.DataTermino!,
      PermitidoEcommerce = dados.ValidaParaEcommerce ? 1 : 0,
      VendaIdentificada = dados.ValidaParaVendaIdentificada ? 1 : 0,
      HorarioInicio = string.IsNullOrWhiteSpace(dados.HoraInicio) ? (TimeSpan?)null : TimeSpan.Parse(dados.HoraInicio),
      HorarioTermino = string.IsNullOrWhiteSpace(dados.HoraTermino) ? (TimeSpan?)null : TimeSpan.Parse(dados.HoraTermino),
      ClienteCadastrado = dados.ValidaParaClienteDoProgramaRelacionamento ? 1 : 0,
      AtualizadoPorOid = dados.OidUsuario,
      AtualizadoEm = new ObterDataHoraBD().Executar(dbContext),
      EscopoOid = 7,
      Nome = dados.Nome?.Trim(),
      CriadoPorOid = dados.OidUsuario,
      CriadoEm = new ObterDataHoraBD().Executar(dbContext),
      Excluido = false
    };

    promocao.PreservarCamposDeAuditoriaPreenchidos();

    dbContext.Add(promocao);
    // SaveChanges runs inside the transaction opened by Executar, so the insert is discarded if a
    // later step rolls back.
    dbContext.SaveChanges();

    // Find checks the change tracker first, so this normally returns the instance just added
    // rather than querying again.
    return dbContext.Promocoes.Find(promocao.Oid);
  }
}
