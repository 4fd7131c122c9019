/*
 * Result record that holds a list of IBS_MunicipalOutput items in one property; it has no logic.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Transactions;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ListarIBS_MunicipalOutput
    {
        public List<IBS_MunicipalOutput> Aliquotas_IBS_Municipal { get; set; }
    }
}
