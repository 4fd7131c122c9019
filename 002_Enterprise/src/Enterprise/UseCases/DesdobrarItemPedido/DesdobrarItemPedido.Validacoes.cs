/*
 * Builds and runs the validation pipeline for splitting order items into delivery quantities. Two
 * base rules are always added. The remaining rules are added only when the order number is
 * positive and the order and item exist, after the order's items and parameters are loaded into
 * instance fields. Those rules are added per item and per requested quantity. A load-capacity rule
 * is added only when its parameter is on, and the method returns what the pipeline's Executar
 * reports.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    // Validações do desdobramento no contrato atual (ItensDesdobrar -> QuantidadesDesdobrar por item do pedido).
    // Reúne as regras espalhadas pelas partes da classe: as do pipeline de DesdobrarItensPedido
    // (Enterprise.WebApi/CommandHandlers/UseCases/DesdobrarItemPedido), as validações por quantidade/ordem de produção/
    // faturamento/capacidade de carga (Desdobramento_pedido_processo_estado), as de DesdobrarItemPedido.Auxiliares e a
    // validação de venda mínima e datas de ValidarItemPedidoSelecionado (DesdobrarItemPedido.ValidarItemPedidoSelecionado), que usa o estado abaixo.
    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Replaced by a new pipeline on every call to _ExecutarValidacoes.
        /// </summary>
        public PipelineValidacoes<DesdobrarItemPedidoInput> pipelineValidacoes;

        /// <summary>
        /// Holds the context of the latest call; it is assigned before any rule is built.
        /// </summary>
        private EnterpriseDBContext dbContext;
        /// <summary>
        /// Loaded only in the valid branch; otherwise it keeps whatever an earlier call left, or
        /// null.
        /// </summary>
        private List<ItemPedido> itensPedido;
        /// <summary>
        /// These parameter values are read once per call in the valid branch and are not reset when
        /// validation stops at the base rules.
        /// </summary>
        private bool parametroDefinirPrevisaoEntregaPorItem;
        private bool parametroDataMarcadaObrigatoriaOrcamento;
        private bool parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento;

        // As regras de domínio (venda mínima por lote, saldo na expedição) ficam nesta mesma classe.
        private DesdobrarItemPedido dominio => this;

        public ResultadoValidacao<DesdobrarItemPedidoInput> _ExecutarValidacoes(int numeroPedido, DesdobrarItemPedidoInput input, int OidUsuario, EnterpriseDBContext dbContext)
        {
            this.dbContext = dbContext;

            // Both rules are always present. _ValidarNumeroPedidoEItemValido is also called
            // directly in the condition below, so the choice to build the rest does not wait for
            // the pipeline.
            pipelineValidacoes = new PipelineValidacoes<DesdobrarItemPedidoInput>(input)
                .Adicionar(i => numeroPedido > 0, i => "Informe o número de um orçamento!")
                .Adicionar(i => _ValidarNumeroPedidoEItemValido(numeroPedido, i, dbContext), i => "Número do pedido ou item inválido!");

            // Somente trata o restante quando o pedido e o item existem.
            if (numeroPedido > 0 && _ValidarNumeroPedidoEItemValido(numeroPedido, input, dbContext))
            {
                // Loaded before the loops because the original-quantity and conference rules
                // compare each requested item against this list.
                itensPedido = _ObterItensPedido(numeroPedido, dbContext);

                var oidFilial = _ObterOidFilial((numeroPedido, dbContext));
                parametroDefinirPrevisaoEntregaPorItem = _ParametroDefinirPrevisaoEntregaPorItem(dbContext);
                parametroDataMarcadaObrigatoriaOrcamento = _ParametroDataMarcadaObrigatoriaOrcamento((oidFilial, dbContext));
                parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento = _ParametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento((1, dbContext));
                var utilizaGerenciamentoCapacidadeCarga = _ParametroUtilizaGerenciamentoCapacidadeCarga((oidFilial, dbContext));

                // One timestamp shared by every past-date rule and by
                // ValidarItemPedidoSelecionado, so all of them judge against the same moment.
                var dataAtual = DateTime.Now;

                pipelineValidacoes
                    .Adicionar(i => _ValidarDesdobramentoValoresZerados(i), i => "Desdobramento com valores zerados ou negativos!")
                    .Adicionar(i => _ValidarQuantidadeParaDesdobrar(numeroPedido, i, dbContext), i => "O item esta com quantidade desdobrada diferente do original.")
                    .Adicionar(i => _ValidarEstoqueTrocaFuturaExpedicao(numeroPedido, i, dbContext), i => "Não permitido alteração de tipo de entrega.")
                    .Adicionar(i => !_ValidarComponenteComBase(numeroPedido, i, dbContext), i => "Não permitido desdobrar componente com Base.");

                // For each item, fails when any of its quantities asks for type F while the
                // order's CodigoEnderecoEntrega is 7 or 0. The message reports that case as a
                // missing delivery address.
                input.ItensDesdobrar.ForEach(itemDesdobrar =>
                {
                    pipelineValidacoes.Adicionar(
                        p => !itemDesdobrar.QuantidadesDesdobrar.Any(quantidadeDesdobrarPorEntrega =>
                            quantidadeDesdobrarPorEntrega.TipoEntrega == "F" &&
                            dbContext.Pedidos.AsNoTracking().Any(pedido => (pedido.CodigoEnderecoEntrega == 7 || pedido.CodigoEnderecoEntrega == 0) && pedido.NumeroPedido == numeroPedido)),
                        p => "Não é permitido mudar tipo de entrega para [F]utura. Endereço de entrega não foi informado no pedido.");

                    itemDesdobrar.QuantidadesDesdobrar.ForEach(quantidadeDesdobrar =>
                    {
                        // Each quantity needs TipoEntrega E or F and Turno M or T. A DataMarcada
                        // before dataAtual fails unless the type is F. Example: yesterday with E
                        // fails, yesterday with F passes, and no DataMarcada passes.
                        pipelineValidacoes
                            .Adicionar(p => quantidadeDesdobrar.TipoEntrega == "F" || quantidadeDesdobrar.TipoEntrega == "E",
                                       p => $"Tipo de entrega [{quantidadeDesdobrar.TipoEntrega}] inválido para o item {itemDesdobrar.ItemPedido}. Informe [E]xpedição ou [F]utura.")
                            .Adicionar(p => quantidadeDesdobrar.Turno == "M" || quantidadeDesdobrar.Turno == "T",
                                       p => $"Turno [{quantidadeDesdobrar.Turno}] inválido para o item {itemDesdobrar.ItemPedido}. Informe [M]anhã ou [T]arde.")
                            .Adicionar(p => !((quantidadeDesdobrar.Turno == "T" || quantidadeDesdobrar.Turno == "M") &&
                                              quantidadeDesdobrar.DataMarcada.HasValue &&
                                              dataAtual > quantidadeDesdobrar.DataMarcada.Value &&
                                              quantidadeDesdobrar.TipoEntrega != "F"),
                                       p => $"Data marcada do item {itemDesdobrar.ItemPedido} já passou para o turno informado.");
                    });

                    // This query runs at once while the pipeline is being built, one query per
                    // item. It looks for a billed, non-cancelled ItemFaturado of this item at the
                    // pickup branch with Roteirizador equal to 1. The first rule below passes only
                    // when none is found.
                    var consultaParaValidarIntegracaoRoteirizador = dbContext.ItensFaturados
                        .Join(dbContext.ItensPedidos,
                              itemFaturado => itemFaturado.Item,
                              itemCliCad => itemCliCad.NumeroItem,
                              (itemFaturado, itemCliCad) => new { ItemFaturado = itemFaturado, ItemCliCad = itemCliCad })
                        .Where(join => join.ItemFaturado.Item == itemDesdobrar.ItemPedido &&
                                       join.ItemFaturado.DataFaturamento != null &&
                                       join.ItemFaturado.CodigoFilial == join.ItemCliCad.CodigoFilialRetirada &&
                                       join.ItemFaturado.DataCancelamento == null &&
                                       join.ItemFaturado.Roteirizador == 1)
                        .GroupBy(join => new { join.ItemFaturado.Item, join.ItemFaturado.NumeroCarga })
                        .Select(g => new { g.Key.Item, g.Key.NumeroCarga })
                        .FirstOrDefault();

                    // _ValidarOrdemProducao must return true to pass, while
                    // _ValidarItensJaFaturados must return false.
                    pipelineValidacoes
                        .Adicionar(p => consultaParaValidarIntegracaoRoteirizador == null,
                                   p => $"Não será possível desdobrar. Produto faz parte da lista {consultaParaValidarIntegracaoRoteirizador!.NumeroCarga} integrada com roteirizador.")
                        .Adicionar(p => _ValidarOrdemProducao(numeroPedido, input, dbContext),
                                   p => "Existe ordem de produção relacionado ao item. Este item não pode ser desdobrado.")
                        .Adicionar(p => !_ValidarItensJaFaturados(numeroPedido, input, dbContext),
                                   p => "Não será possível desdobrar. Existe item com faturamento da transferência sem condições de serem desdobrados.");
                });

                input.ItensDesdobrar.ForEach(item =>
                {
                    // Passes only when QuantidadeOriginal equals the quantity of the matching
                    // loaded ItemPedido. An item number missing from itensPedido yields null, so
                    // the comparison fails. Example: 10 against 10 passes, 10 against 8 fails.
                    pipelineValidacoes
                        .Adicionar(p => item.QuantidadeOriginal == itensPedido.FirstOrDefault(itemPedido => itemPedido.NumeroItem == item.ItemPedido)?.Quantidade,
                                   p => $"O item {item.ItemPedido} esta com quantidade original diferente do pedido.")
                        .Adicionar(p => _ValidarSituacaoConferenciaEFaturamento(item.ItemPedido, itensPedido, dbContext),
                                   p => $"O item {item.ItemPedido} não pode ser desdobrado porque existe situações de conferência e faturamento ou já foi movimentado.")
                        .Adicionar(p => _ValidarEntregaExpressa(item.ItemPedido, item.QuantidadesDesdobrar, itensPedido, dbContext),
                                   p => $"Não será possível desdobrar o item {item.ItemPedido} com tipo de entrega diferente de Expedição, se pedido tem Controle de Separacao Expressa.");

                    // Gets the same dataAtual as the rules above and runs after the parameter
                    // fields are set, so those assignments must stay ahead of this loop.
                    ValidarItemPedidoSelecionado(input, item, dataAtual);
                });

                if (utilizaGerenciamentoCapacidadeCarga)
                {
                    // Passes when _ValidarCapacidadeDeCargaDisponivel returns false.
                    pipelineValidacoes.Adicionar(i => !_ValidarCapacidadeDeCargaDisponivel(numeroPedido, i, OidUsuario, dbContext),
                                                 i => "Capacidade de carga excedida para a rota e data de entrega informadas.");
                }
            }

            // With an invalid order number or item, only the two base rules are in the pipeline,
            // so only they can fail.
            return pipelineValidacoes.Executar();
        }
    }
}
