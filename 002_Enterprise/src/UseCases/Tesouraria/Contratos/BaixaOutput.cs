/*
 * Result records: a base output with the financial act's oid and name, two empty subtypes, and a
 * preparation output pairing an AtoFinanceiro with account oids.
 */
using System.Collections.Generic;

using Enterprise.Models;

namespace Enterprise.UseCases.Tesouraria.Contratos
{
    public record BaixaOutput
    {
        public int AtoFinanceiroOid { get; set; }

        public string AtoFinanceiroNome { get; set; }
    }

    public record BaixaContaAPagarOutput : BaixaOutput
    {
    }

    public record BaixaContaAReceberOutput : BaixaOutput
    {
    }

    public record PrepararBaixaOutput
    {
        public AtoFinanceiro AtoFinanceiro { get; set; }

        /// <summary>
        /// Record equality compares this list by reference, not by its contents.
        /// </summary>
        public IList<int> ContasOid { get; set; }
    }
}
