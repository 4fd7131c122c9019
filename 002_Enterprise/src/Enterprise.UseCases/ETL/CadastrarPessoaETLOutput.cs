/*
 * Result record carrying one converted person contract, in PessoaETLOutput form.
 */
using Enterprise.UseCases.ETL.Contratos;

namespace Enterprise.UseCases.ETL
{
    public record CadastrarPessoaETLOutput
    {
        public PessoaETLOutput Pessoa { get; set; }

    }
}
