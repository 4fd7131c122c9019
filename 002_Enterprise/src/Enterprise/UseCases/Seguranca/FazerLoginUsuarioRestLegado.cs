/*
 * Delegates login to the SegurancaApi client by passing the user, password, application, system
 * and licensing data. It then maps the reply into the local result type. The database context and
 * transaction are not touched, and any exception, including one from a null reply, becomes an
 * error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.RestLegado;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Comportamento;

namespace Enterprise.UseCases.Seguranca;

public class FazerLoginUsuarioRestLegado : IFazerLoginUsuario
{
    public ResultadoOperacao<FazerLoginUsuarioOutput> Executar(FazerLoginUsuarioInput dados, EnterpriseDBContext _dbContext, ITransactionContext _transactionContext, string ipCliente = null)
    {
        try
        {
            var autenticarResult = new SegurancaApi().Autenticar(new SegurancaApi.AutenticarInput
            {
                Usuario = dados.Usuario,
                Senha = dados.Senha,
                OidAplicativo = dados.OidAplicativo,
                Sistema = dados.Sistema,
                DadosLicenciamento = dados.DadosLicenciamento
            });
            return new ResultadoOperacao<FazerLoginUsuarioOutput>()
            {
                Erro = autenticarResult.Erro ??
                       (string.IsNullOrEmpty(autenticarResult.Resultado.Token)
                           ? new ErroSistema
                           {
                               CodigoErro = Constantes.CodigoErroSistemaMenuInformacao,
                               Mensagem = new ObterMensagemErro().Executar(Constantes.CodigoErroSistemaMenuInformacao)
                           }
                           : null),
                Resultado = (autenticarResult.Status == StatusOperacao.ERRO || string.IsNullOrEmpty(autenticarResult.Resultado.Token)) ? null 
                    : new FazerLoginUsuarioOutput { Token = autenticarResult.Resultado.Token },
                Status = string.IsNullOrEmpty(autenticarResult.Resultado.Token) ? StatusOperacao.ERRO : autenticarResult.Status
            };
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<FazerLoginUsuarioOutput>.Obter(ex);
        }
    }
}
