/*
 * Records an e-mail boleto history entry inside a transaction. It can first update the matching
 * ControleBoletoEmail row with the send outcome. Executar opens the transaction, runs the
 * validation pipeline, then either writes through _ContinuarAposValidacao or builds an E000A error
 * result, and commits. Any exception rolls back and becomes an error result.
 * _ContinuarAposValidacao reads one database timestamp and uses it for both the control-row update
 * and the new history row. The control row is looked up through _ObterControleBoleto with the (id,
 * context) tuple, once during validation and again before the update.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.HistoricoBoletoEmail
{
  public class GerarHistoricoBoletoEmail
  {
    private Log log = new Log("GerarHistoricoBoletoEmail", null, false, false);

    public ResultadoOperacao<Models.HistoricoBoletoEmail> Executar(GerarHistoricoBoletoEmailInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
      try
      {
        transactionContext.BeginTransaction(dbContext);

        log.Info($"Gravando histórico boleto ID [{dados.IdControleBoletoEmail}]: {dados.Historico}");

        // Validation runs after BeginTransaction, so its lookups read inside the same transaction
        // as the later writes.
        var validacao = _ExecutarValidacoes(dados, dbContext);

        // On invalid input nothing is written. The failure message is put into the E000A text
        // through the "%mensagem" placeholder, and the transaction is still committed below.
        var resultado = validacao.DadosValidos switch
        {
          true => _ContinuarAposValidacao(dados, dbContext),

          false => new()
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new()
            {
              CodigoErro = "E000A",
              Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacao.Mensagem } })
            }
          }
        };

        // Commit is reached on both the success branch and the validation-error branch; only an
        // exception takes the Rollback path.
        transactionContext.Commit();

        return resultado;
      }
      catch (Exception ex)
      {
        transactionContext.Rollback();

        // Exceptions are turned into a ResultadoOperacao instead of being rethrown, so callers
        // read the outcome from Status and Erro.
        var resultado = Utils.ObterResultadoOperacaoParaExcecao<Models.HistoricoBoletoEmail>.Obter(ex);

        log.Error("Erro ao gerar histórico boleto e-mail: " + resultado.Erro.Mensagem);

        return resultado;
      }
    }

    /// <summary>
    /// When AtualizarControleBoletoEmail is false, the last three predicates return true outright.
    /// When it is true, the update input must be present, SituacaoEnvio must be 1 or 2, and
    /// SituacaoEnvio 2 requires SituacaoErro 1. Example: flag true, SituacaoEnvio 2, SituacaoErro 0
    /// fails the last rule, while SituacaoEnvio 1 passes whatever SituacaoErro is.
    /// </summary>
    public ResultadoValidacao<GerarHistoricoBoletoEmailInput> _ExecutarValidacoes(GerarHistoricoBoletoEmailInput dados, EnterpriseDBContext dbContext) =>
      new PipelineValidacoes<GerarHistoricoBoletoEmailInput>(dados).Adicionar(_ => dados.OidUsuario > 0,
                                                                              _ => "O Oid do usuário deve ser maior que 0.")
                                                                    .Adicionar(_ => dados.IdControleBoletoEmail > 0,
                                                                              _ => "O número do IdControleBoletoEmail deve ser maior que 0.")
                                                                    .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Historico),
                                                                              _ => "O 'Histórico' não pode ser vazio.")
                                                                    .Adicionar(_ => _ObterControleBoleto((dados.IdControleBoletoEmail, dbContext)) is not null,
                                                                              _ => $"ControleBoletoEmail não encontrado para o IdControleBoletoEmail [{dados.IdControleBoletoEmail}].")
                                                                    .Adicionar(_ => dados.AtualizarControleBoletoEmail ?
                                                                              dados.AtualizarEnvioControleBoletoEmailInput is not null : true,
                                                                              _ => "Para AtualizarControleBoletoEmail é necessário informar os dados de atualização.")
                                                                    .Adicionar(_ => !dados.AtualizarControleBoletoEmail ? true :
                                                                              dados.AtualizarEnvioControleBoletoEmailInput?.SituacaoEnvio is 1 or 2,
                                                                              _ => $"SituacaoEnvio [{dados.AtualizarEnvioControleBoletoEmailInput?.SituacaoEnvio}] inválida. Valores aceitos: 1 – Enviado | 2 – Erro ao enviar e-mail.")
                                                                    .Adicionar(_ => !dados.AtualizarControleBoletoEmail ? true :
                                                                              dados.AtualizarEnvioControleBoletoEmailInput?.SituacaoEnvio is 2 ?
                                                                              dados.AtualizarEnvioControleBoletoEmailInput?.SituacaoErro is 1 : true,
                                                                              _ => $"SituacaoErro [{dados.AtualizarEnvioControleBoletoEmailInput.SituacaoErro}] inválida. Valor aceito: 1 – Erro no componente de envio.")
                                                                    .Executar();

    public ResultadoOperacao<Models.HistoricoBoletoEmail> _ContinuarAposValidacao(GerarHistoricoBoletoEmailInput dados, EnterpriseDBContext dbContext)
    {
      // A single timestamp is taken here, so the control row's DataEnvio and the history row's
      // DataAtualizacao carry the same value.
      var dataAtualizacao = new ObterDataHoraBD().Executar(dbContext);

      return dados.AtualizarControleBoletoEmail switch
      {
        true => _AtualizarControleBoletoEAtualizarHistorico(dados, dataAtualizacao, dbContext),

        false => _GravarHistoricoBoleto(dados, dataAtualizacao, dbContext),
      };
    }


    public ResultadoOperacao<Models.HistoricoBoletoEmail> _AtualizarControleBoletoEAtualizarHistorico(GerarHistoricoBoletoEmailInput dados, DateTime dataAtualizacao,
                                                          EnterpriseDBContext dbContext)
    {
      // Validation already checked that this lookup is not null for the same (id, context) tuple,
      // and the dereferences below rely on that.
      var controeBoletoEmail = _ObterControleBoleto((dados.IdControleBoletoEmail, dbContext));

      controeBoletoEmail.DataEnvio = dataAtualizacao;
      controeBoletoEmail.SituacaoEnvio = dados.AtualizarEnvioControleBoletoEmailInput.SituacaoEnvio;
      // SituacaoErro is derived from SituacaoEnvio, not copied from the input: 2 gives 1 and 1
      // gives 0. Validation already required an input SituacaoErro of 1 when SituacaoEnvio is 2,
      // so the two agree.
      controeBoletoEmail.SituacaoErro = dados.AtualizarEnvioControleBoletoEmailInput.SituacaoEnvio is 2 ? 1 : 0;

      dbContext.Update(controeBoletoEmail);
      // The control row is saved before the history row is added. Both saves run inside the
      // transaction opened by Executar, so an exception in the second save leads to Rollback
      // there.
      dbContext.SaveChanges();

      return _GravarHistoricoBoleto(dados, dataAtualizacao, dbContext);
    }

    /// <summary>
    /// Builds the history row from the input and the shared timestamp. It reports SUCESSO once
    /// SaveChanges returns; a failing save throws to Executar's catch.
    /// </summary>
    private ResultadoOperacao<Models.HistoricoBoletoEmail> _GravarHistoricoBoleto(GerarHistoricoBoletoEmailInput dados, DateTime dataAtualizacao, EnterpriseDBContext dbContext)
    {
      var history = new Models.HistoricoBoletoEmail
      {
        OidUsuario = dados.OidUsuario,
        Historico = dados.Historico,
        IdControleBoletoEmail = dados.IdControleBoletoEmail,
        DataAtualizacao = dataAtualizacao
      };

      dbContext.Add(history);
      dbContext.SaveChanges();

      return new()
      {
        Resultado = history,
        Status = StatusOperacao.SUCESSO
      };
    }

    /// <summary>
    /// Looks up the row by Id with SingleOrDefault, which gives null when no row matches and throws
    /// when more than one does. The context is part of the key tuple, so the same id under another
    /// context is a separate key.
    /// </summary>
    private Func<(int, EnterpriseDBContext), ControleBoletoEmail> _ObterControleBoleto = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), ControleBoletoEmail>(input
    => input.Item2.ControleBoletosEmail
                  .Where(x => x.Id == input.Item1)
                  .SingleOrDefault()).Memoize();
  }
}
