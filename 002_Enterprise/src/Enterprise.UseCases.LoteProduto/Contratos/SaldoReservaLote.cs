using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;

namespace Enterprise.UseCases.LoteProduto.Contratos;

/// <summary>
/// Lote com as movimentações (atualizadas) e as reservas do pedido, usado para decidir se há saldo para reservar.
/// </summary>
public record SaldoReservaLote
{
    public Models.LoteProduto Lote {get;set;}

    public List<MovimentacaoLoteProduto> MovimentacoesLote {get;set;}

    public List<ReservaLoteProduto> ReservasLote {get;set;}

    /// <summary>
    /// Quantidade movimentada no lote menos a quantidade já reservada.
    /// </summary>
    public decimal Saldo => (MovimentacoesLote?.Sum(x => x.Quantidade ?? 0) ?? 0) - (ReservasLote?.Sum(x => x.Quantidade ?? 0) ?? 0);
}
