/*
 * Turns a token into user data through the remote SegurancaApi, not the local token table. The
 * remote answer gives the user code and name. That code goes to an IObterDadosUsuario, which adds
 * company and branch from the local database. Unlike the database-backed version this method has
 * no try/catch, so exceptions from either call reach the caller.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.RestLegado;
using static Enterprise.RestLegado.SegurancaApi;
using Enterprise.Utils;

namespace Enterprise.UseCases.Usuario
{
    public class ObterDadosUsuarioPorTokenRestLegado : IObterDadosUsuarioPorToken
    {
        public ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> Executar(
            string tokenUsuario,
            EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario
        )
        {
            Log logApi = new($"{nameof(ObterDadosUsuarioPorTokenRestLegado)}");

            ResultadoOperacao<ObterUsuarioPorTokenOutput> resultadoUsuario =
                new SegurancaApi().ObterUsuarioPorToken(
                    new ObterUsuarioPorTokenInput
                    {
                        Token = tokenUsuario,
                    }
                );

            // The null-conditional chain skips the local lookup when the remote result, its
            // payload or its Codigo is null, and this variable is then null.
            ResultadoOperacao<ObterDadosUsuarioOutput> resultadoInformacaoAdicionalUsuario =
                resultadoUsuario?.Resultado?.Codigo?.Pipe(
                    codigo => obterDadosUsuario.Executar(codigo, dbContext)
                );

            // Status and Erro come only from the remote call. A failed local lookup keeps the
            // remote status and just leaves OidEmpresa and OidFilial null.
            ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> resultado = new()
            {
                Status = resultadoUsuario.Status,
                Erro = resultadoUsuario.Erro,
                Resultado = resultadoUsuario.Resultado != null
                    ? new ObterDadosUsuarioPorTokenOutput
                    {
                        OidUsuario = resultadoUsuario.Resultado?.Codigo,
                        Nome = resultadoUsuario.Resultado?.Nome,
                        OidEmpresa = resultadoInformacaoAdicionalUsuario?.Resultado?.OidEmpresa,
                        OidFilial = resultadoInformacaoAdicionalUsuario?.Resultado?.OidFilial,
                    }
                    : null
            };

            return resultado;
        }
    }
}
