/*
 * Builds a list of order rows showing separation and conference dates, along with the names of the
 * separator and checker linked to each order item. Executar validates the input and then hands it
 * to _ContinuarAposValidacoes. That method composes one deferred query over order items, register
 * sales and invoice data, and narrows it step by step from the Input fields. The query only runs
 * when the result list is built, and its rows are then merged in memory per order and person. Any
 * exception along the way becomes a failure result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Separacao;

public class ObterPedidosSeparacaoConferencia
{
  /// <summary>
  /// Returns one of three results: a success with the rows; a failure with code E000A when
  /// validation rejects the input; or whatever ObterResultadoOperacaoParaExcecao builds from a
  /// thrown exception, including database errors raised while the query runs.
  /// </summary>
  public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
  {
    try
    {
      if (!_ExecutarValidacoes(input, out var erroSistema))
      {
        return ResultadoOperacao<Output>.Falha(erroSistema);
      }

      return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
    }
    catch (Exception ex)
    {
      return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
    }
  }

  /// <summary>
  /// The only rule checked is that input is not null. The pipeline's message is put in place of the
  /// %mensagem placeholder in the E000A text.
  /// </summary>
  private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
  {
    var pipeline = new PipelineValidacoes<Input>(input)
      .Adicionar(p => p is not null, "Dados de entrada inválidos.");
    var resultadoValidacao = pipeline.Executar();

    if (!resultadoValidacao.DadosValidos)
    {
      erroSistema = new ErroSistema()
      {
        CodigoErro = "E000A",
        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
        {
          { "%mensagem", resultadoValidacao.Mensagem }
        })
      };
      return false;
    }

    // An out parameter must be assigned on every path, so the success path sets it to its default
    // value.
    erroSistema = default;
    return true;
  }

  private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
  {
    // Joins each order item to the register sale with the same order number. It then left-joins
    // the item table twice, by the separator and checker references in the item complement, so an
    // item with no matching person is kept with a null entry for that person.
    var itensPedidosComposicao = dbContext.ItensPedidos.Join(
      dbContext.VendasRegistradasCaixa,
      a => a.Pedido.NumeroPedido,
      b => b.NumeroPedido,
      (a, b) => new
      {
        ItemPedido = a,
        VendaRegistradaCaixa = b
      })
      .GroupJoin((from p in dbContext.Itens
                  where p.Oid > 7
                  select p),
      a => a.ItemPedido.Complemento.Rseparador,
      b => b.Oid,
      (a, c) => new
      {
        a.ItemPedido,
        a.VendaRegistradaCaixa,
        Separador = c
      })
      .SelectMany(p => p.Separador.DefaultIfEmpty(), (a, b) => new
      {
        a.ItemPedido,
        a.VendaRegistradaCaixa,
        Separador = b
      })
      .GroupJoin((from p in dbContext.Itens
                  where p.Oid > 7
                  select p),
      a => a.ItemPedido.Complemento.Rconferente,
      b => b.Oid,
      (a, c) => new
      {
        a.ItemPedido,
        a.VendaRegistradaCaixa,
        a.Separador,
        Conferente = c
      })
      .SelectMany(p => p.Conferente.DefaultIfEmpty(), (a, b) => new
      {
        a.ItemPedido,
        a.VendaRegistradaCaixa,
        a.Separador,
        Conferente = b
      })
      .Where(p => dbContext.ItensFaturados.Any(q => q.Item == p.ItemPedido.NumeroItem))
      .Where(p => new[]
      {
        Constantes.SituacaoConferenciaItem.AGUARDANDO_CONFERENCIA,
        Constantes.SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA,
        Constantes.SituacaoConferenciaItem.EM_PROCESSO_DE_SEPARACAO
      }.Contains(p.ItemPedido.Complemento.SituacaoConferencia))
      .Where(p => !dbContext.ItensPedidos.Join(
        dbContext.ComplementosNotaFiscalSaida,
        a => a.NumeroOrdemNotaFiscalFaturamento,
        b => b.NumeroOrdem,
        (a, b) => new
        {
          ItemPedido = a,
          ComplementoNotaFiscalSaida = b
        })
      .Where(q => q.ItemPedido.NumeroPedido == p.ItemPedido.Pedido.NumeroPedido)
      .Where(q => q.ItemPedido.SituacaoFaturamento == 1)
      .Where(q => q.ComplementoNotaFiscalSaida.Itinerario > 0).Any());

    // When Estorno is set, only items with at least one separation or conference date are
    // returned. Otherwise an item must have sale state "2", a billing state other than 2,
    // DispensaSeparacao other than 1 and no conference end date.
    if (input.Estorno)
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p =>
        p.ItemPedido.Complemento.DataInicioSeparacao != null ||
        p.ItemPedido.Complemento.DataFimSeparacao != null ||
        p.ItemPedido.Complemento.DataInicioConferencia != null ||
        p.ItemPedido.Complemento.DataFimConferencia != null);
    }
    else
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p =>
        p.ItemPedido.Pedido.SituacaoVenda == "2" &&
        p.ItemPedido.SituacaoFaturamento != 2 &&
        p.ItemPedido.Complemento.DispensaSeparacao != 1 &&
        p.ItemPedido.Complemento.DataFimConferencia == null);
    }

    // Because && binds tighter than ||, an item matches in two cases: its own pickup branch is set
    // and equals the input, or it has no pickup branch and its sale branch equals the input.
    if (!string.IsNullOrWhiteSpace(input.CodigoFilialRetirada))
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p =>
        !string.IsNullOrWhiteSpace(p.ItemPedido.CodigoFilialRetirada)
          && p.ItemPedido.CodigoFilialRetirada == input.CodigoFilialRetirada ||
        string.IsNullOrWhiteSpace(p.ItemPedido.CodigoFilialRetirada)
        && p.ItemPedido.CodigoFilial == input.CodigoFilialRetirada);
    }

    if (input.NumeroPedido > 7)
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => p.ItemPedido.Pedido.NumeroPedido == input.NumeroPedido);
    }

    if (input.CodigosFiliaisVenda is not null && input.CodigosFiliaisVenda.Count > 0)
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => input.CodigosFiliaisVenda.Contains(p.ItemPedido.CodigoFilial));
    }

    // Both sides are cut to .Date, so the bounds cover whole days. For example, a final date of
    // the 10th at 00:00 still includes a sale at 23:59 that day.
    if (input.DataInicialVenda.HasValue)
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => p.VendaRegistradaCaixa.DataVenda.Date >= input.DataInicialVenda.Value.Date);
    }

    if (input.DataFinalVenda.HasValue)
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => p.VendaRegistradaCaixa.DataVenda.Date <= input.DataFinalVenda.Value.Date);
    }

    // A blank SituacaoManutencao does not turn this filter off. Instead it keeps only orders whose
    // own maintenance state is blank.
    if (string.IsNullOrWhiteSpace(input.SituacaoManutencao))
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => string.IsNullOrWhiteSpace(p.ItemPedido.Pedido.SituacaoManutencao));
    }
    else
    {
      itensPedidosComposicao = itensPedidosComposicao.Where(p => p.ItemPedido.Pedido.SituacaoManutencao == input.SituacaoManutencao);
    }

    // The query first runs here. Distinct removes identical rows in the database, and AsEnumerable
    // moves the rest to memory. GroupBy then merges rows of one order that share names and
    // OrdemExibicao, taking the earliest non-null value of each date. A date stays null only when
    // every row in the group lacks it.
    return new Output()
    {
      Itens = (from p in itensPedidosComposicao
               select new OutputItem()
               {
                 // Ranks progress: 3 once conference has started, else 2 once separation has
                 // ended, else 1 once separation has started, else 0. For example, an item with
                 // only DataInicioSeparacao set gets 1.
                 NumeroPedido = p.ItemPedido.Pedido.NumeroPedido,
                 CodigoFilialVenda = p.ItemPedido.Pedido.Filial,
                 Cliente = p.ItemPedido.Pedido.RazaoCliente.TrimEnd(),
                 Vendedor = p.ItemPedido.Pedido.Vendedor.Nome.TrimEnd(),
                 DataVenda = p.VendaRegistradaCaixa.DataVenda,
                 DataInicioSeparacao = p.ItemPedido.Complemento.DataInicioSeparacao,
                 DataFimSeparacao = p.ItemPedido.Complemento.DataFimSeparacao,
                 Separador = p.Separador.Nome.TrimEnd(),
                 DataInicioConferencia = p.ItemPedido.Complemento.DataInicioConferencia,
                 DataFimConferencia = p.ItemPedido.Complemento.DataFimConferencia,
                 Conferente = p.Conferente.Nome.TrimEnd(),
                 OrdemExibicao = p.ItemPedido.Complemento.DataInicioConferencia.HasValue ? 3 :
                 p.ItemPedido.Complemento.DataFimSeparacao.HasValue ? 2 :
                 p.ItemPedido.Complemento.DataInicioSeparacao.HasValue ? 1 : 0,
               })
        .Distinct()
        .AsEnumerable()
        .GroupBy(p => new
        {
          p.NumeroPedido,
          p.CodigoFilialVenda,
          p.Cliente,
          p.Vendedor,
          p.DataVenda,
          p.Separador,
          p.Conferente,
          p.OrdemExibicao
        })
        .Select(p => new OutputItem()
        {
          NumeroPedido = p.Key.NumeroPedido,
          CodigoFilialVenda = p.Key.CodigoFilialVenda,
          Cliente = p.Key.Cliente,
          Vendedor = p.Key.Vendedor,
          DataVenda = p.Key.DataVenda,
          DataInicioSeparacao = p.Min(x => x.DataInicioSeparacao),
          DataFimSeparacao = p.Min(x => x.DataFimSeparacao),
          Separador = p.Key.Separador,
          DataInicioConferencia = p.Min(x => x.DataInicioConferencia),
          DataFimConferencia = p.Min(x => x.DataFimConferencia),
          Conferente = p.Key.Conferente,
          OrdemExibicao = p.Key.OrdemExibicao,
        }).ToList()
    };
  }

  /// <summary>
  /// Every filter is optional. A blank pickup branch, a null or empty CodigosFiliaisVenda list and
  /// null dates each leave the query unnarrowed on that field, while Estorno switches between the
  /// two state filters.
  /// </summary>
  public record Input()
  {
    public string? CodigoFilialRetirada { get; set; }
    public int? NumeroPedido { get; set; }
    public List<string>? CodigosFiliaisVenda { get; set; }
    public DateTime? DataInicialVenda { get; set; }
    public DateTime? DataFinalVenda { get; set; }
    public string? SituacaoManutencao { get; set; }
    public bool Estorno { get; set; }
  }

  public record Output()
  {
    /// <summary>
    /// On success this is the list built by ToList, so it is empty rather than null when nothing
    /// matches.
    /// </summary>
    public List<OutputItem> Itens { get; set; }
  }

  public record OutputItem()
  {
    public int NumeroPedido { get; set; }
    public string? CodigoFilialVenda { get; set; }
    public string? Cliente { get; set; }
    public string? Vendedor { get; set; }
    public DateTime DataVenda { get; set; }
    public DateTime? DataInicioSeparacao { get; set; }
    public DateTime? DataFimSeparacao { get; set; }
    public string? Separador { get; set; }
    public DateTime? DataInicioConferencia { get; set; }
    public DateTime? DataFimConferencia { get; set; }
    public string? Conferente { get; set; }
    /// <summary>
    /// Copied from the grouping key, so the same order can appear in several rows with different
    /// values.
    /// </summary>
    public int OrdemExibicao { get; set; }
  }
}
