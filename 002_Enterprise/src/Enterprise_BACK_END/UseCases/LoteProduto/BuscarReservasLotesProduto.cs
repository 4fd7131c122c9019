/*
 * Collects the lot reservations for an order's items and returns each one as an output record
 * paired with its product lot. When a load number is given, validation also requires invoiced-item
 * rows for that order and load that are neither cancelled nor invoiced. In that case only order
 * items whose product appears among those rows are considered. Executar runs validation, then
 * _ContinuarAposValidacao builds the list through _ObterDadosOutput and _ConverterParaDadosOutput.
 * Validation failures and exceptions come back as an ERRO result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.LoteProduto.Conversores;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LoteProduto;
using Pedido = Enterprise.Models.Pedido;

public class BuscarReservasLotesProduto
{
    public ResultadoOperacao<List<ReservarLoteProdutoOutput>> Executar(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(numeroPedido, numeroCarga, dbContext);

            if (resultadoValidacao.DadosValidos)
            {
                return _ContinuarAposValidacao(numeroPedido,numeroCarga, dbContext);
            }

            return new ResultadoOperacao<List<ReservarLoteProdutoOutput>>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A",
                        new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                }
            };
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<List<ReservarLoteProdutoOutput>>.Obter(e);
        }
    }

    /// <summary>
    /// Runs three checks: a positive order number, an existing order, and, only when numeroCarga
    /// has a value, at least one row from _ObterItensFaturados. Without a load number the third
    /// check passes.
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<int>(0)
            .Adicionar(_ => numeroPedido > 0,
                "O numeroPedido deve ser maior que 0.")
            .Adicionar(_ => _ObterPedido((numeroPedido, dbContext)) != null,
                _ => $"Pedido não encontrado para o NumeroPedido [{numeroPedido}].")
            .Adicionar(_ => numeroCarga.HasValue ? _ObterItensFaturados((numeroPedido,numeroCarga!.Value,dbContext)).Count > 0:true,
                _ => $"Não foram encontrados registros em 'Itemfaturado' para o NumeroPedido [{numeroPedido}] e NumeroCarga [{numeroCarga}].")
            .Executar();
    }

    public ResultadoOperacao<List<ReservarLoteProdutoOutput>> _ContinuarAposValidacao(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext)
    {
        return new ResultadoOperacao<List<ReservarLoteProdutoOutput>>
        {
            Resultado = _ObterDadosOutput(numeroPedido,numeroCarga, dbContext),
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// Assumes validation has passed: pedido is dereferenced without a null check, so calling this
    /// for a missing order throws.
    /// </summary>
    public List<ReservarLoteProdutoOutput> _ObterDadosOutput(int numeroPedido, int? numeroCarga, EnterpriseDBContext dbContext)
    {
        var listaReservas = new List<ReservaLoteProduto>();

        var pedido = _ObterPedido((numeroPedido, dbContext));

        var itensFaturadosNaCarga = numeroCarga.HasValue ?
                                    _ObterItensFaturados((numeroPedido,numeroCarga!.Value, dbContext)) :
                                    null;

        // With a load, an order item is kept when some invoiced item's trimmed CodigoProduto
        // equals its own trimmed code; for example, order item "P10 " matches invoiced "P10".
        // Without a load, every order item is used.
        var itensPedido = numeroCarga.HasValue ?
                             pedido.ItensPedido.Where(x => itensFaturadosNaCarga
                                .Where(y => y.CodigoProduto.Trim() == x.CodigoProduto.Trim()).FirstOrDefault() != null).ToList() :
                         pedido.ItensPedido;
        
        itensPedido.ForEach(item =>
        {
            // A null, empty or whitespace-only withdrawal branch falls back to the order's Filial.
            var codigoFilial = !string.IsNullOrWhiteSpace(item.CodigoFilialRetirada) ? item.CodigoFilialRetirada : pedido.Filial;

            // Reservations must match branch, product, order number and item number, with one
            // query per item.
            var reservas = dbContext.ReservasLotesProdutos
                .Where(x => x.CodigoFilial == codigoFilial && x.CodigoProduto == item.CodigoProduto && x.NumeroPedido == numeroPedido && x.Item == item.NumeroItem)
                .ToList();
            listaReservas.AddRange(reservas);
        });

        return _ConverterParaDadosOutput(listaReservas, dbContext);
    }

    private Func<(int NumeroPedido, int NumeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>> _ObterItensFaturados = new MemoizeOneArgument<(int NumeroPedido, int NumeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>>(input =>
    {
        // Returns only rows where both DataCancelamento and DataFaturamento are unset.
        return input.dbContext.ItensFaturados.Where(x => x.NumeroPedido == input.NumeroPedido && x.NumeroCarga == input.NumeroCarga && x.DataCancelamento == null && x.DataFaturamento == null).ToList();
    }).Memoize();

    private Func<(int NumeroPedido, EnterpriseDBContext dbContext), Pedido?> _ObterPedido = new MemoizeOneArgument<(int NumeroPedido, EnterpriseDBContext dbContext), Pedido?>(input =>
    {
        return input.dbContext.Pedidos
            .Include(x => x.ItensPedido)!.ThenInclude(x => x.Produto)!.ThenInclude(x => x.Complemento)
            .Include(x => x.DepositoOrigem)
            .Where(x => x.NumeroPedido == input.NumeroPedido)
            .SingleOrDefault();
    }).Memoize();

    private List<ReservarLoteProdutoOutput> _ConverterParaDadosOutput(List<ReservaLoteProduto> listaReservas, EnterpriseDBContext dbContext)
    {
        var listaDadosOutput = new List<ReservarLoteProdutoOutput>();
        listaReservas.ForEach(reserva => 
        {
            // SingleOrDefault passes null to the converter when no lot matches branch, product and
            // internal lot. It throws if several lots match, and Executar reports that as an
            // error.
            var loteProdutoDb = dbContext.LotesProdutos
                .Where(x => x.CodigoFilial == reserva.CodigoFilial && x.CodigoProduto == reserva.CodigoProduto && x.LoteInterno == reserva.LoteInterno)
                .SingleOrDefault();
            
            listaDadosOutput.Add(new ConversorReservarLoteProdutoOutput().Converter(reserva, loteProdutoDb, dbContext));
        });

        return listaDadosOutput;
    }
}
