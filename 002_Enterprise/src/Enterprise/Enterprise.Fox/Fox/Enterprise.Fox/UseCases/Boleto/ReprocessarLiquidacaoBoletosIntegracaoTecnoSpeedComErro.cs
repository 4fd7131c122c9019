/*
 * Reprocesses boleto liquidation for one integration id on behalf of a user id. It loads the
 * user's name, company and branch and builds a logged-in user from them. That user, the database
 * context, a new transaction context and a LiquidarBoletoIntegracaoTecnoSpeed instance then go to
 * the core reprocessing use case, whose status, error and boolean result pass straight through.
 */
namespace Enterprise.Fox.UseCases.Boleto;

public class ReprocessarLiquidacaoBoletosIntegracaoTecnoSpeedComErro
{
    public ResultadoOperacaoFox _(int UsuarioOid, string idIntegracaoBoleto)
    {
        try
        {
            using Enterprise.DB.EnterpriseDBContext dbContext = new Enterprise.DB.ObterDBContext().Obter();
            ResultadoOperacao<Enterprise.UseCases.Usuario.ObterDadosUsuarioOutput>? resultadoObterDadosUsuario = new Enterprise.UseCases.Usuario.ObterDadosUsuario().Executar(UsuarioOid, dbContext);
            // Returns early when the user lookup fails, so the core use case never runs without
            // user data; only the ERRO status is checked here.
            if (resultadoObterDadosUsuario.Status == StatusOperacao.ERRO)
            {
                return new ResultadoOperacaoFox
                {
                    Status = resultadoObterDadosUsuario.Status,
                    Erro = resultadoObterDadosUsuario.Erro
                };
            }
            Enterprise.Web.UsuarioLogado? usuarioLogado = new Enterprise.Web.UsuarioLogado
            {
                OidUsuario = UsuarioOid,
                Nome = resultadoObterDadosUsuario.Resultado.Nome,
                OidEmpresa = resultadoObterDadosUsuario.Resultado.OidEmpresa,
                OidFilial = resultadoObterDadosUsuario.Resultado.OidFilial,
            };
            // A new transaction context is created for each call and is not shared between calls.
            Enterprise.DB.TransactionContext.TransactionContext? transactionContext = new();
            ResultadoOperacao<bool>? resultado = new Enterprise.UseCases.Boleto.ReprocessarLiquidacaoBoletosIntegracaoTecnoSpeedComErro().Executar(usuarioLogado, dbContext, idIntegracaoBoleto, new Enterprise.UseCases.Boleto.LiquidarBoletoIntegracaoTecnoSpeed(), transactionContext);
            return new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Resultado = resultado.Resultado
            };
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }
}
