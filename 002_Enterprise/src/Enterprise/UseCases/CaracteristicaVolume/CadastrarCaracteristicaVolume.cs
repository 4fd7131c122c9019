/*
 * Registers the volume characteristics (number of volumes, weights and type) of one load of an
 * order. Executar opens a transaction and runs the validation pipeline. On success it inserts a
 * CaracteristicaVolumePedido row and then an order history row, committing at the end. On any
 * exception it rolls back and turns the exception into a ResultadoOperacao. The rules and the
 * inserts share one dbContext, and lookups of the order, the load items and an existing
 * characteristic go through memoized delegates keyed by tuples that include that context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Historico;
using Enterprise.UseCases.CaracteristicaVolume.Contratos;
using Enterprise.UseCases.Sistema;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CaracteristicaVolume;

using Enterprise.Models;

public class CadastrarCaracteristicaVolume
{
    /// <summary>
    /// Rules are added in this order: positive order, load, volume and weight values; the order
    /// exists with a blank SituacaoManutencao; the load has open items and none carries a
    /// maintenance flag; no characteristic exists yet for that order and load. Example:
    /// numeroPedido 10 and NumeroCarga 2, with no uncancelled, uninvoiced items in load 2, fails
    /// with "Carga [2] do pedido [10] não encontrada.".
    /// </summary>
    public ResultadoValidacao<CadastrarAtualizarCaracteristicaVolumeInput> _ExecutarValidacoes(
            int numeroPedido,
            CadastrarAtualizarCaracteristicaVolumeInput dados,
            EnterpriseDBContext dbContext) =>
        new PipelineValidacoes<CadastrarAtualizarCaracteristicaVolumeInput>(dados)
            .Adicionar(_ => numeroPedido > 0,
                "O numero do pedido deve ser maior que 0.")
            .Adicionar(_ => dados.NumeroCarga > 0,
                "O numero da carga deve ser maior que 0.")
            .Adicionar(_ => dados.QuantidadeVolume > 0,
                "Quantidade Volume deve ser maior que 0.")
            .Adicionar(_ => dados.PesoBruto > 0,
                "Peso Bruto deve ser maior que 0.")
            .Adicionar(_ => dados.PesoLiquido > 0,
                "Peso Liquido deve ser maior que 0.")
            .Adicionar(_ => _ObterPedido((numeroPedido, dbContext)) != null,
                $"Pedido [{numeroPedido}] não encontrado.")
            .Adicionar(_ => _ObterPedido((numeroPedido, dbContext)).SituacaoManutencao.Trim() == "",
                $"Pedido [{numeroPedido}] em uso no ERP.")
            .Adicionar(_ => _ObterItensCarga((numeroPedido, dados.NumeroCarga, dbContext)).Count > 0,
                $"Carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] não encontrada.")
            .Adicionar(_ => _ObterItensCarga((numeroPedido, dados.NumeroCarga, dbContext))
                                    .All(i => i.SituacaoManutencao.Trim() == ""),
                $"Carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] em uso no ERP.")
            .Adicionar(_ => _ObterCaracteristicaVolumePedido((numeroPedido, dados.NumeroCarga, dbContext)) == null,
                $"Característica de volume da carga [{dados.NumeroCarga}] do pedido [{numeroPedido}] já cadastrada.")
            .Executar();

    public ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> Executar(
        int numeroPedido,
            CadastrarAtualizarCaracteristicaVolumeInput dados,
            int oidUsuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
    {
        try
        {
            // A null body becomes a default input, so the rules read its properties and report
            // failures as messages instead of throwing.
            dados = dados ?? new CadastrarAtualizarCaracteristicaVolumeInput();
            // The transaction starts before validation, so the lookups and the inserts in
            // _ContinuarAposValidacoes all run inside it.
            transactionContext.BeginTransaction(dbContext);

            var validacoes = _ExecutarValidacoes(numeroPedido, dados, dbContext);

            // On failure nothing is written, and the E000A message is built by ObterMensagemErro
            // with its %mensagem placeholder filled from the validation message.
            var resultado = validacoes.DadosValidos ?
                _ContinuarAposValidacoes(numeroPedido, dados, dbContext, oidUsuario, transactionContext) :
                new ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {{"%mensagem",validacoes.Mensagem}})
                    }
                };

            // Commit runs on both branches; on the failure branch there are no pending writes.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception exception)
        {
            // An exception from a lookup, an insert or SaveChanges undoes both the characteristic
            // and the history row before it is mapped to a result.
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>.Obter(exception);
        }
    }

    public ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> _ContinuarAposValidacoes(
        int numeroPedido,
        CadastrarAtualizarCaracteristicaVolumeInput dados,
        EnterpriseDBContext dbContext,
        int oidUsuario,
        ITransactionContext transactionContext)
    {
        // The characteristic is saved first, and the history text uses its QuantidadeVolume. If
        // the history insert throws, the exception reaches Executar's catch and its rollback.
        var output = _CadastraCaracteristicaVolume(numeroPedido, dados, dbContext, transactionContext);
        _GerarHistoricoPedido(numeroPedido, $"Característica de volume cadastrada  -  {output.QuantidadeVolume} volumes - API Enterprise| [POST /CaracteristicaVolume] - versão{ObterVersao._()}", oidUsuario, dbContext);
        return new()
        {
            Resultado = output,
            Status = StatusOperacao.SUCESSO
        };
    }

    public BuscarCadastrarAtualizarCaracteristicaVolumeOutput _CadastraCaracteristicaVolume(
        int numeroPedido,
        CadastrarAtualizarCaracteristicaVolumeInput dados,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        // PaginaOrdemSeparacao and SequenciaOrdemSeparacao are fixed at 0 and "0" on creation;
        // only load, volumes, weights and type come from the input.
        var caracteristicaVolumePedido = new Models.CaracteristicaVolumePedido
        {
            NumeroPedido = numeroPedido,
            PaginaOrdemSeparacao = 0,
            SequenciaOrdemSeparacao = "0",
            NumeroCarga = dados.NumeroCarga,
            QuantidadeVolume = dados.QuantidadeVolume,
            PesoLiquido = dados.PesoLiquido,
            PesoBruto = dados.PesoBruto,
            TipoVolume = dados.TipoVolume,
        };

        dbContext.Add(caracteristicaVolumePedido);
        dbContext.SaveChanges();

        // The output is copied from the entity after SaveChanges, so it reflects what was saved.
        return new BuscarCadastrarAtualizarCaracteristicaVolumeOutput()
        {
            NumeroPedido = caracteristicaVolumePedido.NumeroPedido,
            PaginaOrdemSeparacao = caracteristicaVolumePedido.PaginaOrdemSeparacao,
            SequenciaOrdemSeparacao = caracteristicaVolumePedido.SequenciaOrdemSeparacao,
            NumeroCarga = caracteristicaVolumePedido.NumeroCarga,
            QuantidadeVolume = caracteristicaVolumePedido.QuantidadeVolume,
            PesoLiquido = caracteristicaVolumePedido.PesoLiquido,
            PesoBruto = caracteristicaVolumePedido.PesoBruto,
            TipoVolume = caracteristicaVolumePedido.TipoVolume,
        };
    }

    public HistoricoPedido _GerarHistoricoPedido(int numeroPedido, string historico, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // The most recent history row of the order, by Data, supplies the branch, seller and
        // status fields carried into the new row.
        var ultimoHistoricoPedido = dbContext.HistoricosPedidos.Where(x => x.NumeroPedido == numeroPedido).OrderByDescending(x => x.Data).FirstOrDefault();
        dbContext.DisposeEntity(ultimoHistoricoPedido);

        // With no earlier history, the row gets empty branch, release code, release type and
        // seller, SituacaoVenda "1", SituacaoConferencia 0 and the given numeroPedido. Data comes
        // from ObterDataHoraBD rather than the local clock.
        var historicoPedidoParaCriar = new HistoricoPedido
        {
            Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
            Data = new ObterDataHoraBD().Executar(dbContext),
            CodigoFilial = ultimoHistoricoPedido?.CodigoFilial ?? string.Empty,
            NumeroPedido = ultimoHistoricoPedido?.NumeroPedido ?? numeroPedido,
            OidUsuario = oidUsuario,
            CodigoSenhaLiberacao = ultimoHistoricoPedido?.CodigoSenhaLiberacao ?? string.Empty,
            SituacaoVenda = ultimoHistoricoPedido?.SituacaoVenda ?? "1",
            SituacaoConferencia = ultimoHistoricoPedido?.SituacaoConferencia ?? 0,
            TipoLiberacao = ultimoHistoricoPedido?.TipoLiberacao ?? string.Empty,
            Historico = historico,
            CodigoVendedor = ultimoHistoricoPedido?.CodigoVendedor ?? string.Empty,
        };

        dbContext.Add(historicoPedidoParaCriar);
        dbContext.SaveChanges();
        return historicoPedidoParaCriar;
    }

    /// <summary>
    /// This lookup, like the two below, is wrapped by MemoizeOneArgument and keyed by a tuple that
    /// includes the dbContext instance. The delegates are instance fields, so anything they keep
    /// belongs to one CadastrarCaracteristicaVolume object.
    /// </summary>
    private Func<(int numeroPedido, EnterpriseDBContext dbContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Pedido>(input =>
    {
        var dbContext = input.dbContext;
        var numeroPedido = input.numeroPedido;

        // SingleOrDefault returns null when the order is absent and throws if more than one row
        // has that number.
        var pedido = dbContext.Pedidos.Where(x => x.NumeroPedido == numeroPedido).SingleOrDefault();
        dbContext.DisposeEntity(pedido);

        return pedido;
    })
    .Memoize();

    private Func<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), IList<ItemFaturado>> _ObterItensCarga = new MemoizeOneArgument<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), IList<ItemFaturado>>(input =>
    {
        var dbContext = input.dbContext;
        var numeroPedido = input.numeroPedido;
        var numeroCarga = input.numeroCarga;

        // Only items with neither a cancellation date nor an invoicing date count as the load's
        // items; ToList runs the query once.
        var itensCarga = dbContext.ItensFaturados.Where(i => i.NumeroPedido == numeroPedido && i.NumeroCarga == numeroCarga)
                                                 .Where(i => i.DataCancelamento == null && i.DataFaturamento == null)
                                                 .ToList();

        return itensCarga;
    })
    .Memoize();

    private Func<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), CaracteristicaVolumePedido> _ObterCaracteristicaVolumePedido = new MemoizeOneArgument<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), CaracteristicaVolumePedido>(input =>
    {
        var dbContext = input.dbContext;
        var numeroPedido = input.numeroPedido;
        var numeroCarga = input.numeroCarga;

        var caracteristicasVolumePedido = dbContext.CaracteristicaVolumePedido.Where(i => i.NumeroPedido == numeroPedido && i.NumeroCarga == numeroCarga).SingleOrDefault();
        dbContext.DisposeEntity(caracteristicasVolumePedido);

        return caracteristicasVolumePedido;
    })
    .Memoize();
}
