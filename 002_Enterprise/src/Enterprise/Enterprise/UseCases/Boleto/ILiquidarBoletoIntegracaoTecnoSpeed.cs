/*
 * Contract that takes a BoletoLiquidadoSimplificadoInput and a token string and returns a bare
 * bool in ResultadoOperacao. ignorarToken defaults to false and usuarioLogado to null, so callers
 * may omit both.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Web;

namespace Enterprise.UseCases.Boleto
{
    public interface ILiquidarBoletoIntegracaoTecnoSpeed
    {
        ResultadoOperacao<bool> Executar(
            BoletoLiquidadoSimplificadoInput input,
            string token,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            bool ignorarToken = false,
            UsuarioLogado usuarioLogado = null);
    }
}
