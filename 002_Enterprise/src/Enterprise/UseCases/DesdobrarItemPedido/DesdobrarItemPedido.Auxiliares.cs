/*
 * Helpers for splitting an order item into several parts: they append scaled colorant rows for
 * tinted items, replace express-separation control rows, write order history entries, load items
 * and lots, and run the checks that decide whether a split is allowed. Each method works on the
 * EnterpriseDBContext it is given, and some call SaveChanges right away, so their writes persist
 * as soon as they run. The validation methods return false to reject a split.
 * _CalcularDadosTintometricos returns the same list it receives, with any derived rows appended.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.UseCases.HistoricoPedido;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.DesdobrarItemPedido;

using LoteProduto = Enterprise.Models.LoteProduto;

public partial class DesdobrarItemPedido 
{
    /// <summary>
    /// For each split entry that has a tint id, finds the base ("B") item with the same item number
    /// and gives the entry a new tint id. It then adds one row per colorant ("C") item that shares
    /// the base item's stored tint id, with the colorant quantity scaled by the split ratio. For
    /// example, colorant quantity 0.4 with 3 of 10 units split gives 0.4 * 0.3 = 0.12 before
    /// rounding. Each new row copies price, delivery and cashback data from its entry.
    /// </summary>
    public List<ObjetoDesdobramento> _CalcularDadosTintometricos(int numeroPedido, DesdobrarItemPedidoInput dados, EnterpriseDBContext dbContext, List<ObjetoDesdobramento> objetoListaDesdobramento)
    {

        // When the tint-system parameter is off, the input list is returned unchanged.
        if (_ParametroUtilizaSistemaTintometrico((1, dbContext)))
        {
            var itensPedido = dbContext.ItensPedidos
                .Include(p => p.Complemento)
                .Include(p => p.Pedido)
                .Include(p => p.Produto).ThenInclude(pc => pc.Complemento)
                .Where(p => p.NumeroPedido == numeroPedido).ToList();

            // Only the first tinted entry processed gets AtualizarTipoComponente set to true. The
            // flag is set before its colorant rows are built, so those rows copy the true value.
            var inicial = true;
            var listaDesdobramentoBase=new List<ItemPedido>();


            var dadosTintometricos = new List<ObjetoDesdobramento>();
            // New ids continue past the order's highest stored tint id. If the maximum is 3, the
            // first tinted entry gets 4 and the next gets 5, so each split group gets its own id.
            var novoIdTinta = _ObterNovoIdTinta(numeroPedido, dbContext);
            foreach (var objetoDesdobramento in objetoListaDesdobramento)
            {
                
                if (objetoDesdobramento.IdTinta is > 0)
                {
                    var itemBase = itensPedido.FirstOrDefault(p =>
                        p.NumeroItem == objetoDesdobramento.Item && p.Produto.Complemento.TipoComponenteTintometrico == "B");

                    // This ratio is the share of the original quantity that moves to this part.
                    // For example, 3 of 10 gives 0.3, and each colorant row copies it.
                    objetoDesdobramento.PercentualDesdobrar  = objetoDesdobramento.Quantidade / objetoDesdobramento.QuantidadeOriginal;

                    objetoDesdobramento.QuantidadeCalculada = objetoDesdobramento.Quantidade;
                    objetoDesdobramento.IdTinta = novoIdTinta;
                    objetoDesdobramento.TipoComponente = itemBase.Produto.Complemento.TipoComponenteTintometrico;
                    
                    // Colorants are matched by the base item's current tint id, not the new one,
                    // because that stored id is what still links them to the base in the database.
                    listaDesdobramentoBase = itensPedido
                        .Where(p => p.Produto.Complemento.TipoComponenteTintometrico == "C" &&
                            p.Complemento.IdTinta == itemBase.Complemento.IdTinta).ToList();
                    
                    foreach (var itemBaseDesdobrar in listaDesdobramentoBase)
                    {
                        var quantidadeCalculada = itemBaseDesdobrar.Quantidade * (objetoDesdobramento.Quantidade / objetoDesdobramento.QuantidadeOriginal);
                        var quantiadeCalculadaArredondada = quantidadeCalculada.Arredondar(20);

                        if (inicial)
                        {
                            objetoDesdobramento.AtualizarTipoComponente = inicial;
                        }
                        dadosTintometricos.Add(new ObjetoDesdobramento()
                        {
                            Item = itemBaseDesdobrar.NumeroItem,
                            Quantidade = quantiadeCalculadaArredondada,
                            IdTinta = novoIdTinta,
                            CodigoProduto = itemBaseDesdobrar.CodigoProduto,
                            TipoComponente = itemBaseDesdobrar.Produto.Complemento.TipoComponenteTintometrico,
                            Preco = objetoDesdobramento.Preco,
                            DescontoGeral = objetoDesdobramento.DescontoGeral,
                            Reserva = objetoDesdobramento.Reserva,
                            QuantidadeOriginal = objetoDesdobramento.QuantidadeOriginal,
                            TipoEntrega = objetoDesdobramento.TipoEntrega,
                            Sequencia = objetoDesdobramento.Sequencia,
                            ValorIPI = objetoDesdobramento.ValorIPI,
                            ValorEntrada = objetoDesdobramento.ValorEntrada,
                            ValorSaldoEntrada = objetoDesdobramento.ValorSaldoEntrada,
                            Filial = objetoDesdobramento.Filial,
                            DataMarcada = objetoDesdobramento.DataMarcada,
                            Turno = objetoDesdobramento.Turno,
                            ValorCashbackTotal = objetoDesdobramento.ValorCashbackTotal,
                            Encomenda = objetoDesdobramento.Encomenda,
                            NumeroPedido = objetoDesdobramento.NumeroPedido,
                            PrevisaoEntrega = objetoDesdobramento.PrevisaoEntrega,
                            PercentualDesdobrar = objetoDesdobramento.PercentualDesdobrar,
                            AtualizarTipoComponente = objetoDesdobramento.AtualizarTipoComponente,
                            CodigoCarga = objetoDesdobramento.CodigoCarga,
                            DigitoVerificador = objetoDesdobramento.DigitoVerificador,
                            ReservaDeLoteLista = new List<ReservaLoteProduto>()
                        });
                    }

                    if (inicial)
                    {
                        inicial = false;
                    }

                    novoIdTinta = novoIdTinta + 1;
                }

                
            }
            // Rows are appended only after the loop ends, because adding to
            // objetoListaDesdobramento while the foreach enumerates it would throw
            // InvalidOperationException.
            if (dadosTintometricos.Any())
            {
                dadosTintometricos.ForEach(p => objetoListaDesdobramento.Add(p));
            }
        }
        return objetoListaDesdobramento;
    }
    
    /// <summary>
    /// Acts only on delivery type "E" and only when the order already has express-separation
    /// control rows. It deletes any row already held under the new item number, then inserts a
    /// fresh row with the not-separated status. Each step is saved at once.
    /// </summary>
    public void _AtualizaRemoveSeparacaoExpressa(int numeroItemNovo,ObjetoDesdobramento objetoDesdobrado, EnterpriseDBContext dbContext )
    {
        // Status code written to the new control row to mark it as not yet separated.
        var separacaoExpressaNaoSeparado = 1;
        if (objetoDesdobrado.TipoEntrega == "E") // Se ouver controle de separção expressa tambem, tem que apagar
        {
            var listaControleSeparaoExpressa = dbContext.ControlesSeparacoesExpressas
                .Where(p => p.NumeroPedido == objetoDesdobrado.NumeroPedido).ToList();
            if (listaControleSeparaoExpressa.Any())
            {
                var items = listaControleSeparaoExpressa.FirstOrDefault(p => p.Item == numeroItemNovo);

                if (items != null)
                {
                    dbContext.Remove(items);
                    dbContext.SaveChanges();
                }

                var controleSeparacaoExpressaNovo = new ControleSeparacaoExpressa
                {
                    Item = numeroItemNovo,
                    NumeroPedido = objetoDesdobrado.NumeroPedido,
                    FilialRetirada = objetoDesdobrado.FilialVerificacao,
                    DataInclusao = new ObterDataHoraBD().Executar(dbContext),
                    Situacao = separacaoExpressaNaoSeparado,
                    AtualizadoEm = new ObterDataHoraBD().Executar(dbContext)
                };
                
                dbContext.Add(controleSeparacaoExpressaNovo);
                dbContext.SaveChanges();
            }
            
        }
    }
    
    
    
    
    #region HistoricoPedido
    
    
  
    
    
    /// <summary>
    /// Compares the requested delivery type with the stored one on the first item of the order that
    /// has this product, and writes history only when they differ. It has to run before the item's
    /// TipoEntrega is updated, or the change would not be detected.
    /// </summary>
    public void _GravarHistoricoMudancaTipodeEntrega(int oidUsuario, int numeroPedido, string codigoProduto, string tipoEntrega, EnterpriseDBContext dbContext)
    {
        
        var itemPedido = dbContext.ItensPedidos.Include(p => p.Pedido).Where(p =>
            p.NumeroPedido == numeroPedido && p.CodigoProduto == codigoProduto).FirstOrDefault();

        if (tipoEntrega != itemPedido.TipoEntrega)
        {
            var gravarHis = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"O tipo de entrega do produto: {codigoProduto} foi alterado de {itemPedido.TipoEntrega} para {tipoEntrega}. Desdobramento de Pedido {numeroPedido}",
                OidUsuario = oidUsuario,
                DbContext = dbContext,
            });
        }
    }
    
    
    /// <summary>
    /// Records the split for one item, with the date part of the database clock in the message
    /// text.
    /// </summary>
    private void _GravarHistoricoPedido(int numeroPedido ,int numeroItem, int oidUsuario, EnterpriseDBContext dbContext)
    {
        DateTime dtNow = new ObterDataHoraBD().Executar(dbContext);
        var gravarHis = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput
        {
            NumeroPedido = numeroPedido,
            Historico = $"Desdobramento de Pedido: {numeroPedido}, em  {dtNow.Date} - Número do item: {numeroItem}.",
            OidUsuario = oidUsuario,
            DbContext = dbContext,
        });
    }
    
    /// <summary>
    /// Writes a history entry every time it is called, even when both dates are equal or null.
    /// </summary>
    private void _GravarHistoricoMudancaPrevisaoDeEntrega(int numeroPedido, string codigoProduto, DateTime? dataPrevistaOriginal, DateTime? previsaoEntrega, int oidUsuario, EnterpriseDBContext dbContext)
    {
       
        var gerarHistorico = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"Troca Data de Previsão de Entrega, Cod Produto: {codigoProduto} de: {dataPrevistaOriginal} para: {previsaoEntrega}. Desdobramento de Pedido {numeroPedido}",
                OidUsuario = oidUsuario,
                DbContext = dbContext,
            });
    }
    #endregion
    
    
    #region Métodos privados
    
    #region Obter
    /// <summary>
    /// Loads without tracking, so changes made to these instances are not saved by SaveChanges.
    /// </summary>
    private static List<ItemPedido> _ObterItensPedido(int numeroPedido, EnterpriseDBContext dbContext) 
    {
        var itensPedidos = dbContext.ItensPedidos.AsNoTracking()
            .Include(p => p.Complemento)
            .Include(p => p.Produto).ThenInclude(Produto => Produto.Complemento)
            .Include(p => p.Produto.ItensFiliaisEstoques)
            .Where(p => p.NumeroPedido == numeroPedido).ToList();
        
        return itensPedidos;
    }

    /// <summary>
    /// Filters by item number alone and returns the first tracked match, or null when none exists.
    /// </summary>
    private ItemPedido ObterItemPedido(int numeroItem, EnterpriseDBContext dbContext) 
    {
        return dbContext.ItensPedidos
            .Include(p => p.Pedido)
            .Include(p => p.Produto).ThenInclude(Produto => Produto.Complemento)
            .FirstOrDefault(p =>  p.NumeroItem == numeroItem);
    }
    
    /// <summary>
    /// With no complement rows, or only null tint ids, DefaultIfEmpty and Max give null, and the
    /// result is 1. Otherwise it is the highest id plus 1.
    /// </summary>
    private int? _ObterNovoIdTinta(int numeroPedido, EnterpriseDBContext dbContext)
    {
        var novoIdTinta = dbContext.ItensPedidosComplemento
            .Where(ic => ic.NumeroPedido == numeroPedido)
            .Select(ic => ic.IdTinta)
            .DefaultIfEmpty()
            .Max();
        return (novoIdTinta ?? 0) + 1;
    }

    /// <summary>
    /// Joins lot reservations to lots on branch, product and internal lot, then keeps the lots
    /// whose reservation points to the given item.
    /// </summary>
    private List<LoteProduto> _ObterLotesDoItemParaValidarVendaMinima(string filial, string codPro, int itemPedido,
        EnterpriseDBContext dbContext)
    {
        var reservaLotesProdutos = dbContext.ReservasLotesProdutos;
        var lotesProdutos = dbContext.LotesProdutos;

        var inner = reservaLotesProdutos.Join(
            lotesProdutos,
            // Chaves
            r => new { FILIAL = r.CodigoFilial, COD_PRO = r.CodigoProduto, r.LoteInterno }, 
            l => new { FILIAL = l.CodigoFilial, COD_PRO = l.CodigoProduto, l.LoteInterno }, 
            
            (r, l) => new { r, l }
        );

        var final = inner
            .Where(h => h.r.Item == itemPedido)
            .Select(h => h.l);
        
        return final.ToList();
    }
    
    #endregion

    #region Validar

    /// <summary>
    /// Rejects the split when the item already has an express-separation control row and any
    /// requested part asks for delivery type "F". The non-short-circuit &amp; gives the same result
    /// here, since both operands are plain bools.
    /// </summary>
    private bool _ValidarEntregaExpressa(int itemPedido, List<DesdobramentoItemInput> quantidadesDesdobrar, List<ItemPedido> itensPedido, EnterpriseDBContext dbContext)
    {
        var validar = dbContext.ControlesSeparacoesExpressas
            .Any(p =>  p.Item == itemPedido);
        foreach (var quantidadeDesdobrar in quantidadesDesdobrar)
        {
            if (quantidadeDesdobrar.TipoEntrega == "F" & validar)
            {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the item is rejected when its billing status is 1,
    /// 2 or 3, or its product code starts with "T". It is also rejected when its status is 0 and it
    /// has an invoiced-item row or conference status "2" or "3". For example, status 0 with
    /// conference "1" and no invoiced row passes.
    /// </summary>
    private bool _ValidarSituacaoConferenciaEFaturamento(int itemPedido, List<ItemPedido> itensPedido, EnterpriseDBContext dbContext)
    {
        var validarItemFaturado = dbContext.ItensFaturados
            .Any(p => p.Item == itemPedido);
       
        var itemJaFaturado = itensPedido.FirstOrDefault(p => p.NumeroItem == itemPedido);

        if (itemJaFaturado.SituacaoFaturamento == 1
            || itemJaFaturado.SituacaoFaturamento == 2
            || itemJaFaturado.SituacaoFaturamento == 3
            || itemJaFaturado.CodigoProduto.StartsWith("T")
            || (itemJaFaturado.SituacaoFaturamento == 0)
            && (validarItemFaturado
                || itemJaFaturado.Complemento.SituacaoConferencia == "2"
                || itemJaFaturado.Complemento.SituacaoConferencia == "3")
           )
        {
            return false;
        }
        
        return true;
    }
    #endregion

    #region Verificar
    
    /// <summary>
    /// Only express parts ("E") marked as orders are checked. Stock is skipped when the item allows
    /// splitting without stock; otherwise stock must cover the quantity. For example, stock 5
    /// against quantity 8 fails.
    /// </summary>
    private bool VerificarSaldoNaExpedicao(DesdobramentoItemInput quantidadeDesdobrar, ItemADesdobrarInput itemDesdobrar,
        decimal quantidadeEstoque)
    {
        if (quantidadeDesdobrar.TipoEntrega == "E" && quantidadeDesdobrar.Encomenda != null)
        {
            if (quantidadeDesdobrar.Encomenda.Value)
            {
                if (itemDesdobrar.PermiteDesdobrarSemSaldoNaExpedicao)
                {
                    return true;
                }

                if (quantidadeEstoque < quantidadeDesdobrar.Quantidade)
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    #endregion
    
    /// <summary>
    /// Any zero or negative quantity in any part of any item rejects the whole request.
    /// </summary>
    private bool _ValidarDesdobramentoValoresZerados(DesdobrarItemPedidoInput dados)
    {
        var validaExisteItemDesdobroZerado = dados.ItensDesdobrar.Any(itemDesdobrar =>
            itemDesdobrar.QuantidadesDesdobrar.Any(itemQuantidade => itemQuantidade.Quantidade <= 0));

        if (validaExisteItemDesdobroZerado)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the first requested item is checked against the order. Rows are loaded just to test
    /// whether any match.
    /// </summary>
    private bool _ValidarNumeroPedidoEItemValido(int numeroPedido, DesdobrarItemPedidoInput dados, EnterpriseDBContext dbContext)
    {
        var validarSeItemPedidoEValido = dbContext.ItensPedidos.AsNoTracking()
            .Where(p =>
                p.NumeroPedido == numeroPedido
                &&
                p.NumeroItem == dados.ItensDesdobrar.FirstOrDefault().ItemPedido
            ).ToList();

        var validaRetorno = validarSeItemPedidoEValido.Any() ? true : false;
        
        return validaRetorno;
    }
    #endregion
}
