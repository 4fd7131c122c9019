/*
 * Private nested records give the class typed, in-memory shapes for an order. DadosPedido holds
 * the order header with its Filial, Cliente and EnderecoEntrega, and ItemPedido holds each line
 * with its Produto. TotalTipoEntrega holds three decimal amounts split by delivery kind. None of
 * them carries logic, and as records, two instances are equal when all their property values are
 * equal, with nested records compared the same way.
 */
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
    {
        #region Records

        /// <summary>
        /// Every property has a setter, so changing one after an instance is placed in a dictionary
        /// or set changes its hash and equality.
        /// </summary>
        private record DadosPedido
        {
            public Filial Filial { get; set; }
            /// <summary>
            /// This Tpo is a plain string, not the Tpo record declared below.
            /// </summary>
            public string Tpo { get; set; }
            public decimal TotalPedido { get; set; }
            public decimal ValorPagoAVista { get; set; }
            public int NumeroOrdemVenda { get; set; }
            public int CondicaoPagamentoOid { get; set; }
            public Cliente Cliente { get; set; }
            public EnderecoEntrega EnderecoEntrega { get; set; }
            public bool SimplesFaturamento { get; set; }
        }

        private record ItemPedido
        {
            public string TipoEntrega { get; set; }
            public string CodigoFilial { get; set; }
            public decimal Preco { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
            public int NumeroItem { get; set; }
            public Produto Produto { get; set; }
        }
        private record Produto
        {
            public string Codigo { get; set; }
            public string DigitoVerificador { get; set; }
            public string Origem { get; set; }
            public string CodigoClassificacaoFiscal { get; set; }
        }
        /// <summary>
        /// Decimal keeps these amounts exact in base ten, so summing currency values adds no binary
        /// rounding error.
        /// </summary>
        private record TotalTipoEntrega
        {
            public decimal EntregaCaixa { get; set; }

            public decimal EntregaExpedicao { get; set; }

            public decimal EntregaFutura { get; set; }
        }
        private record Tpo
        {
            public int Oid { get; set; }
            public string HierarquiaNumero { get; set; }
            public string HierarquiaMascara { get; set; }
        }
        private record Filial
        {
            public string Codigo { get; set; }
            public int Oid { get; set; }
            public int EmpresaOid { get; set; }
            public string Estado { get; set; }
        }
        private partial record Cliente
        {
            public int Oid { get; set; }
            public string RazaoSocial { get; set; }
            public string Nome { get; set; }
            public string CpfCnpj { get; set; }
            public TipoPessoa TipoPessoa { get; set; }
            public string InscricaoEstadual { get; set; }
            public string InscricaoMunicipal { get; set; }
            public string Nif { get; set; }
            public string Agrupador { get; set; }
            public string MotivoCadastro { get; set; }
            public string RetemDirf { get; set; }
            public string NaoContribuinte { get; set; }
        }
        #endregion
    }
}
