/*
 * Records that an order item's pickup branch was changed, without altering the item itself. Within
 * one transaction it looks up the item, adds one history entry to the item's order and one to that
 * order's non-cancelled production order, then saves and commits. The three lookups are memoized
 * delegate fields shared by both history helpers. The helpers must run after the item lookup
 * because they need its order number.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;

namespace Enterprise.UseCases.OrdemProducao;

using Enterprise.Models;

public class RegistrarTrocaFilialRetiradaDeItemComOrdemDeProducao
{
    /// <summary>
    /// Returns success with a null output once both entries are saved. Any exception, including one
    /// from dereferencing a lookup that returned null, rolls back the transaction and becomes a
    /// failure result.
    /// </summary>
    public ResultadoOperacao<Output?> _(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // IdItem is matched against the item's NumeroItem column.
            var item = ObterItem(input.IdItem, dbContext);
            var numeroPedido = item.NumeroPedido;

            _CriarHistoricoPedido(numeroPedido, item.CodigoProduto, input, dbContext);
            _CriarHistoricoOrdemDeProducao(numeroPedido, item.CodigoProduto, input, dbContext);

            // Both history entries are only staged until this save, so a failure earlier writes
            // nothing.
            dbContext.SaveChanges();

            transactionContext.Commit();

            return ResultadoOperacao<Output>.Sucesso(null);
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    public Func<int, EnterpriseDBContext, Pedido?> ObterPedido = new Memoize<int, EnterpriseDBContext, Pedido?>((numeroPedido, dbContext) =>
        dbContext.Pedidos
            .Where(p => p.NumeroPedido == numeroPedido)
            .FirstOrDefault()
    )._();

    public Func<int, EnterpriseDBContext, ItemPedido?> ObterItem = new Memoize<int, EnterpriseDBContext, ItemPedido?>((idItem, dbContext) =>
        dbContext.ItensPedidos
            .Where(i => i.NumeroItem == idItem)
            .FirstOrDefault()
    )._();

    /// <summary>
    /// Takes the first production order of the order whose situation is not CANCELADA.
    /// </summary>
    public Func<int, EnterpriseDBContext, Models.OrdemProducao?> ObterOrdemProducaoAtiva = new Memoize<int, EnterpriseDBContext, Models.OrdemProducao?>((numeroPedido, dbContext) =>
        dbContext.OrdensProducao
            .Where(o => o.NumeroPedido == numeroPedido && o.OidSituacao != Oid.SituacaoOrdemProducao.CANCELADA)
            .FirstOrDefault()
    )._();

    /// <summary>
    /// Copies branch, situations and seller from the current order into the entry. The message ends
    /// with the input's version, then a hyphen, then the system name.
    /// </summary>
    public void _CriarHistoricoPedido(int numeroPedido, string codigoProduto, Input input, EnterpriseDBContext dbContext)
    {
        var pedido = ObterPedido(numeroPedido, dbContext);
        var ordemProducao = ObterOrdemProducaoAtiva(numeroPedido, dbContext);

        dbContext.HistoricosPedidos.Add(new HistoricoPedido()
        {
            Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
            Data = DateTime.Now,
            CodigoFilial = pedido.Filial,
            OidUsuario = input.OidUsuario,
            SituacaoVenda = pedido.SituacaoVenda,
            SituacaoConferencia = pedido.SituacaoConferencia,
            TipoLiberacao = string.Empty,
            NumeroPedido = numeroPedido,
            Historico = $"Foi realizada a troca do local de retirada do produto {codigoProduto}, relacionado a ordem de produção {ordemProducao.Id} - {input.VersaoSistema}-{input.NomeSistema}",
            CodigoSenhaLiberacao = string.Empty,
            CodigoVendedor = pedido.CodigoVendedor
        });
    }

    /// <summary>
    /// Stores the old and new branch codes and the production order's current situation.
    /// </summary>
    public void _CriarHistoricoOrdemDeProducao(int numeroPedido, string codigoProduto, Input input, EnterpriseDBContext dbContext)
    {
        var ordemProducao = ObterOrdemProducaoAtiva(numeroPedido, dbContext);

        dbContext.HistoricosOrdemProducao.Add(new HistoricoOrdemProducao()
        {
            IdOrdemProducao = ordemProducao.Id,
            OidSituacao = ordemProducao.OidSituacao,
            Historico = $"Foi realizada a troca do local de retirada do produto {codigoProduto} De: {input.CodigoFilialRetiradaAnterior} -  Para: {input.CodigoFilialRetiradaNova}",
            CodigoSenha = string.Empty,
            Data = DateTime.Now,
            OidUsuario = input.OidUsuario,
        });
    }

    public record Input
    {
        public int IdItem { get; set; }
        /// <summary>
        /// Used only as text in the history; nothing here writes the new branch onto the item.
        /// </summary>
        public string CodigoFilialRetiradaAnterior { get; set; }
        public string CodigoFilialRetiradaNova { get; set; }
        public int OidUsuario { get; set; }
        public string? NomeSistema { get; set; }
        public string? VersaoSistema { get; set; }
    }

    public record Output;
}
