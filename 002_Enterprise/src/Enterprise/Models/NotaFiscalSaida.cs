/*
 * Outgoing invoice header on BaseTabela with order, client, branch, fiscal codes, freight and tax
 * amounts, integration flags and references to items, register sale, complement, XML, carrier,
 * branch and client. Its DefinirValoresPadrao override runs the base defaults and then normalises
 * text and flags: a fixed set of string fields is trimmed at the end with nulls turned into empty
 * strings, FlagEmissao defaults to 0, and Atualizado and Integrado default to false.
 */
using System;
using System.Collections.Generic;
using Enterprise.Web;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using DocumentFormat.OpenXml.Drawing;

namespace Enterprise.Models
{
    public class NotaFiscalSaida : BaseTabela
    {
        //Campos do Cabeçalho
        public int NumeroOrdem { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int NumeroPedido { get; set; }
        public int NumeroOrdemVenda { get; set; }
        public int CodigoCliente { get; set; }
        /// <summary>
        /// DataEmissao is a non-nullable DateTime, so an unset value is DateTime.MinValue rather
        /// than null; DataCancelamento is the nullable one.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        public string CodigoFilial { get; set; }
        public DateTime? DataCancelamento { get; set; }
        public decimal ValorContabil { get; set; }
        public string CodigoTransportadora { get; set; }
        public string Cfop { get; set; }
        public string TPO { get; set; }
        public string ModeloNF { get; set; }
        public bool? RecalcularCustoMedio { get; set; }
        public bool? IntegracaoFaturamento { get; set; }
        public string IntegracaoEstoque { get; set; }
        public bool? IntegracaoContaReceber { get; set; }
        public bool? IntegracaoContabilidadeGeral { get; set; }
        public bool? IntegracaoLivrosFiscais { get; set; }
        public string CodigoMeioTransporte { get; set; }
        public string CodigoRoteiro { get; set; }
        public string CodigoTransportadora2 { get; set; }
        public string PedidoImpo { get; set; }
        public string TipoNota { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the int? CodigoNaturezaOperacao on NotaFiscalEntrada, and the
        /// override below leaves it unchanged.
        /// </summary>
        public int CodigoNaturezaOperacao { get; set; }
        public int? DocumentoDeOrigemOid { get; set; }
        public string FilialTransferencia { get; set; }
        public decimal Desconto { get; set; }
        public string NumeroNotaFiscalEcf { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal ValorSeguro { get; set; }
        public decimal ValorSubstituicaoTributaria { get; set; }
        public string CodigoVendedor { get; set; }
        public string EspecieDocumento { get; set; }
        public int CondicaoPagamentoOid { get; set; }
        public string Estado { get; set; }
        public decimal ValorIsentoIcms { get; set; }
        public bool? Atualizado { get; set; }
        public byte? FlagEmissao { get; set; }
        public bool? Integrado { get; set; }
        /// <summary>
        /// These navigation properties are plain references; the defaults method neither creates
        /// nor checks any of them.
        /// </summary>
        public List<ItemNotaFiscalSaida> ItensNota { get; set; }
        public VendaRegistradaCaixa VendaRegistradaCaixa { get; set; }
        public ComplementoNotaFiscalSaida ComplementoNotaFiscalSaida { get; set; }
        public NotaEletronicaXml NotaEletronicaXml { get; set; }
        public Transportadora Transportadora { get; set; }
        public Filial Filial { get; set; }
        public Pessoa Cliente{ get; set; }

        /// <summary>
        /// Rewrites fields in place; usuario and dbContext are only passed on to the base
        /// implementation.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            // Base defaults run first, so any string value they set is also trimmed and
            // null-checked by the lines below.
            base.DefinirValoresPadrao(usuario, dbContext);
            // Each line maps null to "" and otherwise removes trailing whitespace only, so "123  "
            // becomes "123" while " 12" keeps its leading space; EspecieDocumento and Estado are
            // not in this list and may remain null.
            this.NumeroNota = this.NumeroNota == null ? "" : this.NumeroNota.TrimEnd();
            this.Serie = this.Serie == null ? "" : this.Serie.TrimEnd();
            this.CodigoFilial = this.CodigoFilial == null ? "" : this.CodigoFilial.TrimEnd();
            this.Cfop = this.Cfop == null ? "" : this.Cfop.TrimEnd();
            this.TPO = this.TPO == null ? "" : this.TPO.TrimEnd();
            this.ModeloNF = this.ModeloNF == null ? "" : this.ModeloNF.TrimEnd();
            this.IntegracaoEstoque = this.IntegracaoEstoque == null ? "" : this.IntegracaoEstoque.TrimEnd();
            this.CodigoMeioTransporte = this.CodigoMeioTransporte == null ? "" : this.CodigoMeioTransporte.TrimEnd();
            this.CodigoRoteiro = this.CodigoRoteiro == null ? "" : this.CodigoRoteiro.TrimEnd();
            this.CodigoTransportadora = this.CodigoTransportadora == null ? "" : this.CodigoTransportadora.TrimEnd();
            this.CodigoTransportadora2 = this.CodigoTransportadora2 == null ? "" : this.CodigoTransportadora2.TrimEnd();
            this.PedidoImpo = this.PedidoImpo == null ? "" : this.PedidoImpo.TrimEnd();
            this.TipoNota = this.TipoNota == null ? "" : this.TipoNota.TrimEnd();
            this.NumeroNotaFiscalEcf = this.NumeroNotaFiscalEcf == null ? "" : this.NumeroNotaFiscalEcf.TrimEnd();
            this.CodigoVendedor = this.CodigoVendedor == null ? "" : this.CodigoVendedor.TrimEnd();
            this.FilialTransferencia = this.FilialTransferencia == null ? "" : this.FilialTransferencia.TrimEnd();
            // Only null is replaced: FlagEmissao null becomes 0 and the two flags become false,
            // while an explicit 1 or true is kept; IntegracaoFaturamento and the other Integracao
            // flags stay nullable.
            this.FlagEmissao = !this.FlagEmissao.HasValue ? (byte)0 : this.FlagEmissao;
            this.Atualizado = !this.Atualizado.HasValue ? false : this.Atualizado;
            this.Integrado = !this.Integrado.HasValue ? false : this.Integrado;
        }
    }
}
