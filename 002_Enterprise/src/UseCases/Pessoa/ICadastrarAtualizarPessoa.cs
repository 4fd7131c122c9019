/*
 * Creates or updates a person and returns CadastrarAtualizarPessoaOutput. Unlike the other person
 * contracts, the transaction context comes last here, after the ICadastrarAtualizarEndereco
 * address contract.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa;

public interface ICadastrarAtualizarPessoa
{
    public ResultadoOperacao<CadastrarAtualizarPessoaOutput> Executar(
        CadastrarAtualizarPessoaInput dados,
        EnterpriseDBContext dBContext,
        ICadastrarAtualizarEndereco cadastrarEndereco,
        ITransactionContext transactionContext);
}
