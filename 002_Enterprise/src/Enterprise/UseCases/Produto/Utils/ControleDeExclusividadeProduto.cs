using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ControleExclusividade;
using Enterprise.UseCases.ControleExclusividade.Contratos;

namespace Enterprise.UseCases.Produto.Utils
{
    /// <summary>
    /// Controle de exclusividade (tabela CONTROLEEXCLUSIVIDADE) do cadastro de produtos:
    /// impede que dois usuários alterem o mesmo produto ao mesmo tempo.
    /// </summary>
    public class ControleDeExclusividadeProduto
    {
        /// <summary>
        /// Nome da tabela (tela) do cadastro de produtos no controle de exclusividade.
        /// </summary>
        public const string NomeTabela = "PRODUTOCAD";

        /// <summary>
        /// Verifica se o produto está livre para alteração.
        /// </summary>
        /// <returns>true quando não existe controle de exclusividade para o produto (produto livre); false quando está em uso.</returns>
        public bool VerificarControleExclusividade(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var chave = codigoProduto?.Trim();

            return !dbContext.ControleExclusividades.Any(c => c.NomeTabela == NomeTabela && c.Documento == chave);
        }

        /// <summary>
        /// Registra o controle de exclusividade do produto para o usuário.
        /// </summary>
        public ResultadoOperacao<bool> GerarControleExclusividade(string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            return new GerarControleExclusividade().Executar(new ControleExclusividadeInput
            {
                NomeTabela = NomeTabela,
                Chave = codigoProduto?.Trim(),
                OidUsuario = oidUsuario
            }, dbContext, transactionContext);
        }

        /// <summary>
        /// Remove o controle de exclusividade do produto.
        /// </summary>
        public ResultadoOperacao<bool> RemoverControleExclusividade(string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            return new RemoverControleExclusividade().Executar(new ControleExclusividadeInput
            {
                NomeTabela = NomeTabela,
                Chave = codigoProduto?.Trim(),
                OidUsuario = oidUsuario
            }, dbContext, transactionContext);
        }
    }
}
