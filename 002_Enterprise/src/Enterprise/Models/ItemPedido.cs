/*
 * Represents one line of an order. It carries product and quantity, several price, discount and
 * commission figures, and delivery and invoice cross-references. It also has navigations to
 * Pedido, Produto, Filial and an ItemPedidoComplemento. It inherits BaseTabela without overriding
 * its default-value hook, so no string field is trimmed or emptied here. Clone gives callers a
 * shallow copy that can be edited as a new line while still pointing at the same related objects.
 */
using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class ItemPedido : BaseTabela, ICloneable
    {
        /// <summary>
        /// NumeroPedido is a plain int kept beside the Pedido navigation. Within this class,
        /// assigning one does not update the other.
        /// </summary>
        public int NumeroPedido { get; set; }
        public string? CodigoProduto { get; set; }
        public string? DigitoVerificador { get; set; }
        public decimal Quantidade { get; set; }
        public string? Unidade { get; set; }
        /// <summary>
        /// Preco is nullable, while PrecoTabela, DescontoUnitario and ValorDesconto are not. A line
        /// with no price therefore reads null, but its discounts read 0.
        /// </summary>
        public decimal? Preco { get; set; }
        public int NumeroItem { get; set; }
        public ItemPedidoComplemento? Complemento { get; set; }
        public string? CodigoFilial { get; set; }
        public Filial? Filial { get; set; }
        public string? CodigoFilialRetirada { get; set; }
        public decimal ValorIPI { get; set; }
        public decimal DescontoAcumuladoPorItem { get; set; }
        public decimal PrecoTabela { get; set; }
        public string? TipoEntrega { get; set; }
        public decimal SituacaoFaturamento { get; set; }
        public Pedido? Pedido { get; set; }
        public Produto? Produto { get; set; }
        public string? Reserva { get; set; }
        public decimal AliquotaIPI { get; set; }
        public string? Cmipi { get; set; }
        public string? CodigoVendedor { get; set; }
        public decimal? CustoReposicao { get; set; }
        public decimal DescontoUnitario { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public string? Entregaexped { get; set; }
        public decimal Faconv { get; set; }
        public decimal Fator1 { get; set; }
        public decimal Fator2 { get; set; }
        public decimal? Fatoraux { get; set; }
        public decimal? FaturamentoDireto { get; set; }
        public string? FilialCliente { get; set; }
        public string? FilialTransferencia { get; set; }
        public decimal ComissionamentoFaixaDesconto { get; set; }
        public decimal? FlagEmit { get; set; }
        public decimal? Flagoferta { get; set; }
        public decimal? GarantiaVenda { get; set; }
        public int ClienteCentroCustoId { get; set; }
        public string? ItemFat { get; set; }
        public int? ItemRelacionado { get; set; }
        public decimal? ItemSelecionado { get; set; }
        public int? ItemServico { get; set; }
        public decimal Libest { get; set; }
        public string? CodigoSenhaQuantidadeIndisponivel { get; set; }
        public string? Lotenf { get; set; }
        public decimal? Mostruario { get; set; }
        /// <summary>
        /// The quantity fields mix types. QuantidadeEfetivaEntrega, QuantidadeDisponivelLiberada
        /// and QuantidadeEntregue are non-nullable and start at 0, while Quantcan, Quantdisp,
        /// Quantped and QuantidadeSolicitada are nullable and start at null.
        /// </summary>
        public decimal QuantidadeEfetivaEntrega { get; set; }
        public string? CodigoCarga { get; set; }
        public int NumeroOrdem { get; set; }
        public int? NumeroOrdemNotaFiscalFaturamento { get; set; }
        public int? NumeroOrdemNotaFiscalRetiradaItem { get; set; }
        public int? NumeroOrdemNotaFiscalTransferencia { get; set; }
        public int? NumeroPedidoTransferencia { get; set; }
        public int? Numpedfilial { get; set; }
        public string? Observacao { get; set; }
        public string? OrdemProducao { get; set; }
        public decimal? PaginaOrdemSeparacao { get; set; }
        public decimal? Pendente { get; set; }
        public decimal? PendenteEstoque { get; set; }
        public decimal PercentualComissao { get; set; }
        /// <summary>
        /// Percfaixadesc and Percfaixadesconto are two separate properties. Each holds its own
        /// value, and neither is computed from the other here.
        /// </summary>
        public decimal Percfaixadesc { get; set; }
        public decimal Percfaixadesconto { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal? Planosemjuros { get; set; }
        public decimal? PrecoUnitarioComIcms { get; set; }
        public decimal? Precocomis { get; set; }
        public decimal? Precocomp { get; set; }
        public decimal? Preconf { get; set; }
        public decimal? PrecoOferta { get; set; }
        public decimal? Precostx { get; set; }
        public decimal? PrecoSemTaxaFinanceira { get; set; }
        public decimal QuantidadeDisponivelLiberada { get; set; }
        public decimal? Quantcan { get; set; }
        public decimal? Quantdisp { get; set; }
        public decimal QuantidadeEntregue { get; set; }
        public decimal? Quantped { get; set; }
        public decimal? QuantidadeSolicitada { get; set; }
        public int CadastroFaixaDescontoOid { get; set; }
        public int? CarenciaParcelaOid { get; set; }
        public int? Rdocentrada { get; set; }
        public int? Rdocplano { get; set; }
        public string? SequenciaOrdemSeparacao { get; set; }
        public string? Situacao { get; set; }
        public decimal TemSeguro { get; set; }
        public string? TpaCod { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal? Valentrada { get; set; }
        public DateTime? Validadenf { get; set; }
        public decimal? ValorIcms { get; set; }
        public decimal? Valoripitx { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field into a new ItemPedido, and the result comes back as
        /// object, so callers must cast it. Value fields such as Quantidade, Preco and NumeroItem
        /// are independent after the copy. Complemento, Filial, Pedido and Produto still point to
        /// the same instances, so editing a member of the copy's Complemento also changes the
        /// original's. Assigning a new string or a new object to a property of the copy leaves the
        /// original unchanged.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
