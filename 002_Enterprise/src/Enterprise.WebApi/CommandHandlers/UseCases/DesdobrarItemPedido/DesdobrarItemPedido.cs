/*
 * Builds the set of validation rules that decide whether the lines of one order may be split into
 * several delivery quantities. It appends them, in a fixed order, to the shared pipelineValidacoes
 * field and performs no split itself. Order-level rules come first. Then, for each item to split
 * and each of its split entries, it adds rules that read data loaded from dbContext once up front:
 * the order's lines, three parameters and the current database time. A final pass adds per-item
 * checks on original quantity, conference and billing state, and express delivery.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.Validacoes;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Pipeline that every rule is appended to; it must be assigned before DesdobrarItensPedido
        /// runs, otherwise the first Adicionar call throws NullReferenceException. Adicionar
        /// returns the pipeline, so calls can be chained, and an optional second lambda supplies
        /// the failure message.
        /// </summary>
        public PipelineValidacoes<DesdobrarItemPedidoInput> pipelineValidacoes;

        /// <summary>
        /// Only registers rules; the lambdas capture numeroPedido, input, dbContext and the locals
        /// below, and read their values whenever the pipeline runs them.
        /// </summary>
        public void DesdobrarItensPedido
        (
            int numeroPedido,
            DesdobrarItemPedidoInput input,
            EnterpriseDBContext dbContext
        )
        {
            // Order-level rules: a positive order number plus the helper checks. The last rule is
            // negated, so it passes only when _ValidarComponenteComBase returns false.
            pipelineValidacoes
                .Adicionar
                (
                    p => numeroPedido > 0
                )
                .Adicionar
                (
                    p => _ValidarNumeroPedidoEItemValido
                        (
                            numeroPedido,
                            input,
                            dbContext
                        )
                )
                .Adicionar
                (
                    p => _ValidarDesdobramentoValoresZerados(input)
                )
                .Adicionar
                (
                    p => _ValidarQuantidadeOriginalParaDesdobrar
                    (
                        numeroPedido,
                        input,
                        dbContext
                    )
                )
                .Adicionar
                (
                    p => _ValidarQuantidadeParaDesdobrar
                    (
                        numeroPedido,
                        input,
                        dbContext
                    )
                )
                .Adicionar
                (
                    p => _ValidarEstoqueTrocaFuturaExpedicao
                    (
                        numeroPedido,
                        input,
                        dbContext
                    )
                )
                .Adicionar
                (
                    p => !_ValidarComponenteComBase
                    (
                        numeroPedido,
                        input,
                        dbContext
                    )
                );

            // Loads all lines of the order without change tracking. This single list is reused by
            // every per-entry and per-item rule below.
            var itensPedido = dbContext.ItensPedidos!
                            .AsNoTracking()
                             .Where
                             (
                                 consParam => consParam.NumeroPedido == numeroPedido
                             )
                             .ToList();

            var parametroDefinirPrevisaoEntregaPorItem = _ParametroManager.ObterParametro<bool>(TiposParametros.DefinirPrevisaoEntregaPorItem, dbContext);
            var parametroDataMarcadaObrigatoriaOrcamento = _ParametroManager.ObterParametro<bool>(TiposParametros.DataMarcadaObrigatoriaOrcamento, dbContext);
            var parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento = _ParametroManager.ObterParametro<bool>(TiposParametros.TratamentoDiferenciadoDatasMarcadasPrevistasOrcamento, dbContext);

            // Per-item pass; each item adds its own group of rules, so the number of rules grows
            // with the size of input.ItensDesdobrar.
            input.ItensDesdobrar.ForEach(itemDesdobrar =>
            {
                var indexItemDesdobrar = input.ItensDesdobrar.IndexOf(itemDesdobrar);

                var quantidadeTotal = (decimal)0;

                // Fails if any split entry asks for delivery type "F" while the order row's
                // delivery-address code is 7 or 0.
                pipelineValidacoes.Adicionar
               (
                   p => !itemDesdobrar.QuantidadesDesdobrar!.Any
                        (quantidadeDesdobrarPorEntrega =>
                        {
                            if (quantidadeDesdobrarPorEntrega.TipoEntrega == "F")
                            {
                                return dbContext.Pedidos!.AsNoTracking().Any(pedido => (pedido.CodigoEnderecoEntrega == 7
                                    || pedido.CodigoEnderecoEntrega == 0)
                                    && pedido.NumeroPedido == numeroPedido);
                            }

                            return false;
                        }),
                   p => "Não é permitido mudar tipo de entrega para [F]utura. Endereço de entrega não foi informado no pedido."
               );
                // Entries are visited only when QuantidadesDesdobrar is not null; each one adds
                // its own rules.
                itemDesdobrar.QuantidadesDesdobrar?.ForEach(quantidadeDesdobrar =>
                {
                    pipelineValidacoes.Adicionar
                    (
                       p => quantidadeDesdobrar.TipoEntrega == "F" || quantidadeDesdobrar.TipoEntrega == "E"
                    )
                    .Adicionar
                    (
                       p => !(quantidadeDesdobrar.Turno != "M") ||
                            !(quantidadeDesdobrar.Turno != "T")
                    );

                    int indexQuantidadeDesdobrar = itemDesdobrar.QuantidadesDesdobrar.IndexOf(quantidadeDesdobrar);

                    // Adds one rule per pair of split entry and order line. For example, 2 entries
                    // and 3 order lines give 6 rules, each rejecting type "E" on a line whose
                    // TransportadoraRetira converts to 1 and whose SituacaoFaturamento is true.
                    itensPedido.ForEach(itemPedido =>
                    {
                        pipelineValidacoes.Adicionar
                       (
                           p => !(Convert.ToInt32(itemPedido.TransportadoraRetira) == 1 &&
                                  itemPedido.SituacaoFaturamento == true &&
                                  quantidadeDesdobrar.TipoEntrega == "E")
                       );
                    });

                    // Reads the current date and time from the database once per split entry, and
                    // the date rules below compare against that value.
                    var dataAtual =
                        new ObterDataHoraBD().Executar(dbContext);

                    // Order-wide rules, repeated for each entry: every line's QuantidadeAtendida
                    // must compare equal to 0, and no line may have conference or billing marked
                    // true.
                    pipelineValidacoes.Adicionar
                    (
                        p => !itensPedido.Any(
                            itemPedido => _UtilEnterpriseWebApi.CompararPorValor<double>(
                                Convert.ToDouble(itemPedido.QuantidadeAtendida),
                                0
                            ) == false
                        )
                    )
                    .Adicionar
                    (
                        p => !itensPedido.Any(
                            itemPedido => itemPedido.SituacaoConferencia == true ||
                                        itemPedido.SituacaoFaturamento == true
                        )
                    )
                    .Adicionar
                    (
                        p => !(quantidadeDesdobrar.Turno ==
                            "T" && (dataAtual >
                            quantidadeDesdobrar.DataMarcadaEntrega.AddDays(0))
                             &&
                            quantidadeDesdobrar.TipoEntrega != "F")
                    )
                    .Adicionar
                    (
                        p => !(quantidadeDesdobrar.Turno ==
                                "M" && (dataAtual >
                                quantidadeDesdobrar.DataMarcadaEntrega.AddDays(0))
                                &&
                                quantidadeDesdobrar.TipoEntrega != "F"));
                    quantidadeTotal += quantidadeDesdobrar.Quantidade;
                });

                // Runs immediately through FirstOrDefault. It joins billed items to order lines by
                // item number and keeps billed, uncancelled rows for this item whose branch equals
                // the line's retrieval branch and whose Roteirizador is 1. It then groups them by
                // item and load number and takes the first group, or null.
                var consultaParaValidarIntegracaoRoteirizador = dbContext.ItensFaturados!
                    .Join(dbContext.ItensPedidos!,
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

                // Passes only when the query found nothing; the message shows the load number of
                // the group that was found.
                pipelineValidacoes.Adicionar
                (
                    p => consultaParaValidarIntegracaoRoteirizador == null,
                    p => $"Não será possível desdobrar. Produto faz parte da lista {consultaParaValidarIntegracaoRoteirizador!.NumeroCarga} integrada com roteirizador."
                ).Adicionar
                (
                    p => _ValidarOrdemProducao
                            (
                               numeroPedido,
                               input,
                               dbContext
                            ),
                    p => "Existe ordem de produção relacionado ao item. Este item não pode ser desdobrado."
                )
                .Adicionar
                (
                    p => !_ValidarItensJaFaturados
                            (
                               numeroPedido,
                               input,
                               dbContext
                            ),
                    p => "Não será possível desdobrar. Existe item com faturamento da transferência sem condições de serem desdobrados."
                );
            });

            // Second per-item pass, run after all split entries have been processed.
            input.ItensDesdobrar.ForEach(item =>
            {
                // The submitted original quantity must equal the value Apply returns from the
                // order line whose NumeroItem matches ItemPedido.
                pipelineValidacoes.Adicionar
                (
                    p => item.QuantidadeOriginal == itensPedido.FirstOrDefault(
                        itemPedido => itemPedido.NumeroItem == item.ItemPedido).Apply(itemPedido => itemPedido.QuantidadeOriginal),

                    p => $"O item {item.ItemPedido} esta com quantidade original diferente do pedido."
                )
                .Adicionar
                (
                    p => _ValidarSituacaoConferenciaEFaturamento
                    (
                        item.ItemPedido,
                        itensPedido,
                        dbContext
                    ),

                    p => $"O item {item.ItemPedido} não pode ser desdobrado porque existe situações de conferência e faturamento ou já foi movimentado."
                )
                .Adicionar
                (
                    p => _ValidarEntregaExpressa
                    (
                        item.ItemPedido,
                        item.QuantidadesDesdobrar,
                        itensPedido,
                        dbContext
                    ),

                    p => $"Não será possível desdobrar o item {item.ItemPedido} com tipo de entrega diferente de Expedição, se pedido tem Controle de Separacao Expressa."
                );
            });
        }
    }
}
