/*
 * Sends email through the remote Enterprise API instead of SMTP directly. It first checks that the
 * branch parameters for the API URL and credentials exist. It then logs in at /api/Usuarios/login
 * to get a token and posts the email payload to /api/Eventos/email with that token. Attachments
 * are local file paths, read and base64-encoded while the payload is serialised. URL and
 * credentials come from ObterParametros per OidFilial through Memoize-wrapped delegates, used by
 * both validation and the main flow. EnviadoComSucesso is true only when the response's "sucesso"
 * is a JSON boolean true.
 */
using Enterprise.Logging;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Newtonsoft.Json.Linq;
using System.IO;
using Enterprise.DB;
using Flurl.Http;

namespace Enterprise.UseCases.Email
{
    public class FazerRequisicaoDeEnvioDeEmailParaApiEnterprise : IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise
    {
        public async Task<ResultadoOperacao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output>> _
        (
            IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Input input,
            ObterParametros obterParametros,
            EnterpriseDBContext dbContext
        )
        {
            try
            {
                var log = new Log(nameof(FazerRequisicaoDeEnvioDeEmailParaApiEnterprise));
                // Validation runs before any HTTP call; a failure returns ErroValidacao carrying
                // the pipeline's message.
                var resultadoValidacoes = _ExecutarValidacoes(input, obterParametros, dbContext);
                if (!resultadoValidacoes.DadosValidos)
                    return ResultadoOperacao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output>.ErroValidacao(resultadoValidacoes.Mensagem);

                var urlApiEnterprise = _ObterUrlApiEnterprise(input.OidFilial, obterParametros, dbContext);
                var (usuario, senha) = _ObterUsuarioESenha(input.OidFilial, obterParametros, dbContext);

                // The login body is JSON with Usuario and Senha, and the response is read as raw
                // text.
                var resultadoRequisicaoLogin = await $"{urlApiEnterprise}/api/Usuarios/login"
                                        .PostJsonAsync(new { Usuario = usuario, Senha = senha })
                                        .ReceiveString();

                // The "token" property of the login response is used verbatim as the Authorization
                // header value, with no scheme prefix added.
                string tokenDeAcesso = resultadoRequisicaoLogin
                                                               .Pipe(r => JObject.Parse(r))
                                                               .Pipe(r => r["token"]).ToString();

                // The SMTP settings from the input are passed through so that the API performs the
                // actual send.
                var dadosParaEnvio = new
                {
                    Remetente = input.Remetente,
                    Destinatarios = input.Destinatarios,
                    DestinatariosEmCopia = input.DestinatariosEmCopia,
                    DestinatariosEmCopiaOculta = input.DestinatariosEmCopiaOculta,
                    CorpoMensagem = input.CorpoMensagem,
                    ServidorSMTP = input.ServidorSMTP,
                    PortaSMTP = input.PortaSMTP,
                    Usuario = input.Usuario,
                    Senha = input.Senha,
                    SSL = input.SSL,
                    Autenticar = input.Autenticar,
                    TipoEmail = input.TipoEmail,
                    IdentificadorTipoEmail = input.IdentificadorTipoEmail,
                    Assunto = input.Assunto,
                    UsuarioSolicitante = input.Usuario,
                    Anexos = (input.Anexos ?? new List<string>()).Select(anexo => {
                        // Select is lazy, so each file is read only when PostJsonAsync serialises
                        // the payload. A missing file throws there and is caught below.
                        var (arquivoBase64, nomeArquivo) = _ObterDadosDoAnexo(anexo);
                        return new { NomeArquivo = nomeArquivo, Anexo = arquivoBase64 };
                    })
                };

                var resultadoPostEmail = await $"{urlApiEnterprise}/api/Eventos/email"
                                                    .WithHeader("Authorization", tokenDeAcesso)
                                                    .PostJsonAsync(dadosParaEnvio)
                                                    .ReceiveString();

                // "sucesso" must hold a real boolean. {"sucesso":true} gives true, while
                // {"sucesso":"true"} yields a string from Value<object>, so the result is false.
                var resultado = resultadoPostEmail.Pipe(r => {
                    var json = JObject.Parse(r);
                    var sucesso = json["sucesso"].Value<object>();
                    return sucesso is bool && json["sucesso"].Value<bool>();
                });

                // The status is success whenever the call chain completed, even if the API
                // reported failure, so callers must check EnviadoComSucesso.
                return ResultadoOperacao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output>.Sucesso(new IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output
                {
                    EnviadoComSucesso = resultado
                });
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output>.Obter(e);
            }
        }

