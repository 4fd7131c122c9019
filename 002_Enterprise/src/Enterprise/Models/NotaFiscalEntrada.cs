/*
 * Incoming invoice header on BaseTabela, with supplier, dates, branch, fiscal codes, integration
 * flags and amounts, its item list and a complement object. Its only logic overrides
 * DefinirValoresPadrao: after the base defaults run, it raises low oid fields to 7, turns null
 * flags into false and turns null EspecieDocumento and Estado into empty strings. Oids already at
 * 7 or more, non-null flags and non-null strings are left as they are.
 */
using System;
using System.Collections.Generic;
using Enterprise.Web;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using DocumentFormat.OpenXml.Office2010.PowerPoint;

namespace Enterprise.Models
{
    public class NotaFiscalEntrada : BaseTabela
    {
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int OidFornecedor { get; set; }
        public DateTime? DataEmissao { get; set; }
        public int NumeroOrdem { get; set; }
        public DateTime? DataCancelamento { get; set; }
        public DateTime? DataChegada { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoFilialTransferencia { get; set; }
        /// <summary>
        /// Stays null unless assigned; the defaults method below does not create it.
        /// </summary>
        public List<ItemNotaFiscalEntrada> ItensNota { get; set; }
        public string SituacaoLote { get; set; }
        public string IntegracaoEstoque { get; set; }
        public string TPO { get; set; }
        public bool? Atualizado { get; set; }
        public bool? RecalcularCustoMedio { get; set; }
        public bool? AguardandoConferencia { get; set; }
        public string ModeloNF { get; set; }
        public int? DocumentoDeOrigemOid { get; set; }
        public decimal Desconto { get; set; }
        public decimal ValorContabil { get; set; }
        public bool? CustoMedio { get; set; }
        public string CFOP { get; set; }
        public ComplementoNotaFiscalEntrada ComplementoNotaFiscalEntrada { get; set; }
        public string CodigoTransportadora { get; set; }
        public int? CodigoNaturezaOperacao { get; set; }
        public decimal ValorIsentoIcms { get; set; }
        public string Estado { get; set; }
        public string EspecieDocumento { get; set; }
        public bool? Integrado { get; set; }
        public bool? IntegracaoContaPagar { get; set; }
        public bool? IntegracaoContabilidadeGeral { get; set; }
        public bool? IntegracaoCaixaBancos { get; set; }
        public bool? IntegracaoLivroFiscal { get; set; }
        public bool? IntegracaoFluxoDeCaixa { get; set; }
        public bool? Contabilizado { get; set; }
        public int? LocalPortador { get; set; }
        public int? ContaBancariaOid { get; set; }
        public decimal ValorISS { get; set; }
        public decimal BaseCalculoISS { get; set; }
        public decimal ValorOutrosIcms { get; set; }
        /// <summary>
        /// Normalises this row in place; usuario and dbContext are only passed on to the base
        /// implementation, which is called first.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            // Running the base first means anything it sets on these properties still passes
            // through the checks below.
            base.DefinirValoresPadrao(usuario, dbContext);
            // OidFornecedor is a plain int that starts at 0, and it becomes 7 whenever it is below
            // 7: 0 or 5 give 7, while 15 stays 15.
            if (this.OidFornecedor < 7)
            {
                this.OidFornecedor = 7;
            }
            // GetValueOrDefault maps null to 0, so a missing DocumentoDeOrigemOid is set to 7 just
            // like an explicit 0 or 4; the next three blocks apply the same rule to their fields.
            if (this.DocumentoDeOrigemOid.GetValueOrDefault() < 7)
            {
                this.DocumentoDeOrigemOid = 7;
            }
            if (this.CodigoNaturezaOperacao.GetValueOrDefault() < 7)
            {
                this.CodigoNaturezaOperacao = 7;
            }
            if (this.LocalPortador.GetValueOrDefault() < 7)
            {
                this.LocalPortador = 7;
            }
            if (this.ContaBancariaOid.GetValueOrDefault() < 7)
            {
                this.ContaBancariaOid = 7;
            }
            // Each flag below is only filled when null, so an explicit true or false is kept;
            // IntegracaoCaixaBancos, RecalcularCustoMedio and AguardandoConferencia are not
            // defaulted here and may stay null.
            if (!this.Atualizado.HasValue)
            {
                this.Atualizado = false;
            }
            if (!this.Integrado.HasValue)
            {
                this.Integrado = false;
            }
            if (!this.CustoMedio.HasValue)
            {
                this.CustoMedio = false;
            }
            if (!this.Contabilizado.HasValue)
            {
                this.Contabilizado = false;
            }
            if (!this.IntegracaoContabilidadeGeral.HasValue)
            {
                this.IntegracaoContabilidadeGeral = false;
            }
            if (!this.IntegracaoContaPagar.HasValue)
            {
                this.IntegracaoContaPagar = false;
            }
            if (!this.IntegracaoFluxoDeCaixa.HasValue)
            {
                this.IntegracaoFluxoDeCaixa = false;
            }
            if (!this.IntegracaoLivroFiscal.HasValue)
            {
                this.IntegracaoLivroFiscal = false;
            }
            // Null strings become empty without trimming, unlike NotaFiscalSaida, which also trims
            // trailing spaces; other strings such as NumeroNota may still be null.
            if (this.EspecieDocumento == null)
            {
                this.EspecieDocumento = "";
            }
            if (this.Estado == null)
            {
                this.Estado = "";
            }
        }
    }
}
