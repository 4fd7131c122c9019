/*
 * Data class for one NF-e payment entry by NumeroOrdem and DocumentoDeOrigemOid: TPag, value,
 * date, Bandeira, Autorizacao, terminal and CNPJ fields.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DadosPagamentoNFe
    {
        public string Autorizacao { get; set; }
        public string Bandeira { get; set; }
        public string Cnpj { get; set; }
        public string CnpjRecebedor { get; set; }
        public DateTime? DataPagamento { get; set; }
        public string DescricaoPagamento { get; set; }
        public int DocumentoDeOrigemOid { get; set; }
        public int Id { get; set; }
        public string IdentificadorTerminal { get; set; }
        /// <summary>
        /// IndicadorPagamento and TipoIntegracao are decimals rather than integers.
        /// </summary>
        public decimal IndicadorPagamento { get; set; }
        public int NumeroOrdem { get; set; }
        public decimal TipoIntegracao { get; set; }
        public string TPag { get; set; }
        public decimal ValorPagamento { get; set; }
    }
}
