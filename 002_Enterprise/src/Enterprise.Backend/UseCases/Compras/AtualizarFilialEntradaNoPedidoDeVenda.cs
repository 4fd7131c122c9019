/*
 * Changes the branch that receives one sales-order item and records the change in the order
 * history. Executar runs a validation pipeline and either returns an E000A error carrying the
 * pipeline message or calls _ContinuarAposValidacoes. That method loads the item, rewrites its
 * pickup, transfer and direct-billing fields, and saves. It then builds text listing the changed
 * fields and passes it to the order-history use case on the same context. Any exception becomes an
 * error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Compras;

public record AtualizarFilialEntradaNoPedidoDeVendaInput
{
    public string CodigoFilial { get; set; } = default!;
    public int NumeroPedido { get; set; } = default!;
    public int ItemPedido { get; set; } = default!;
}

public record AtualizarFilialEntradaNoPedidoDeVendaOutput
{
    public bool Resultado { get; set; }
}

public class AtualizarFilialEntradaNoPedidoDeVenda
{
    /// <summary>
    /// Item lookup by order and item number, wrapped in Memoize. Validation and the update step
    /// both call it with the same arguments and context.
    /// </summary>
    Func<int, int, EnterpriseDBContext, ItemPedido?> _ObteritemPedidoVenda =
        new Memoize<int, int, EnterpriseDBContext, ItemPedido?>((numeroPedido, itemPedido, dbContext)
        => dbContext.Set<ItemPedido>()
            .Where(x => x.NumeroPedido == numeroPedido && x.NumeroItem == itemPedido).FirstOrDefault())._();

    public ResultadoOperacao<AtualizarFilialEntradaNoPedidoDeVendaOutput>
        Executar(AtualizarFilialEntradaNoPedidoDeVendaInput input, EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoValidacao<AtualizarFilialEntradaNoPedidoDeVendaInput> validacoes =
                _ExecutarValidacoes(input, dbContext);

            return validacoes.DadosValidos
                ? _ContinuarAposValidacoes(input, dbContext)
                : new()
                {
                    Resultado = default,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro()
                            .Executar(
                                "E000A",
                                new() { { "%mensagem", validacoes.Mensagem } }
                            )
                    }
                };
        }
        catch (Exception exception)
        {
            return ObterResultadoOperacaoParaExcecao<AtualizarFilialEntradaNoPedidoDeVendaOutput>.Obter(exception);
        }
    }

    /// <summary>
    /// The checks run in order. The branch code must be longer than one character, both numbers
    /// must be positive, and the branch and the item must exist in the database.
    /// </summary>
    private ResultadoValidacao<AtualizarFilialEntradaNoPedidoDeVendaInput>
        _ExecutarValidacoes(AtualizarFilialEntradaNoPedidoDeVendaInput input, EnterpriseDBContext dbContext)
    => new PipelineValidacoes<AtualizarFilialEntradaNoPedidoDeVendaInput>(input)
        .Adicionar(r => r != null, "Input é null")
        .Adicionar(r => r.CodigoFilial.Length > 1, "Filial ogrigatória")
        .Adicionar(_ => _ObterFilial(input.CodigoFilial, dbContext) != null, _ => $"Filial [{input.CodigoFilial}] não encontrada.")
        .Adicionar(r => r.NumeroPedido > 0, "Numero do pedido obrigatório")
        .Adicionar(r => r.ItemPedido > 0, "Item do pedido obrigatório")
        .Adicionar(_ => _ObteritemPedidoVenda(input.NumeroPedido, input.ItemPedido, dbContext) != null,
            _ =>$"Item do pedido [{input.NumeroPedido} - {input.ItemPedido}] não encontrado.")
        .Executar();

    private ResultadoOperacao<AtualizarFilialEntradaNoPedidoDeVendaOutput> _ContinuarAposValidacoes(
        AtualizarFilialEntradaNoPedidoDeVendaInput input, EnterpriseDBContext dbContext)
    {
        // The null-forgiving operator relies on the item-exists validation having passed.
        var itemPedido = _ObteritemPedidoVenda(input.NumeroPedido, input.ItemPedido, dbContext)!;

        // Snapshot of the four branch-related fields before they change; the history text compares
        // against it.
        var idemOrigem = new ItemPedido()
        {
            CodigoFilial = itemPedido.CodigoFilial,
            CodigoFilialRetirada = itemPedido.CodigoFilialRetirada,
            FilialTransferencia = itemPedido.FilialTransferencia,
            FaturamentoDireto = itemPedido.FaturamentoDireto
        };

        #region "PC - PV - Faturamento"

        var filialNova = input.CodigoFilial;

        var semFilialRetirada = string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada);
        var semFilialTransferencia = string.IsNullOrWhiteSpace(itemPedido.FilialTransferencia);

        // With no pickup branch, choosing another branch moves the item's own branch into transfer
        // and sets direct billing. For example, item branch 01 and new branch 02 give transfer 01,
        // pickup 02 and direct billing 1.
        if (semFilialRetirada)
        {
            if (filialNova != itemPedido.CodigoFilial)
            {
                itemPedido.FilialTransferencia = itemPedido.CodigoFilial;
                itemPedido.CodigoFilialRetirada = filialNova;
                itemPedido.FaturamentoDireto = 1;
            }
        }
        else
        {
            // Pickup set but no transfer: the old pickup becomes the transfer branch. For example,
            // pickup 03 and new branch 02 give transfer 03 and pickup 02; direct billing is left
            // unchanged.
            if (semFilialTransferencia)
            {
                if (filialNova != itemPedido.CodigoFilialRetirada)
                {
                    itemPedido.FilialTransferencia = itemPedido.CodigoFilialRetirada;
                    itemPedido.CodigoFilialRetirada = filialNova;
                }
            }
            else
            {
                // With both set, only the pickup is replaced and the transfer stays.
                if (filialNova != itemPedido.CodigoFilialRetirada)
                {
                    itemPedido.CodigoFilialRetirada = filialNova;
                }
            }
        }

        // A pickup equal to the item's own branch is stored as empty. For example, item branch 01,
        // transfer 03 and new branch 01 leave pickup empty and transfer 03.
        if (itemPedido.CodigoFilialRetirada == itemPedido.CodigoFilial)
            itemPedido.CodigoFilialRetirada = "";

        #endregion
        // Changes are saved before the history entry is generated, so they persist even if history
        // generation then throws.
        dbContext.SaveChanges();

        #region "GERACAO HISTORICO ORCAMENTO"

        var historico = $"Alteração na filial de entrada do pedido de venda. \n";
        // Each field line is added only when the snapshot and the new value differ. The final item
        // line is always appended.
        historico += idemOrigem.CodigoFilialRetirada == itemPedido.CodigoFilialRetirada ? "" :
            $"Filial de retirada: [{idemOrigem.CodigoFilialRetirada}] para [{itemPedido.CodigoFilialRetirada}]. \n";
        historico += idemOrigem.FilialTransferencia == itemPedido.FilialTransferencia ? "" :
            $"Filial de transferência: [{idemOrigem.FilialTransferencia}] para [{itemPedido.FilialTransferencia}]. \n";
        historico += idemOrigem.FaturamentoDireto == itemPedido.FaturamentoDireto ? "" :
            $"Faturamento direto: [{idemOrigem.FaturamentoDireto}] para [{itemPedido.FaturamentoDireto}]. \n";
        historico += $"Item {itemPedido.NumeroItem} - Pedido de compra unificado da filial {idemOrigem.CodigoFilial} com filial de compra: [{filialNova}] \n";

        _IncluirHistoricoOrcamento(itemPedido.NumeroPedido, 0, historico, dbContext);
        #endregion

        return new()
        {
            Resultado = new AtualizarFilialEntradaNoPedidoDeVendaOutput() { Resultado = true },
            Status = StatusOperacao.SUCESSO
        };
    }

    private void _IncluirHistoricoOrcamento(int numeroPedido, int oidUsuario, string historico, EnterpriseDBContext dbContext)
    {
        var input = new HistoricoPedido.GerarHistoricoPedidoInput()
        {
            NumeroPedido = numeroPedido,
            Historico = historico,
            OidUsuario = oidUsuario,
            DbContext = dbContext
        };

        new HistoricoPedido.GerarHistoricoPedido().Executar(input);
    }

    /// <summary>
    /// SingleOrDefault throws if several branches share the code, and Executar turns that into an
    /// error result.
    /// </summary>
    public Models.Filial? _ObterFilial(string codigoFilial, EnterpriseDBContext dbContext)
    {
        var filial = dbContext.Filiais.Where(x => x.CodigoFilial == codigoFilial).SingleOrDefault();
        dbContext.DisposeEntity(filial);
        return filial;
    }
}
