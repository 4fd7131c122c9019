/*
 * Property-only cash-closing record with register and document keys, a closing date, a
 * description, a value type and value. It also holds decimal totals (apurado, sangria, delivery
 * receipts, expected receivables), string flags Integrado and Contabilizado, and accounting and
 * revenue-source links.
 */
using System;

namespace Enterprise.Models
{
    public class FechamentoCaixa
    {
        public int oidCaixa { get; set; }
        public DateTime DataFechamento { get; set; }
        public int oidDocumento { get; set; }
        public string Descricao { get; set; }
        public string TipoValor { get; set; }
        public decimal Valor { get; set; }
        public string Integrado { get; set; }
        public string CodigoFilial { get; set; }
        public decimal ValorApurado { get; set; }
        public decimal ValorSangria { get; set; }
        public decimal ValorRecebimentoEntrega { get; set; }
        public decimal ValorContaReceberPrevisto { get; set; }
        public string Observacao { get; set; }
        public string Contabilizado { get; set; }
        public int OidApuracaoContabilFechamentoCaixa { get; set; }
        public int IdFonteReceita { get; set; }
    }
}
