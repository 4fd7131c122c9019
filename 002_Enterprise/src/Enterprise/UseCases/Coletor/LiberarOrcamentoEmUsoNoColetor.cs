/*
 * Releases one order's load from use on the collector, inside a single transaction. Executar opens
 * the transaction and runs _ExecutarValidacoes. Only when the checks pass does it call
 * _ContinuarAposValidacoes, which releases each pending billed item in a fixed order: the lot-less
 * conference record, then the per-lot conference records, then the billed item itself. After the
 * items it clears the order's own status. The order and item lookups are MemoizeOneArgument
 * functions that validation and release both call with the same tuple key, and any exception rolls
 * the transaction back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Coletor.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Coletor;
using Carga = Enterprise.Models.Carga;
using Pedido = Enterprise.Models.Pedido;

public class LiberarOrcamentoEmUsoNoColetor
{
    /// <summary>
    /// Pending billed items of one order within one load, meaning rows with neither a cancellation
    /// date nor a billing date. The single argument is a tuple that includes the context, and
    /// validation and release build the same tuple for the same order and load.
    /// </summary>
    private Func<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>> _ObterItensFaturadosPedidoCarga = new MemoizeOneArgument<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>>(
        input =>
        {
            var itensFaturados = input.dbContext.ItensFaturados
                .Where(i => i.NumeroPedido == input.numeroPedido)
                .Where(i => i.NumeroCarga == input.numeroCarga)
                .Where(i => i.DataCancelamento == null && i.DataFaturamento == null)
                .ToList();
            return itensFaturados;
        }).Memoize();

    private Func<(int numeroPedido, EnterpriseDBContext dbContext), Pedido?> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Pedido?>(
        (input) =>
        {
            // SingleOrDefault returns null when no order has this number and throws when more than
            // one does; that exception reaches the catch in Executar.
            var pedido = input.dbContext.Pedidos.Where(x => x.NumeroPedido == input.numeroPedido).SingleOrDefault();
            input.dbContext.DisposeEntity(pedido);
            return pedido;
        }).Memoize();

    public Carga? _ObterCarga(int numeroCarga, EnterpriseDBContext dbContext)
    {
        var carga = dbContext.Cargas
            .Where(x => x.NumeroLista == numeroCarga)
            .SingleOrDefault();
        dbContext.DisposeEntity(carga);
        return carga;
    }

    public List<ItemPedidoComplemento> _ObterComplementoItensPedido(int numeroPedido, EnterpriseDBContext dbContext)
    {
        var complemento = dbContext.ItensPedidosComplemento
            .Where(i => i.NumeroPedido == numeroPedido)
            .ToList();
        return complemento;
    }

    public List<ConfereSaidaSemLote> _ObterItensConfereSemLote(int numeroPedido, EnterpriseDBContext dbContext)
    {
        var conferenciaItens = dbContext.ConferenciasItensSemLote
            .Where(i => i.NumeroPedido == numeroPedido)
            .ToList();
        return conferenciaItens;
    }

    /// <summary>
    /// Checks are added in this order: both numbers positive, the order exists, the load has
    /// pending items for the order, and at least one of those items has a trimmed maintenance
    /// status of "C". The last three messages are built by lambdas that put the numbers into the
    /// text.
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(
        int numeroPedido,
        int numeroCarga,
        EnterpriseDBContext dbContext
        )
    {

        var validacoes = new PipelineValidacoes<int>(numeroPedido)
            .Adicionar(
                _ => numeroPedido > 0,
                "O número do pedido deve ser maior que 0."
            )
            .Adicionar(
                _ => numeroCarga > 0,
                "O número da carga deve ser maior que 0."
            )
            .Adicionar(
                _ => _ObterPedido((numeroPedido, dbContext)) != null,
                _ => $"Pedido [{numeroPedido}] não encontrado."
            )
            .Adicionar(
                _ => _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext)).Count > 0,
                 _ => $"Carga [{numeroCarga}] não encontrada para o pedido [{numeroPedido}]."
            )
            .Adicionar(
                _ => _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext))
                    .Any(i => i.SituacaoManutencao.Trim() == "C"),
                _ => $"Carga [{numeroCarga}] do pedido [{numeroPedido}] não está em uso no coletor. Status não pode ser alterado."
            );

        return validacoes.Executar();
    }

    public ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput> Executar(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // The transaction is opened before validation, so the validation reads and the later
            // writes run inside it.
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<int> validacoes = _ExecutarValidacoes(numeroPedido, numeroCarga, dbContext);

            ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput> resultadoOperacao = (validacoes.DadosValidos)
                ? _ContinuarAposValidacoes(numeroPedido, numeroCarga, dbContext)
                : new ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro()
                            .Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                    }
                };

            // Commit also runs on the validation-failure branch, where no save has been issued.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<LiberarOrcamentoEmUsoNoColetorOutput>.Obter(e);
        }
    }

    public void _LiberarConferenciaItemSemLote(int numeroCarga, ItemPedido itemPedido, ItemFaturado itemFaturado, EnterpriseDBContext dbContext)
    {
        // The branch comes from the order item. Example: CodigoFilialRetirada of "  " is blank, so
        // matching falls back to CodigoFilial.
        var itemConferencia = dbContext.ConferenciasItensSemLote
            .Where(x => ((!string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada))
                ? x.CodigoFilial == itemPedido.CodigoFilialRetirada
                : x.CodigoFilial == itemPedido.CodigoFilial)
                && x.NumeroPedido == itemFaturado.NumeroPedido
                && x.CodigoProduto == itemFaturado.CodigoProduto
                && x.NumeroItem == itemFaturado.Item
            )
            .SingleOrDefault();

        // An item with no lot-less conference record has nothing to release here.
        if (itemConferencia == null) return;

        // An empty Situacao is the released state, the same value written to the billed item's
        // maintenance status.
        itemConferencia.Situacao = "";

        dbContext.SaveOrUpdateEntity(itemConferencia);
    }

    public void _LiberarConferenciaItemComLote(int numeroCarga, ItemPedido itemPedido, ItemFaturado itemFaturado, LiberarOrcamentoEmUsoNoColetorOutput resultado, EnterpriseDBContext dbContext)
    {
        var reservasLotes = dbContext.ReservasLotesProdutos
            .Where(x => ((!string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada))
                ? x.CodigoFilial == itemPedido.CodigoFilialRetirada
                : x.CodigoFilial == itemPedido.CodigoFilial)
                && x.NumeroPedido == itemFaturado.NumeroPedido
                && x.CodigoProduto == itemFaturado.CodigoProduto
                && x.Item == itemFaturado.Item
            )
            .ToList();

        // Each reserved lot is matched to its conference record by item number and internal lot.
        // Item 3 with two reserved lots, both having records, adds 3 to NumeroItensComLoteAfetados
        // twice.
        reservasLotes.ForEach(reserva =>
        {
            var conferenciaItem = dbContext.ConferenciasItensComLote
                .Where(x => x.NumeroItem == reserva.Item && x.LoteInterno == reserva.LoteInterno)
                .SingleOrDefault();

            if (conferenciaItem != null)
            {
                resultado.NumeroItensComLoteAfetados.Add(itemFaturado.Item);

                conferenciaItem.Situacao = "";

                dbContext.SaveOrUpdateEntity(conferenciaItem);
            }
        });
    }

    public void _LiberarConferenciaItensFaturados(ItemFaturado itemFaturado, LiberarOrcamentoEmUsoNoColetorOutput resultado, EnterpriseDBContext dbContext)
    {

        // Every pending billed item of the load is recorded here, whether or not it had conference
        // records.
        resultado.NumeroItensAfetados.Add(itemFaturado.Item);

        // Clearing "C" together with the user, station, program and date of the change releases
        // the item. A second run on the same load then fails the last validation, because no
        // pending item is still "C".
        itemFaturado.SituacaoManutencao = "";
        itemFaturado.UsuarioAlterouSitucaoManutencao = "";
        itemFaturado.EstacaoAlterouSitucaoManutencao = "";
        itemFaturado.ProgramaAlterouSitucaoManutencao = "";
        itemFaturado.DataAlterouSitucaoManutencao = null;

        dbContext.SaveOrUpdateEntity(itemFaturado);
    }

    public ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput> _ContinuarAposValidacoes(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext)
    {
        LiberarOrcamentoEmUsoNoColetorOutput resultado = new LiberarOrcamentoEmUsoNoColetorOutput
        {
            NumeroPedido = numeroPedido,
            NumeroListaCarga = numeroCarga,
            NumeroItensAfetados = new List<int>(),
            NumeroItensComLoteAfetados = new List<int>()
        };

        // Same tuple as in validation, so the loop walks the items that the checks were run
        // against.
        List<ItemFaturado> itensFaturado = _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext));

        itensFaturado.ForEach(item =>
        {

            // The order item row is found by item number alone; its branch codes drive the
            // conference lookups below.
            var itemPedido = dbContext.ItensPedidos
                .Where(x => x.NumeroItem == item.Item)
                .SingleOrDefault();

            // The lot-less record, then the lot records, then the billed item. The last two calls
            // append to the result lists.
            _LiberarConferenciaItemSemLote(numeroCarga, itemPedido, item, dbContext);
            _LiberarConferenciaItemComLote(numeroCarga, itemPedido, item, resultado, dbContext);
            _LiberarConferenciaItensFaturados(item, resultado, dbContext);

        });

        // The order status is cleared only after every item of the load has been released.
        _LiberarSituacaoPedido(numeroPedido, dbContext);

        return new ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput>
        {
            Resultado = resultado,
            Status = StatusOperacao.SUCESSO
        };
    }

    private void _LiberarSituacaoPedido(int numeroPedido, EnterpriseDBContext dbContext)
    {
        // The order is non-null here because this path runs only after validation has confirmed
        // that it exists.
        var objPedido = _ObterPedido((numeroPedido, dbContext));

        objPedido.SituacaoManutencao = "";

        // Update marks the order as modified, attaching it if it is untracked, and SaveChanges
        // writes it, unlike the SaveOrUpdateEntity calls used for the items.
        dbContext.Update(objPedido);
        dbContext.SaveChanges();
    }
}
