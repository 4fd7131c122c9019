/*
 * Updates the stored volume characteristics (quantity, net and gross weight, volume type) of one
 * order's load and records the change in the order's history, all inside one transaction. Executar
 * opens the transaction and runs the rules in _ExecutarValidacoes. Only when they pass does it
 * call _ContinuarAposValidacoes, which writes the merged values through
 * _AtualizarCaracteristicaVolume and then appends a history row through _GerarHistoricoPedido. The
 * order, the load's open items and the volume row are read through three Memoize-wrapped delegate
 * fields that validation and the update both use. Any exception rolls the transaction back and
 * becomes an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.CaracteristicaVolume.Contratos;

namespace Enterprise.UseCases.CaracteristicaVolume
{
    using Enterprise.Models;

    public class AtualizarCaracteristicaVolume
    {
        /// <summary>
        /// Builds the rule list for the request. The order and load numbers must be positive, and
        /// the order must exist with a blank SituacaoManutencao after trimming. The load needs at
        /// least one open item, each of those items must also be blank, and a volume row must exist
        /// for the pair. DadosValidos and Mensagem of the result decide in Executar whether
        /// anything is written.
        /// </summary>
        public ResultadoValidacao<CadastrarAtualizarCaracteristicaVolumeInput> _ExecutarValidacoes(int numeroPedido, CadastrarAtualizarCaracteristicaVolumeInput dados, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<CadastrarAtualizarCaracteristicaVolumeInput>(dados);

            return pipeline
                .Adicionar(_ => numeroPedido > 0, "O numero do pedido deve ser maior que 0.")
                .Adicionar(_ => dados.NumeroCarga > 0, "O numero da carga deve ser maior que 0.")
                .Adicionar(_ => _ObterPedido(numeroPedido, dbContext) != null, $"Pedido [{numeroPedido}] não encontrado.")
                .Adicionar(_ => _ObterPedido(numeroPedido, dbContext).SituacaoManutencao.Trim() == "", $"Pedido [{numeroPedido}] em uso no ERP.")
                .Adicionar(_ => _ObterItensCarga(numeroPedido, dados.NumeroCarga, dbContext).Count > 0, $"Carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] não encontrada.")
                .Adicionar(_ => _ObterItensCarga(numeroPedido, dados.NumeroCarga, dbContext).All(i => i.SituacaoManutencao.Trim() == ""), $"Carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] em uso no ERP.")
                .Adicionar(_ => _ObterCaracteristicaVolumePedido(numeroPedido, dados.NumeroCarga, dbContext) != null, $"Característica de volume da carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] não encontrada.")
                .Executar();
        }

        public ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> Executar(int numeroPedido, CadastrarAtualizarCaracteristicaVolumeInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null body is replaced by a default input, so the rules run against its default
                // values instead of throwing on dados.
                dados = dados ?? new CadastrarAtualizarCaracteristicaVolumeInput();

                // The transaction is opened before validation, so the lookups and the later writes
                // all run inside it.
                transactionContext.BeginTransaction(dbContext);

                var validacoes = _ExecutarValidacoes(numeroPedido, dados, dbContext);

                ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> resultado = validacoes.DadosValidos
                                                                                                  ? _ContinuarAposValidacoes(numeroPedido, dados, dbContext, oidUsuario, transactionContext)
                                                                                                  : new ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>()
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

                // Commit runs on both branches; when validation failed nothing was added or saved,
                // so it only closes the transaction.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception excecao)
            {
                // Rollback undoes the volume update and the history row together when any lookup
                // or SaveChanges throws. One example is SingleOrDefault finding two volume rows
                // for the same order and load.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Runs only after every rule passed, so the volume row is known to exist. The history text
        /// uses the quantity as stored after the merge, not necessarily the one sent: sending 0
        /// volumes over a stored 5 logs 5 volumes.
        /// </summary>
        public ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> _ContinuarAposValidacoes(int numeroPedido, CadastrarAtualizarCaracteristicaVolumeInput dados, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
        {
            var resultadoDaOperacao = _AtualizarCaracteristicaVolume(numeroPedido, dados, dbContext, transactionContext);
            _GerarHistoricoPedido(numeroPedido, $"Característica de volume atualizada  -  {resultadoDaOperacao.QuantidadeVolume} volumes - API Enterprise| [POST /CaracteristicaVolume] - versão{Utils.ObterVersao.@_()}", oidUsuario, dbContext);

            return new ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>()
            {
                Resultado = resultadoDaOperacao,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Merges the input into the stored row field by field. A quantity or weight is taken only
        /// when greater than 0, and a type only when non-empty, so a caller cannot clear a value by
        /// sending 0 or an empty string. Example: stored QuantidadeVolume 5 and PesoBruto 12.5,
        /// with input 8 and 0, end up as 8 and 12.5.
        /// </summary>
        public BuscarCadastrarAtualizarCaracteristicaVolumeOutput _AtualizarCaracteristicaVolume(int numeroPedido, CadastrarAtualizarCaracteristicaVolumeInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var logger = new Enterprise.Logging.Log("AtualizarCaracteristicaVolume");

            var caracteristicaVolumePedido = _ObterCaracteristicaVolumePedido(numeroPedido, dados.NumeroCarga, dbContext);

            caracteristicaVolumePedido.QuantidadeVolume = dados.QuantidadeVolume > 0 ? dados.QuantidadeVolume : caracteristicaVolumePedido.QuantidadeVolume;
            caracteristicaVolumePedido.PesoLiquido = dados.PesoLiquido > 0 ? dados.PesoLiquido : caracteristicaVolumePedido.PesoLiquido;
            caracteristicaVolumePedido.PesoBruto = dados.PesoBruto > 0 ? dados.PesoBruto : caracteristicaVolumePedido.PesoBruto;
            caracteristicaVolumePedido.TipoVolume = !string.IsNullOrEmpty(dados.TipoVolume) ? dados.TipoVolume : caracteristicaVolumePedido.TipoVolume;

            // Update marks the entity and all its properties as modified in the EF Core change
            // tracker, so SaveChanges writes every column inside the open transaction.
            dbContext.Update(caracteristicaVolumePedido);
            dbContext.SaveChanges();

            // The output is built from the entity after saving, so it shows the merged values and
            // the key fields, which the input cannot change.
            var resultadoAtualizacaoCaracteristicaVolumeInBanco = new BuscarCadastrarAtualizarCaracteristicaVolumeOutput()
            {
                NumeroPedido = caracteristicaVolumePedido.NumeroPedido,
                PaginaOrdemSeparacao = caracteristicaVolumePedido.PaginaOrdemSeparacao,
                SequenciaOrdemSeparacao = caracteristicaVolumePedido.SequenciaOrdemSeparacao,
                NumeroCarga = caracteristicaVolumePedido.NumeroCarga,
                QuantidadeVolume = caracteristicaVolumePedido.QuantidadeVolume,
                PesoLiquido = caracteristicaVolumePedido.PesoLiquido,
                PesoBruto = caracteristicaVolumePedido.PesoBruto,
                TipoVolume = caracteristicaVolumePedido.TipoVolume
            };

            return resultadoAtualizacaoCaracteristicaVolumeInBanco;
        }

        /// <summary>
        /// Appends a history row for the order, copying branch, seller, release code, release type
        /// and sale and check status from the newest existing entry (highest Data). With no earlier
        /// entry, strings default to empty, SituacaoVenda to "1", SituacaoConferencia to 0 and
        /// NumeroPedido to the parameter. Oid and Data come from GerarOid and ObterDataHoraBD on
        /// the same context.
        /// </summary>
        public HistoricoPedido _GerarHistoricoPedido(int numeroPedido, string historico, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var ultimoHistorico = dbContext.HistoricosPedidos.Where(x => x.NumeroPedido == numeroPedido).OrderByDescending(x => x.Data).FirstOrDefault();

            dbContext.DisposeEntity(ultimoHistorico);

            var novoHistorico = new HistoricoPedido()
            {
                Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
                Data = new ObterDataHoraBD().Executar(dbContext),
                CodigoFilial = ultimoHistorico?.CodigoFilial ?? string.Empty,
                NumeroPedido = ultimoHistorico?.NumeroPedido ?? numeroPedido,
                OidUsuario = oidUsuario,
                CodigoSenhaLiberacao = ultimoHistorico?.CodigoSenhaLiberacao ?? string.Empty,
                SituacaoVenda = ultimoHistorico?.SituacaoVenda ?? "1",
                SituacaoConferencia = ultimoHistorico?.SituacaoConferencia ?? 0,
                TipoLiberacao = ultimoHistorico?.TipoLiberacao ?? string.Empty,
                Historico = historico,
                CodigoVendedor = ultimoHistorico?.CodigoVendedor ?? string.Empty
            };

            dbContext.Add(novoHistorico);
            dbContext.SaveChanges();

            return novoHistorico;
        }

        /// <summary>
        /// Order lookup by number. SingleOrDefault returns null when the order is absent and throws
        /// when more than one order matches. Two validation rules call it with the same arguments.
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
        /// Open items of one load, meaning rows with neither a cancellation date nor a billing
        /// date; an empty list fails the load-exists rule.
        /// </summary>
        private readonly Func<int, int, EnterpriseDBContext, IList<ItemFaturado>> _ObterItensCarga = new Memoize<int, int, EnterpriseDBContext, IList<ItemFaturado>>
        (
            (numeroPedido, numeroCarga, dbContext) =>
            {
                var itensFaturados = dbContext.ItensFaturados.Where(i => i.NumeroPedido == numeroPedido && i.NumeroCarga == numeroCarga)
                                                             .Where(i => i.DataCancelamento == null && i.DataFaturamento == null)
                                                             .ToList();
                return itensFaturados;
            }
        ).@_();

        /// <summary>
        /// Volume row for the order and load pair. The last validation rule and the update both use
        /// it, and it is null when absent.
        /// </summary>
        private readonly Func<int, int, EnterpriseDBContext, CaracteristicaVolumePedido> _ObterCaracteristicaVolumePedido = new Memoize<int, int, EnterpriseDBContext, CaracteristicaVolumePedido>
        (
            (numeroPedido, numeroCarga, dbContext) =>
            {
                var caracteristicaVolumePedido = dbContext.CaracteristicaVolumePedido.Where(i => i.NumeroPedido == numeroPedido && i.NumeroCarga == numeroCarga)
                                                                                      .SingleOrDefault();
                dbContext.DisposeEntity(caracteristicaVolumePedido);
                return caracteristicaVolumePedido;
            }
        ).@_();
    }
}
