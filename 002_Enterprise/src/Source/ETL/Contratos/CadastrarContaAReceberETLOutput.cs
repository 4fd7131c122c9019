/*
 * Output record returning an accounts-receivable input as ContaAReceber.
 */
using Enterprise.UseCases.ETL.Contratos;

namespace Enterprise.UseCases.ETL
{
    public record CadastrarContaAReceberETLOutput
    {
        public CadastrarContaAReceberETLInput ContaAReceber { get; set; }
    }
}
