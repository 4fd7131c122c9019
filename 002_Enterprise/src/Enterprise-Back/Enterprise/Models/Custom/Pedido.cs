/*
 * Sales order held as one flat record. The customer's address, contact and tax data sit on the
 * order as text beside ClienteOid, followed by header values, freight, insurance and discount
 * amounts, release codes and status strings. It also has navigation to a complement, the origin
 * depot, the seller, the item lines and the payment forecasts. The class only carries data, and
 * any shared behaviour comes from BaseTabela. Non-nullable decimals and ints read 0 when unset,
 * while the nullable ones can tell "not given" apart from zero.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Pedido : BaseTabela
    {
        public string Apelido { get; set; }

        public string ArquivoCDL { get; set; }

        public decimal? Atuarec { get; set; }

        public string BairroCliente { get; set; }

        public string CepCliente { get; set; }

        public string CidadeCliente { get; set; }

        public string ClienteContribuinteICMS { get; set; }

        /// <summary>
        /// Customer key as an int. BairroCliente, CepCliente and the other ...Cliente fields are
        /// separate text values and are not filled from this key in this class.
        /// </summary>
        public int ClienteOid { get; set; }

        public int? Codforout { get; set; }

        public string CodigoDepositoOrigem { get; set; }

        public int? CodigoEnderecoCobranca { get; set; }

        public int? CodigoEnderecoEntrega { get; set; }

        public string CodigoFilialPedidoTransferencia { get; set; }

        public string CodigoMensagem { get; set; }

        public string CodigoRoteiro { get; set; }

        /// <summary>
        /// Six release-code strings, one for each suffix: ClienteAtraso, ClienteBloqueado, Credito,
        /// Desconto, FormaPagamento and LimiteCredito.
        /// </summary>
        public string CodigoSenhaLiberacaoClienteAtraso { get; set; }

        public string CodigoSenhaLiberacaoClienteBloqueado { get; set; }

        public string CodigoSenhaLiberacaoCredito { get; set; }

        public string CodigoSenhaLiberacaoDesconto { get; set; }

        public string CodigoSenhaLiberacaoFormaPagamento { get; set; }

        public string CodigoSenhaLiberacaoLimiteCredito { get; set; }

        public string CodigoTransportadora { get; set; }

        public string CodigoTransportadora2 { get; set; }

        public string CodigoTratamentoListaPreco { get; set; }

        public string CodigoVendedor { get; set; }

        public string ComplementoCliente { get; set; }

        /// <summary>
        /// Single navigation to the order's complement. It has no initializer, so it is null until
        /// assigned or loaded.
        /// </summary>
        public ComplementoPedidoVenda ComplementoPedidoVenda { get; set; }

        /// <summary>
        /// Both payment-condition fields are required ints and read 0 when unset, unlike the
        /// nullable Rformadepagar.
        /// </summary>
        public int CondicaoPagamento { get; set; }

        public int CondicaoPagamentoPosterior { get; set; }

        public string Contato { get; set; }

        public decimal? Contrato { get; set; }

        public string CpfCnpjCliente { get; set; }

        public decimal? Cqualidade { get; set; }

        public DateTime? DataAtualizacaoValor { get; set; }

        public DateTime? DataPedido { get; set; }

        public DateTime? DataPrevisaoEntrega { get; set; }

        public DateTime? DataPrimeiroPagamento { get; set; }

        /// <summary>
        /// Navigation object for the origin depot, kept next to the CodigoDepositoOrigem string
        /// code.
        /// </summary>
        public Deposito DepositoOrigem { get; set; }

        /// <summary>
        /// Required discount value, 0 when unset. PerDescto below is a separate nullable field.
        /// </summary>
        public decimal Desconto { get; set; }

        public decimal? Desmembrado { get; set; }

        public string Destino { get; set; }

        public DateTime? DtValidade { get; set; }

        /// <summary>
        /// Tri-state value: null means nothing was set, as distinct from true and false.
        /// </summary>
        public bool? Empenho { get; set; }

        public string EnderecoCliente { get; set; }

        public string EnderecoFatura { get; set; }

        public decimal? Etapa { get; set; }

        public decimal FatorEmpresa { get; set; }

        public string Filial { get; set; }

        public string FilialVenda { get; set; }

        public string FlagEmit { get; set; }

        public decimal FreteOrcamento { get; set; }

        /// <summary>
        /// The time is kept as text, separate from the nullable DataPedido.
        /// </summary>
        public string HoraPedido { get; set; }

        public string InscricaoEstadualCliente { get; set; }

        public string Inscsufracli { get; set; }

        /// <summary>
        /// Order lines. The list has no initializer, so it is null until assigned or loaded.
        /// </summary>
        public List<ItemPedido> ItensPedido { get; set; }

        public string LibFrete { get; set; }

        public string LibMarkmin { get; set; }

        public string LibPrazoMedio { get; set; }

        public string LibTpDoc { get; set; }

        public int MoedaCorrecaoValor { get; set; }

        public string NaoAprovado { get; set; }

        public string NumeroCliente { get; set; }

        public string NumeroFrete { get; set; }

        public string NumeroOrcamento { get; set; }

        public int? NumeroOrdem { get; set; }

        /// <summary>
        /// Required int order number. NumeroPedidoFilial holds a separate text number.
        /// </summary>
        public int NumeroPedido { get; set; }

        public string NumeroPedidoFilial { get; set; }

        public string NumeroRomaneio { get; set; }

        public string Observacao { get; set; }

        public string Observacoes { get; set; }

        public int OidContato { get; set; }

        public int? OidRevenda { get; set; }

        public string OrdemProduto { get; set; }

        public string OrgaoPubClie { get; set; }

        public decimal OutrasDespesasInclusas { get; set; }

        public string Pendente { get; set; }

        /// <summary>
        /// The freight and insurance percentages and values are required decimals, so they read 0
        /// rather than null when not set.
        /// </summary>
        public decimal PercentualFrete { get; set; }

        public decimal PercentualSeguro { get; set; }

        public decimal? PercipiSeguro { get; set; }

        public decimal? PerDescto { get; set; }

        public decimal? PlanoSemJuros { get; set; }

        public decimal? PrazoMedio { get; set; }

        /// <summary>
        /// Payment forecasts of this order. Each PrevisaoPedido also points back here through its
        /// Pedido property. The list is null until assigned or loaded.
        /// </summary>
        public List<PrevisaoPedido> PrevisaoPedido { get; set; }

        public string RazaoCliente { get; set; }

        public int? RcarenciaParcela { get; set; }

        public int? RdocEntrada { get; set; }

        public int? RdocPlano { get; set; }

        public string Receber { get; set; }

        public string Referencia { get; set; }

        public string RefQualidade { get; set; }

        public string ReservaConjunto { get; set; }

        public string ResponsavelFilialSolicitada { get; set; }

        public string ResponsavelFilialSolicitante { get; set; }

        public int? Rformadepagar { get; set; }

        public string Sitmon { get; set; }

        public string SitSaga { get; set; }

        public string Situacao { get; set; }

        public int SituacaoConferencia { get; set; }

        public string SituacaoCrediario { get; set; }

        public string SituacaoManutencao { get; set; }

        public string SituacaoVenda { get; set; }

        public decimal? TaxaNf { get; set; }

        public string TelefoneCliente { get; set; }

        public decimal? TemConjunto { get; set; }

        public decimal TemSeguro { get; set; }

        public string TipoFrete { get; set; }

        public string TipoNota { get; set; }

        public string TipoVenda { get; set; }

        /// <summary>
        /// Required total. It is stored as given and is not computed from ItensPedido in this
        /// class.
        /// </summary>
        public decimal TotalPedido { get; set; }

        /// <summary>
        /// TPO and TPOEnt are strings, while TpoOutraEnt is a nullable int.
        /// </summary>
        public string TPO { get; set; }

        public string TPOEnt { get; set; }

        public int? TpoOutraEnt { get; set; }

        public decimal Tributado { get; set; }

        public decimal? TxRevenda { get; set; }

        public string UFCliente { get; set; }

        public int? Urgente { get; set; }

        public string UsuarioCrediario { get; set; }

        public decimal ValorCredito { get; set; }

        public decimal ValorEntrada { get; set; }

        public decimal? ValorFat { get; set; }

        public decimal ValorFrete { get; set; }

        public decimal? ValorRec { get; set; }

        public decimal ValorSeguro { get; set; }

        public decimal? ValPedTX { get; set; }

        /// <summary>
        /// Seller navigation, kept beside the CodigoVendedor text code.
        /// </summary>
        public Vendedor Vendedor { get; set; }

        public decimal ViaMont { get; set; }

        public decimal? ViaOrcamento { get; set; }

        public decimal? ViaOrdemSeparacao { get; set; }
    }
}
