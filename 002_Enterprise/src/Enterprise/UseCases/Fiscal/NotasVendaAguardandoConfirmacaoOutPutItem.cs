/*
 * One row of the pending-confirmation query: invoice number and series, order number and dates,
 * branches, customer name, product codes and description, quantity and unit, and expected delivery
 * date.
 */
using System;

namespace Enterprise.UseCases.Fiscal
{
    public record NotasVendaAguardandoConfirmacaoOutPutItem
    {
        public string NumNota { get; set; }
        public string Serie { get; set; }
        public int NumPed { get; set; }
        public DateTime DtPedido { get; set; }
        public DateTime DtEmis { get; set; }
        public string Filial { get; set; }
        public string FilialRetirada { get; set; }
        public string RazaoCli { get; set; }
        public string CodPro { get; set; }
        public string CodInterno { get; set; }
        public string DescricaoLonga { get; set; }
        public decimal Quant { get; set; }
        public string Unid { get; set; }
        public DateTime DtPrevisaoEntrega { get; set; }
        /// <summary>
        /// Id of the CONTROLECONFIRMACAONF row (CNF.ID) that produced this item.
        /// </summary>
        public int IdControleConfirmacaoNF { get; set; }
    }
}
