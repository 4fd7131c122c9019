/*
 * Edits a person from EditarPessoaInput and returns PessoaOutput, with the same parameter order
 * and result type as ICadastrarPessoa.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa;

public interface IEditarPessoa
{
    public ResultadoOperacao<PessoaOutput> Executar(
        EditarPessoaInput dados,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext);
}
