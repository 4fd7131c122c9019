/*
 * Registers a new person from CadastrarPessoaInput and returns PessoaOutput, the same output type
 * that IEditarPessoa uses.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa;

public interface ICadastrarPessoa
{
    public ResultadoOperacao<PessoaOutput> Executar(
        CadastrarPessoaInput dados,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext);
}
