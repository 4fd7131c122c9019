/*
 * Records a purchase-order history row inside a transaction after checking that the purchase order
 * exists. Executar opens the transaction, validates, writes through _GravarHistorioPedido or
 * builds an E000A error, and commits. An exception rolls back and is returned as a logged error
 * result. The write copies CodigoFilial from the order's latest history row and falls back to the
 * purchase order itself. _ObterPedidoCompra fetches that order by the (number, context) tuple
 * during validation and again in the write.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Validacoes;
using HistoricoPedidoCompraModel = Enterprise.Models.HistoricoPedidoCompra;

namespace Enterprise.UseCases.HistoricoPedidoCompra
{
  public record GerarHistoricoPedidoCompraInput
  {
    public int NumeroPedido { get; set; }
    public string Historico { get; set; }
    public int OidUsuario { get; set; }
  }

  public class GerarHistoricoPedidoCompra
  {
    private Log log = new Log("GerarHistoricoPedidoCompra", null, false, false);

    public ResultadoOperacao<HistoricoPedidoCompraModel> Executar(GerarHistoricoPedidoCompraInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
      try
      {
        transactionContext.BeginTransaction(dbContext);

        log.Info($"Gravando histórico Pedido Compra No: [{dados.NumeroPedido}]: {dados.Historico}");

        // Validation reads inside the transaction opened just above. A failed rule writes nothing
        // and still reaches Commit.
        var validacao = _ExecutarValidacoes(dados, dbContext);

        var resultado = validacao.DadosValidos switch
        {
          true => _GravarHistorioPedido(dados, dbContext),

          false => new()
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new()
            {
              CodigoErro = "E000A",
              Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacao.Mensagem } })
            }
          },
        };

        transactionContext.Commit();

        return resultado;
      }
      catch (Exception ex)
      {
        transactionContext.Rollback();

        // Any exception, including one from the lookups or SaveChanges, is turned into an error
        // result after Rollback instead of propagating.
        var resultado = Utils.ObterResultadoOperacaoParaExcecao<HistoricoPedidoCompraModel>.Obter(ex);

        log.Error("Erro ao gerar histórico pedido compra: " + resultado.Erro.Mensagem);

        return resultado;
      }
    }

    /// <summary>
    /// Four rules must hold: a positive order number, a positive user Oid, a non-blank Histórico,
    /// and an existing PedidoFornecedor for the number. Example: NumeroPedido 0 fails the first
    /// rule, so the result is the E000A error and nothing is written.
    /// </summary>
    public ResultadoValidacao<GerarHistoricoPedidoCompraInput> _ExecutarValidacoes(GerarHistoricoPedidoCompraInput dados, EnterpriseDBContext dbContext) =>
      new PipelineValidacoes<GerarHistoricoPedidoCompraInput>(dados).Adicionar(_ => dados.NumeroPedido > 0,
                                                                           _ => "O número do pedido de compra deve ser maior que 0.")
                                                                    .Adicionar(_ => dados.OidUsuario > 0,
                                                                           _ => "O Oid do usuário deve ser maior que 0.")
                                                                    .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Historico),
                                                                           _ => "O 'Histórico' não pode ser vazio.")
                                                                    .Adicionar(_ => _ObterPedidoCompra((dados.NumeroPedido, dbContext)) is not null,
                                                                           _ => $"Pedido de compra de número [{dados.NumeroPedido}] não encontrado.")
                                                                    .Executar();

    private ResultadoOperacao<HistoricoPedidoCompraModel> _GravarHistorioPedido(GerarHistoricoPedidoCompraInput dados, EnterpriseDBContext dbContext)
    {
      // Takes the latest history entry of the same purchase order by Data, or null when this is
      // its first entry.
      var historicoPedidoCompra = dbContext.HistoricosPedidosCompras
                                                            .Where(x => x.NumeroPedido == dados.NumeroPedido)
                                                            .OrderByDescending(x => x.Data)
                                                            .FirstOrDefault();

      dbContext.DisposeEntity(historicoPedidoCompra);

      // CodigoFilial comes from the latest history row when one exists, and otherwise from the
      // purchase order, which validation has already required to exist. CodigoSenhaLiberacao is
      // always empty here.
      var nota = new HistoricoPedidoCompraModel
      {
        OidUsuario = dados.OidUsuario,
        Historico = dados.Historico,
        NumeroPedido = dados.NumeroPedido,
        Data = new ObterDataHoraBD().Executar(dbContext),
        CodigoFilial = historicoPedidoCompra?.CodigoFilial ?? _ObterPedidoCompra((dados.NumeroPedido, dbContext)).CodigoFilial,
        CodigoSenhaLiberacao = string.Empty,
      };

      dbContext.Add(nota);
      dbContext.SaveChanges();

      // Reports SUCESSO whenever SaveChanges returns; a failed save throws to Executar's catch.
      return new()
      {
        Resultado = nota,
        Status = StatusOperacao.SUCESSO
      };
    }

    /// <summary>
    /// Fetches the purchase order by NumeroPedido with SingleOrDefault, which gives null when it is
    /// missing and throws when several match. The order is passed to DisposeEntity before it is
    /// returned.
    /// </summary>
    private Func<(int, EnterpriseDBContext), Models.PedidoFornecedor> _ObterPedidoCompra = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), Models.PedidoFornecedor>(input =>
    {
      var pedido = input.Item2.PedidosFornecedores.Where(o => o.NumeroPedido == input.Item1).SingleOrDefault();

      input.Item2.DisposeEntity(pedido);

      return pedido;
    }).Memoize();
  }
}
