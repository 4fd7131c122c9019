/*
 * Replicates an order item's split onto the production order of that item's order. The public
 * entry method validates the input, loads the split item and any new items, then either updates
 * the split item's quantity link on the active production order or creates it. It also adds a link
 * for each new item and writes one history entry for the order and one for the production order.
 * All writes sit in the change tracker until a single SaveChanges inside the transaction. The
 * lookup delegates are shared by validation and the main path.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Validacoes;
using OrdemProducaoEntity = Enterprise.Models.OrdemProducao;

namespace Enterprise.UseCases.OrdemProducao;

using Enterprise.Models;

public class ReplicarDesdobramentoDoItemParaOrdemDeProducao
{
    /// <summary>
    /// Opens the transaction before validating, so every database read and write in this call runs
    /// inside it.
    /// </summary>
    public ResultadoOperacao<Output> _(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // Returns before any entity is added if an item is missing or the order has no
            // non-cancelled production order.
            var resultadoValidacao = _ExecutarValidacoes(input, dbContext);

            if (!resultadoValidacao.DadosValidos)
            {
                return ResultadoOperacao<Output>.ErroValidacao(resultadoValidacao.Mensagem);
            }

            var itemDesdobrado = ObterItem(input.IdItemDesdobrado, dbContext);
             
            var numeroPedido = itemDesdobrado.NumeroPedido;

            // A null IdsNovosItens is treated as an empty list, so only the split item's link is
            // touched.
            var itensNovos = (input.IdsNovosItens ?? []).Select((idNovoItem) => ObterItem(idNovoItem, dbContext)).ToList();

            // Searches by IdItemPedido, which matches the split item's NumeroItem, because
            // ObterItem filters on NumeroItem.
            var ordemProducaoItemPedido = dbContext.OrdemProducaoItensPedido
                .Where(i => i.IdItemPedido == input.IdItemDesdobrado)
                .FirstOrDefault();

            var ordemProducao = ObterOrdemProducaoAtiva(numeroPedido, dbContext);

            // Example: item 10 drops from 5 to 3 units. If a link row already exists, its quantity
            // becomes 3. Otherwise a new row with quantity 3 is added under the active production
            // order.
            if (ordemProducaoItemPedido == null)
            {
                dbContext.OrdemProducaoItensPedido.Add(new OrdemProducaoItemPedido
                {
                    NumeroPedido = numeroPedido,
                    IdItemPedido = itemDesdobrado.NumeroItem,
                    Quantidade = itemDesdobrado.Quantidade,
                    IdOrdemProducao = ordemProducao.Id
                });
            }
            else
            {
                ordemProducaoItemPedido.Quantidade = itemDesdobrado.Quantidade;
            }

            // Each new item always gets a fresh link row, with no check for an existing one, under
            // the same production order as the split item.
            foreach (var itemNovo in itensNovos)
            {
                dbContext.OrdemProducaoItensPedido.Add(new OrdemProducaoItemPedido
                {
                    NumeroPedido = numeroPedido,
                    IdItemPedido = itemNovo.NumeroItem,
                    Quantidade = itemNovo.Quantidade,
                    IdOrdemProducao = ordemProducao.Id
                });
            }

            // Both history entries are only added to the context here and are written by the
            // SaveChanges below.
            _CriarHistoricoPedido(numeroPedido, itemDesdobrado.CodigoProduto, ordemProducao.Id, input, dbContext);

            _CriarHistoricoOrdemDeProducao(numeroPedido, itemDesdobrado.CodigoProduto, input, dbContext);

            // SaveChanges must come before Commit so the pending rows are written inside the open
            // transaction.
            dbContext.SaveChanges();

            transactionContext.Commit();

            return ResultadoOperacao<Output>.Sucesso(null);
        }
        catch (Exception excecao)
        {
            // Any exception in the try block, including one from SaveChanges, rolls back the
            // transaction and is turned into a failed result.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    public Func<int, EnterpriseDBContext, ItemPedido> ObterItem = new Memoize<int, EnterpriseDBContext, ItemPedido>((idItem, dbContext) =>
    {
        return dbContext.ItensPedidos
                   .Where(i => i.NumeroItem == idItem)
                   .FirstOrDefault();
    })._();

    /// <summary>
    /// Takes the first production order for the order number whose situation is not CANCELADA.
    /// </summary>
    public Func<int, EnterpriseDBContext, OrdemProducaoEntity> ObterOrdemProducaoAtiva = new Memoize<int, EnterpriseDBContext, OrdemProducaoEntity>((numeroPedido, dbContext) =>
    {
        return dbContext.OrdensProducao
            .Where(o => o.NumeroPedido == numeroPedido && o.OidSituacao != Oid.SituacaoOrdemProducao.CANCELADA)
            .FirstOrDefault();
    })._();

    public Func<int, EnterpriseDBContext, Pedido> ObterPedido = new Memoize<int, EnterpriseDBContext, Pedido>((numeroPedido, dbContext) =>
    {
        return dbContext.Pedidos
            .Where(p => p.NumeroPedido == numeroPedido)
            .FirstOrDefault();
    })._();


    /// <summary>
    /// Copies branch, sale and conferencia situations, and salesperson from the order, so the order
    /// must exist.
    /// </summary>
    public void _CriarHistoricoPedido(int numeroPedido, string codigoProduto, int idOrdemProducao, Input input, EnterpriseDBContext dbContext)
    {
        var pedido = ObterPedido(numeroPedido, dbContext);

        dbContext.HistoricosPedidos.Add(new HistoricoPedido
        {
            Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
            Data = DateTime.Now,
            CodigoFilial = pedido.Filial,
            OidUsuario = input.OidUsuario,
            SituacaoVenda = pedido.SituacaoVenda,
            SituacaoConferencia = pedido.SituacaoConferencia,
            TipoLiberacao = string.Empty,
            NumeroPedido = numeroPedido,
            Historico = $"Foi realizado o desdobramento de item do produto {codigoProduto}, relacionado à ordem de produção {idOrdemProducao} - {input.VersaoSistema}-{input.NomeSistema}",
            CodigoSenhaLiberacao = string.Empty,
            CodigoVendedor = pedido.CodigoVendedor
        });
    }

    /// <summary>
    /// Looks up the active production order again by order number and records its current situation
    /// alongside the message.
    /// </summary>
    public void _CriarHistoricoOrdemDeProducao(int numeroPedido, string codigoProduto, Input input, EnterpriseDBContext dbContext)
    {
        var ordemProducao = ObterOrdemProducaoAtiva(numeroPedido, dbContext);

        dbContext.HistoricosOrdemProducao.Add(new HistoricoOrdemProducao
        {
            IdOrdemProducao = ordemProducao.Id,
            OidSituacao = ordemProducao.OidSituacao,
            Historico = $"Foi realizado o desdobramento de item do produto " + codigoProduto,
            CodigoSenha = string.Empty,
            Data = System.DateTime.Now,
            OidUsuario = input.OidUsuario
        });
    }


    public ResultadoValidacao<Input> _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        var pipelineValidacoes = new PipelineValidacoes<Input>()
            .Adicionar(_ => ObterItem(input.IdItemDesdobrado, dbContext) != null, $"Item {input.IdItemDesdobrado} nao encontrado");
            
        // Adds one existence check per new item id, each with its own message.
        foreach (var idNovoItem in input.IdsNovosItens ?? [])
        {
            pipelineValidacoes.Adicionar(_ => ObterItem(idNovoItem, dbContext) != null, $"Item {idNovoItem} nao encontrado");
        }


        // The message is built by a second delegate, which also reads the split item's order
        // number.
        pipelineValidacoes.Adicionar(_ =>
        {
            var idPedido = ObterItem(input.IdItemDesdobrado, dbContext).NumeroPedido;
            return ObterOrdemProducaoAtiva(idPedido, dbContext) != null;
        }, _ =>
        {
            var numeroPedido = ObterItem(input.IdItemDesdobrado, dbContext).NumeroPedido;
            return $"Não foi encontrada ordem de produção ativa para o pedido {numeroPedido}";
        });       

        return pipelineValidacoes.Executar();
    }

    public record Input
    {
        public int IdItemDesdobrado { get; set; }
        /// <summary>
        /// May be null; both validation and the main path treat null as no new items.
        /// </summary>
        public List<int>? IdsNovosItens { get; set; }
        public int OidUsuario { get; set; }
        public string NomeSistema { get; set; }
        public string VersaoSistema { get; set; }
    }

    public record Output();
}
