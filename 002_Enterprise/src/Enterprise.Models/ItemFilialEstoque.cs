/*
 * Holds the stock and purchasing state of one product in one branch. This covers quantities on
 * hand, ordered, reserved and in transit, stock limits, average costs and taxes, and last receipt
 * and purchase data. It also has flags that block sales, purchases, reservations or transfers. It
 * is plain data with navigations to Filial and Produto, and no defaults are applied here.
 */
#region Usings
using System;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemFilialEstoque   
     */
    public class ItemFilialEstoque
    {
        /// <summary>
        /// Key value paired with the Filial navigation below; CodigoProduto pairs with Produto in
        /// the same way.
        /// </summary>
        public string CodigoFilial { get; set; }
        public Filial Filial { get; set; }//NAVEGAÇÃO
        public string CodigoProduto { get; set; }
        public Produto Produto { get; set; }//NAVEGAÇÃO
        public string DigitoVerificador { get; set; }
        /// <summary>
        /// Quantity fields here are non-null decimals, so they hold 0 until set.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal QuantidadeEstoqueAntigo { get; set; }
        public decimal QuantidadePedido { get; set; }
        public bool? ControlaLote { get; set; }
        public bool? ControlaValidade { get; set; }
        public decimal QuantidadeEstoqueMinimo { get; set; }
        public decimal QuantidadeEstoqueMaximo { get; set; }
        public decimal QuantidadeMinimaCompra { get; set; }
        public decimal QuantidadeReservada { get; set; }
        public decimal? VendaMinima { get; set; }
        /// <summary>
        /// Average cost and tax fields are nullable, so null stays distinct from a zero average.
        /// </summary>
        public decimal? CustoMedio { get; set; }
        public decimal? IcmsMedio { get; set; }
        public decimal? CustoMedioSegundaMoeda { get; set; }
        public decimal SaldoEstoque { get; set; }
        public string TipoEntrega { get; set; }
        public decimal? CreditoIcmsMedio { get; set; }
        public decimal? STMedia { get; set; }
        public decimal? PISMedio { get; set; }
        public decimal? COFINSMedio { get; set; }
        public decimal? BaseSTMedia { get; set; }
        public decimal? ICMSOperacaoMedio { get; set; }
        /// <summary>
        /// Blocking flags mix bool? and bool. BloqueiaSugestaoAbastecimento,
        /// BloquearRecebimentoTransferencia and ParticipaSugestaoCompras always hold true or false;
        /// the other flags may be null.
        /// </summary>
        public bool? BloquearVenda { get; set; }
        public bool? BloqueiaReservaLote { get; set; }
        public decimal? CustoContabil { get; set; }
        public string Localizacao { get; set; }
        public decimal QuantidadeTransito { get; set; }
        public decimal QuantidadeUltimoRecebimento { get; set; }
        /// <summary>
        /// Last receipt and last purchase each keep a quantity and a date.
        /// </summary>
        public DateTime? DataUltimoRecebimento { get; set; }
        public decimal? QuantidadeUltimaCompra { get; set; }
        public DateTime? DataUltimaCompra { get; set; }
        public decimal? IcmsUltimaCompra { get; set; }
        public decimal? PrecoUnitarioUltimaCompra { get; set; }
        public decimal? LoteEconomico { get; set; }
        public decimal? SaldoMinimoEstoque { get; set; }
        public bool ParticipaSugestaoCompras { get; set; }
        public bool? BloqueiaEntregaFutura { get; set; }
        public bool? BloqueiaSolicitacaoTransferencia { get; set; }
        public bool BloqueiaSugestaoAbastecimento { get; set; }
        public bool? BloquearCompra { get; set; }
        public bool BloquearRecebimentoTransferencia { get; set; }
        public decimal? QuantidadeNaoEntregueExpedicao { get; set; }
        public decimal? QuantidadeNaoEntregueFutura { get; set; }
    }
}
