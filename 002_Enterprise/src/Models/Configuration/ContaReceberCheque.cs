/*
 * Data class for a cheque tied to a receivable: issuer name and CPF/CNPJ, cheque, bank, branch and
 * account numbers, related Oids, and a ContaAReceber navigation.
 */
using System;

namespace Enterprise.Models
{
    public class ContaReceberCheque
    {
        public int Oid { get; set; }
        public int OidContaReceber { get; set; }
        public int OidAtoFinanceiroContaPagar { get; set; }
        public int OidFontePagadora { get; set; }
        public string NomeEmitente { get; set; }
        public string CpfCnpjEmitente { get; set; }
        /// <summary>
        /// These numbers are int, so any leading zeros are not kept.
        /// </summary>
        public int NumeroCheque { get; set; }
        public int NumeroBanco { get; set; }
        public int NumeroAgencia { get; set; }
        public int NumeroConta { get; set; }
        public int OidItemPrevisaoPagamento { get; set; }
        public ContaAReceber ContaAReceber { get; set; }
    }
}
