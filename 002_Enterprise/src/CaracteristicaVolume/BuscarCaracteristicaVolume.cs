/*
 * Reads the volume characteristics of an order, for one load or for every load when numeroCarga is
 * null, and returns them as a list of output records without writing anything. Executar runs the
 * rules in _ExecutarValidacoes and, only when they pass, calls _ContinuarAposValidacoes to map
 * each matching CaracteristicaVolumePedido row. Failed rules become an E000A error carrying the
 * validation message. The three lookups are Memoize-wrapped delegate fields, and in two of them a
 * null load number disables the load filter.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.CaracteristicaVolume.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CaracteristicaVolume
{
    using Enterprise.Models;

    public class BuscarCaracteristicaVolume
    {
        /// <summary>
        /// Checks for a positive order number, an existing order and at least one open item. Unlike
        /// the update, it does not look at SituacaoManutencao, so orders flagged as in use can
        /// still be read. With numeroCarga null, the item rule counts open items across all loads,
        /// and its message prints an empty load number, e.g. "Carga [] do pedido [42]".
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<int>(numeroPedido);

            return pipeline
                .Adicionar(_ => numeroPedido > 0, "O numero do pedido deve ser maior que 0.")
                .Adicionar(_ => _ObterPedido(numeroPedido, dbContext) != null, $"Pedido [{numeroPedido}] não encontrado.")
                .Adicionar(_ => _ObterItensCarga(numeroPedido, numeroCarga, dbContext).Count > 0, $"Carga [{numeroCarga}] do pedido [{numeroPedido}] não encontrada.")
                .Executar();
        }

        public ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>> Executar(int numeroPedido, int? numeroCarga, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // No transaction is opened here; any exception from the lookups is mapped straight to
            // an error result by ObterResultadoOperacaoParaExcecao.
            try
            {
                var validacoes = _ExecutarValidacoes(numeroPedido, numeroCarga, dbContext);

                ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>> resultado = validacoes.DadosValidos
                                                                                                         ? _ContinuarAposValidacoes(numeroPedido, numeroCarga, dbContext, oidUsuario)
                                                                                                         : new ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>>()
                                                                                                         {
                                                                                                             Resultado = null,
                                                                                                             Status = StatusOperacao.ERRO,
                                                                                                             Erro = new ErroSistema()
                                                                                                             {
                                                                                                                 CodigoErro = "E000A",
                                                                                                                 Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                                                                                                                                                   new Dictionary<string, string>
                                                                                                                                                                   {
                                                                                                                                                                       ["%mensagem"] = validacoes.Mensagem
                                                                                                                                                                   }),
                                                                                                             }
                                                                                                         };
                return resultado;
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>>.Obter(excecao);
            }
        }

        /// <summary>
        /// Validation only proved that open items exist, not that volume rows exist. An order with
        /// items but no volume rows therefore returns SUCESSO with an empty list.
        /// </summary>
        public ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>> _ContinuarAposValidacoes(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext, int oidUsuario)
        {
            var resultado = new List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>();

            var caracteristicaVolumePedido = _ObterCaracteristicaVolumePedido(numeroPedido, numeroCarga, dbContext);

            // One output per stored row, copied field by field, in the order the query returned
            // them.
            foreach (var item in caracteristicaVolumePedido)
            {
                resultado.Add(new BuscarCadastrarAtualizarCaracteristicaVolumeOutput()
                {
                    NumeroPedido = item.NumeroPedido,
                    PaginaOrdemSeparacao = item.PaginaOrdemSeparacao,
                    SequenciaOrdemSeparacao = item.SequenciaOrdemSeparacao,
                    NumeroCarga = item.NumeroCarga,
                    QuantidadeVolume = item.QuantidadeVolume,
                    PesoLiquido = item.PesoLiquido,
                    PesoBruto = item.PesoBruto,
                    TipoVolume = item.TipoVolume,
                });
            }

            return new ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>>()
            {
                Resultado = resultado,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Same order lookup as in the update: null when the order is missing, and an exception
        /// when the number matches more than one order.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, Pedido> _ObterPedido = new Memoize<int, EnterpriseDBContext, Pedido>
        (
            (numeroPedido, dbContext) =>
            {
                var pedido = dbContext.Pedidos.Where(x => x.NumeroPedido == numeroPedido)
                             .SingleOrDefault();
                dbContext.DisposeEntity(pedido);
                return pedido;
            }
        ).@_();

        /// <summary>
        /// Open items of the order, optionally limited to one load: with numeroCarga null, the
        /// middle filter is true for every row. Items with a cancellation or billing date are
        /// excluded. Example: for order 42 with open items in loads 1 and 2 and a null load, both
        /// loads' items are returned.
        /// </summary>
        private readonly Func<int, int?, EnterpriseDBContext, IList<ItemFaturado>> _ObterItensCarga = new Memoize<int, int?, EnterpriseDBContext, IList<ItemFaturado>>
        (
            (numeroPedido, numeroCarga, dbContext) =>
            {
                var itensFaturados = dbContext.ItensFaturados.Where(i => i.NumeroPedido == numeroPedido)
                                                             .Where(i => numeroCarga != null ? i.NumeroCarga == numeroCarga.Value : true)
                                                             .Where(i => i.DataCancelamento == null && i.DataFaturamento == null)
                                                             .ToList();
                return itensFaturados;
            }
        ).@_();

        /// <summary>
        /// Volume rows for the order, with the same optional load filter; unlike the open-items
        /// lookup it applies no date filter, so the number of rows returned is independent of item
        /// billing.
        /// </summary>
        private readonly Func<int, int?, EnterpriseDBContext, IList<CaracteristicaVolumePedido>> _ObterCaracteristicaVolumePedido = new Memoize<int, int?, EnterpriseDBContext, IList<CaracteristicaVolumePedido>>
        (
            (numeroPedido, numeroCarga, dbContext) =>
            {
                var caracteristicaVolumePedido = dbContext.CaracteristicaVolumePedido.Where(i => i.NumeroPedido == numeroPedido)
                                                                                      .Where(i => numeroCarga != null ? i.NumeroCarga == numeroCarga.Value : true)
                                                                                      .ToList();
                return caracteristicaVolumePedido;
            }
        ).@_();
    }
}