        /// <summary>
        /// Reads the whole file into memory and returns it as base64 with the bare file name. For
        /// example, "C:\\tmp\\a.pdf" gives the name "a.pdf".
        /// </summary>
        public (string ArquivoBase64, string NomeArquivo) _ObterDadosDoAnexo(string enderecoArquivoAnexo)
            => (File.ReadAllBytes(enderecoArquivoAnexo).Pipe(Convert.ToBase64String), Path.GetFileName(enderecoArquivoAnexo));

        public ResultadoValidacao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Input> _ExecutarValidacoes
        (
            IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Input input,
            ObterParametros obterParametros,
            EnterpriseDBContext dbContext
        )
        {
            // Two checks, each with a message naming the parameter to fix: the URL must be
            // non-empty, and both user and password must be non-empty.
            return new PipelineValidacoes<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Input>(null)
                .Adicionar(_ => !string.IsNullOrEmpty(_ObterUrlApiEnterprise(input.OidFilial, obterParametros, dbContext)) ,
                    "Nao foi possivel obter URL para envio de email. Verificar parametro WEBSERVICE_URL_API_ENTERPRISE", null)
                .Adicionar(_ => {
                    var (usuario, senha) = _ObterUsuarioESenha(input.OidFilial, obterParametros, dbContext);
                    return !string.IsNullOrEmpty(usuario) && !string.IsNullOrEmpty(senha);
                }, "Nao foi possivel obter usuario e senha para acessar API Enterprise. Verifique os parametros WEBSERVICE_USUARIO_PARA_ACESSO e WEBSERVICE_SENHA_DO_USUARIO_PARA_ACESSO", null)
                .Executar();
        }

        private Func<int, ObterParametros, EnterpriseDBContext, string> _ObterUrlApiEnterprise
            = new Memoize<int, ObterParametros, EnterpriseDBContext, string>((oidFilial, obterParametros, dbContext) =>
            {
                // The parameter is looked up by internal name for the branch passed as OidItem.
                string urlRecuperada = obterParametros.Executar(new ObterParametroInput { NomeInterno = "WEBSERVICE_URL_API_ENTERPRISE", OidItem = oidFilial }, dbContext, true).RBang().Valor;
                
                // Both null and empty become null, so validation and callers only need to check
                // one form.
                return urlRecuperada == null
                    ? null
                    : urlRecuperada
                        .Pipe(v => !string.IsNullOrEmpty(v) ? v : null);
            })._();

        private Func<int, ObterParametros, EnterpriseDBContext, (string usuario, string senha)> _ObterUsuarioESenha
            = new Memoize<int, ObterParametros, EnterpriseDBContext, (string, string)>((oidFilial, obterParametros, dbContext) =>
            {
                // Two separate lookups. The values are returned as found, possibly null or empty,
                // and validation rejects those.
                var usuario = obterParametros.Executar(new ObterParametroInput { NomeInterno = "WEBSERVICE_USUARIO_PARA_ACESSO", OidItem = oidFilial }, dbContext, true).RBang().Valor;
                var senha = obterParametros.Executar(new ObterParametroInput { NomeInterno = "WEBSERVICE_SENHA_DO_USUARIO_PARA_ACESSO", OidItem = oidFilial }, dbContext, true).RBang().Valor;

                return (usuario, senha);
            })._();
    }
}
