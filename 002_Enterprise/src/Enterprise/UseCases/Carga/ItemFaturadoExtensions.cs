using System.Linq;

namespace Enterprise.Models.Extensions;

/// <summary>
/// Filtros comuns sobre os itens faturados (tabela ItemFaturado: reservas de itens de pedido em cargas).
/// </summary>
public static class ItemFaturadoExtensions
{
    /// <summary>Itens ainda não faturados (coluna Faturado vazia).</summary>
    public static IQueryable<ItemFaturado> SemFaturamento(this IQueryable<ItemFaturado> itens)
    {
        return itens.Where(p => p.DataFaturamento == null);
    }

    /// <summary>Itens não cancelados (coluna Cancelado vazia).</summary>
    public static IQueryable<ItemFaturado> SemCancelamento(this IQueryable<ItemFaturado> itens)
    {
        return itens.Where(p => p.DataCancelamento == null);
    }

    /// <summary>Itens vinculados a uma carga (NUMEROLISTA preenchido).</summary>
    public static IQueryable<ItemFaturado> ComNumeroDeCarga(this IQueryable<ItemFaturado> itens)
    {
        return itens.Where(p => p.NumeroCarga > 0);
    }
}
