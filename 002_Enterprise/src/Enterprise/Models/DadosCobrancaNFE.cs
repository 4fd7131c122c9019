/*
 * NF-e billing installment for an order number, with original, discount and net values, an
 * optional due date and two duplicate numbers, one of them for the DANFE. BloqueiaImpFatDup is a
 * decimal, not a bool.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DadosCobrancaNFE
    {
        public decimal BloqueiaImpFatDup { get; set; }
        public string NDup { get; set; }
        public string NDupDanfe { get; set; }
        public int NumeroOrdem { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal ValorOriginal { get; set; }
        public DateTime? Vencimento { get; set; }
    }
}
