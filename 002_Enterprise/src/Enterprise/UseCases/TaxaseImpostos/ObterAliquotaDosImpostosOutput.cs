/*
 * Carries the rate parsed from the matching TAXAFAIXA Formula, or 0 when nothing parsed.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Transactions;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ObterAliquotaDosImpostosOutput
    {
        public decimal Aliquota { get; set; }
    }
}
