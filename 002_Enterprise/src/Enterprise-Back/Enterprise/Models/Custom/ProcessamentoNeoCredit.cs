/*
 * Credit processing record for one sales order and customer. It holds the branch, the seller and
 * the customer's document, purchase dates and amounts, credit limit, balance and amounts to fall
 * due. It also has delay and purchase counts, income and employment data, bank and commercial
 * references, a group, a numeric OidStatus plus a text status, timestamps and a history list.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProcessamentoNeoCredit
    {
        public int Id { get; set; }

        /// <summary>
        /// Numeric status key, kept apart from the text status field below.
        /// </summary>
        public int OidStatus { get; set; }

        public int NumeroPedido { get; set; }

        public int OidCliente { get; set; }

        public string CodigoFilial { get; set; }

        public string CodigoVendedor { get; set; }

        public string Documento { get; set; }

        public DateTime? DataPrimeiraCompra { get; set; }

        public DateTime? DataUltimaCompra { get; set; }

        public decimal? ValorMedioCompra { get; set; }

        public decimal? ValorCompraPrazo { get; set; }

        public decimal? ValorLimiteCredito { get; set; }

        public decimal? ValorSaldo { get; set; }

        public decimal? ValorVencer { get; set; }

        public decimal? ValorTotalPedido { get; set; }

        public decimal? MediaAtraso { get; set; }

        public int? PagamentoAtrasado { get; set; }

        public int? ComprasAPrazo { get; set; }

        public decimal? Renda { get; set; }

        public string Profissao { get; set; }

        public DateTime? DataAdmissao { get; set; }

        public string ReferenciaBancaria { get; set; }

        public string ReferenciaComercial { get; set; }

        public string Grupo { get; set; }

        public string StatusNeocredit { get; set; }

        public DateTime? CriadoEm { get; set; }

        public DateTime? AtualizadoEm { get; set; }

        /// <summary>
        /// Historicos has no initializer, so it is null until assigned or loaded.
        /// </summary>
        public List<HistoricoProcessamentoNeoCredit> Historicos { get; set; }
    }
}
