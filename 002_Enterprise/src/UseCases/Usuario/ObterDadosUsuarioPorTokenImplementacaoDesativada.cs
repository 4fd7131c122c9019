/*
 * Implements IObterDadosUsuarioPorToken without doing any work. It ignores the token, context and
 * delegate and returns a ResultadoOperacao with every property left at its default.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Usuario
{
    public class ObterDadosUsuarioPorTokenImplementacaoDesativada : IObterDadosUsuarioPorToken
    {
        public ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> Executar(
            string tokenUsuario,
            EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario
        )
        {
            return new ResultadoOperacao<ObterDadosUsuarioPorTokenOutput>();
        }
    }
}
