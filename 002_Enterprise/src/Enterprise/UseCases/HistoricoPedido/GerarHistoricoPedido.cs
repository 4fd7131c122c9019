/*
 * Appends an order history row, copying most fields from the order's latest history entry and
 * filling defaults when there is none. Unlike the other history writers, it opens no transaction
 * and takes its database context from the input record. Executar passes successful results through
 * and wraps failed ones in an E000B error. Exceptions become an error result that is logged.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;

namespace Enterprise.UseCases.HistoricoPedido
{
  public record GerarHistoricoPedidoInput
  {
    public int NumeroPedido { get; set; }
    public string Historico { get; set; }
    public int OidUsuario { get; set; }
    public EnterpriseDBContext DbContext { get; set; }
  }

  public class GerarHistoricoPedido
  {
    private Log log = new Log("GerarHistoricoPedido", null, false, false);

    public ResultadoOperacao<Models.HistoricoPedido> Executar(GerarHistoricoPedidoInput dados)
    {
      try
      {
        log.Info($"Gravando histórico Pedido No: [{dados.NumeroPedido}]: {dados.Historico}");

        var resultado = _GravarHistoricoPedido(dados);

        return resultado.Status switch
        {
          StatusOperacao.SUCESSO => resultado,

          _ => new()
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new()
            {
              CodigoErro = "E000B",
              Mensagem = new Erros.ObterMensagemErro().Executar("E000E", new() { { "%mensagem", resultado.Erro.Mensagem } })
            }
          },
        };
      }
      catch (Exception ex)
      {
        var resultado = Utils.ObterResultadoOperacaoParaExcecao<Models.HistoricoPedido>.Obter(ex);

        log.Error("Erro ao gerar histórico pedido: " + resultado.Erro.Mensagem);

        return resultado;
      }
    }

    private ResultadoOperacao<Models.HistoricoPedido> _GravarHistoricoPedido(GerarHistoricoPedidoInput dados)
    {
      // Picks the most recent history row for the order by Data. It is null when the order has no
      // history yet, which the ?. chains below handle.
      var historicoPedido = dados.DbContext.HistoricosPedidos
                                                    .Where(x => x.NumeroPedido == dados.NumeroPedido)
                                                    .OrderByDescending(x => x.Data)
                                                    .FirstOrDefault();

      dados.DbContext.DisposeEntity(historicoPedido);

      // With no previous row the defaults apply: empty CodigoFilial, CodigoSenhaLiberacao,
      // TipoLiberacao and CodigoVendedor, SituacaoVenda "1", the default SituacaoConferencia and
      // the input order number. Oid and Data come from the database helpers.
      var historico = new Models.HistoricoPedido
      {
        Oid = new GerarOid().Executar<Models.HistoricoPedido>(dados.DbContext),
        Data = new ObterDataHoraBD().Executar(dados.DbContext),
        CodigoFilial = historicoPedido?.CodigoFilial ?? string.Empty,
        NumeroPedido = historicoPedido?.NumeroPedido ?? dados.NumeroPedido,
        OidUsuario = dados.OidUsuario,
        CodigoSenhaLiberacao = historicoPedido?.CodigoSenhaLiberacao ?? string.Empty,
        SituacaoVenda = historicoPedido?.SituacaoVenda ?? "1",
        SituacaoConferencia = historicoPedido?.SituacaoConferencia ?? default,
        TipoLiberacao = historicoPedido?.TipoLiberacao ?? string.Empty,
        Historico = dados.Historico,
        CodigoVendedor = historicoPedido?.CodigoVendedor ?? string.Empty,
      };

      dados.DbContext.Add(historico);
      dados.DbContext.SaveChanges();

      // Success depends on the generated Oid. A value above zero returns the row with SUCESSO;
      // otherwise Resultado is null and an E000E error names the history text.
      return new()
      {
        Resultado = historico.Oid > default(int) ? historico : null,
        Status = historico.Oid > default(int) ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
        Erro = historico.Oid > default(int) ? null : new()
        {
          CodigoErro = "E000E",
          Mensagem = $"Não foi possível gravar {dados.Historico} na tabela HistoricoPedido."
        }
      };
    }
  }
}
