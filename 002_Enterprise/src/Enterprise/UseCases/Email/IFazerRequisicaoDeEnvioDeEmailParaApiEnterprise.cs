/*
 * Contract for asking an Enterprise API to send an email. Callers fill Input with the sender, the
 * recipient, copy and blind copy lists, the subject, the body, the SMTP server settings and the
 * attachments. The call returns a ResultadoOperacao that wraps Output, whose single flag reports
 * whether the email was sent.
 */
#region

using Enterprise.DB;
using Enterprise.UseCases.Parametro;

#endregion

namespace Enterprise.UseCases.Email;

public interface IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise
{
    public record Input
    {
        public string Remetente { get; set; }
        public List<string> Destinatarios { get; set; }
        public List<string> DestinatariosEmCopia { get; set; }
        public List<string> DestinatariosEmCopiaOculta { get; set; }
        public string CorpoMensagem { get; set; }
        public string ServidorSMTP { get; set; }
        public int PortaSMTP { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public bool SSL { get; set; }
        public bool Autenticar { get; set; }
        public string TipoEmail { get; set; }
        public int IdentificadorTipoEmail { get; set; }
        public string Assunto { get; set; }
        public int OidFilial { get; set; }
        public List<string> Anexos { get; set; }
    }

    public record Output
    {
        public bool EnviadoComSucesso { get; set; }
    }

    /// <summary>
    /// The one method, named _, is asynchronous and also takes ObterParametros and a database
    /// context.
    /// </summary>
    Task<ResultadoOperacao<Output>> _(Input input, ObterParametros obterParametros, EnterpriseDBContext dbContext);
}
