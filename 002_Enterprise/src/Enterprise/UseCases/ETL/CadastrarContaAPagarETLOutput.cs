/*
 * Wraps one CadastrarContaAPagarETLInput in a record whose value can be read and replaced.
 */
using Enterprise.UseCases.ETL.Contratos;

namespace Enterprise.UseCases.ETL;


public record CadastrarContaAPagarETLOutput
{
    /// <summary>
    /// Record equality compares this field using the input type's own Equals.
    /// </summary>
    CadastrarContaAPagarETLInput contaAPagar;
    public CadastrarContaAPagarETLInput ContaAPagar { get => contaAPagar; set => contaAPagar = value; }
}
