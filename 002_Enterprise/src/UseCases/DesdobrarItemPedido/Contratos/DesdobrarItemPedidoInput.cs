/*
 * Input contract for a split request, built from three nested records: the request holds items,
 * and each item holds an original quantity, four boolean flags and a list of portions, each with a
 * quantity and optional delivery details.
 */
namespace Enterprise.UseCases.DesdobrarItemPedido.Contratos;

public record DesdobrarItemPedidoInput
{
    public List<ItemADesdobrarInput> ItensDesdobrar { get; set; }
}

public record ItemADesdobrarInput
{
    public int ItemPedido { get; set; }
    public decimal QuantidadeOriginal { get; set; }
    public bool PermiteMudarTipoEntrega { get; set; }
    public bool PermiteDesdobrarComOrdemDeProducao { get; set; }
    public bool PermiteDesdobrarSemSaldoNaExpedicao { get; set; }
    public bool ConsultarCapacidadeDeCargaPorDataOuMesEAno { get; set; }
    /// <summary>
    /// This list and ItensDesdobrar have no initializer, so they stay null until a caller assigns
    /// them.
    /// </summary>
    public List<DesdobramentoItemInput> QuantidadesDesdobrar { get; set; }
}
public record DesdobramentoItemInput
{
    public decimal Quantidade { get; set; }
    public string? TipoEntrega { get; set; }
    public DateTime? PrevisaoEntrega { get; set; }
    public DateTime? DataMarcada { get; set; }
    public string? Turno { get; set; }
    /// <summary>
    /// Nullable, so null means no value was supplied; it is not the same as false.
    /// </summary>
    public bool? Encomenda { get; set; }
}
