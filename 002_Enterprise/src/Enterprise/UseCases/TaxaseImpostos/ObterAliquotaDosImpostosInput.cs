/*
 * Input record: Imposto is the tax name matched exactly, OidOperacao filters rInstituicao, and
 * MovSaida selects the situation id.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Transactions;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ObterAliquotaDosImpostosInput
    {
        public string Imposto { get; set; }
        public int OidOperacao { get; set; }
        public bool MovSaida { get; set; }
    }
}
