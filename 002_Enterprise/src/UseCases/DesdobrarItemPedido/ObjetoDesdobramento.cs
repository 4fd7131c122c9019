/*
 * Mutable holder for one split portion of an order item. It carries order and item identifiers
 * with a sequence, the product, the quantities (current, original, calculated and percentage),
 * price, discount and tax amounts, delivery details and several flags. The properties have no
 * validation and no initializers. Nullable members start as null, decimals start at zero and bools
 * start at false. Because the class is sealed, it cannot be subclassed.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.DesdobrarItemPedido;

public sealed class ObjetoDesdobramento
{
	public int NumeroPedido { get; set; }
	public string? Filial { get; set; }
	public string? Roteiro { get; set; }
	public DateTime? PrevisaoEntrega { get; set; }
	public DateTime? DataMarcada { get; set; }
	public string? Turno { get; set; }
	public bool Faturado { get; set; }
	public int? IdTinta { get; set; }
	public string? TipoComponente { get; set; }
	public int Item { get; set; }
	public int Sequencia { get; set; }
	public string? CodigoProduto { get; set; }
	public decimal Quantidade { get; set; }
	public decimal QuantidadeOriginal { get; set; }
	public decimal PercentualDesdobrar { get; set; }
	public decimal? Preco { get; set; }
	public decimal? DescontoGeral { get; set; }
	public decimal QuantidadeCalculada { get; set; }
	public string? Reserva { get; set; }
	public bool? EntregaPosterior { get; set; }
	public decimal ValorSubstituicaoTributaria { get; set; }
	public string? TipoEntrega { get; set; }
	public decimal ValorIPI { get; set; }
	public decimal? ValorIcms { get; set; }
	public decimal? ValorEntrada { get; set; }
	public decimal? ValorSaldoEntrada { get; set; }
	public string? AcaoNoBanco { get; set; }
	public decimal? ValorCashbackTotal { get; set; }
	public bool? Encomenda { get; set; }
	public bool AtualizarTipoComponente { get; set; }
	public bool ItemPai { get; set; }
	public string? CodigoCarga { get; set; }
	public string? DigitoVerificador { get; set; }
	/// <summary>
	/// Null until assigned, because the class never creates this list itself.
	/// </summary>
	public IList<ReservaLoteProduto>? ReservaDeLoteLista { get; set; }
	public string? FilialVerificacao { get; set; }
}
