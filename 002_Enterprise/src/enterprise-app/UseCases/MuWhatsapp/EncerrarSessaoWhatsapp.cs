/*
 * Closes one WhatsApp session on request. It uppercases the type, resolves the session name from
 * code and type, and validates type, code and stored token. It then calls FecharSessao, records a
 * MANUAL ENCERRADA history event when the service confirms closure, and maps the reply to
 * EncerrarSessaoWhatsappOutput. A failure from FecharSessao is still returned as Sucesso, with
 * encerrada false and erro set; only validation failures and exceptions change the operation
 * status.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.UseCases.MuWhatsapp;

public class EncerrarSessaoWhatsappInput
{
    public string codigo { get; set; }
    public string tipo { get; set; }
}

public class EncerrarSessaoWhatsapp
{
    /// <summary>
    /// Encerra uma sessão do WhatsApp.
    /// </summary>
    /// <param name="codigo">Código da sessão (filial, vendedor, etc.)</param>
    /// <param name="tipo">Tipo da sessão (FILIAL, VENDEDOR, SESSAOPADRAO)</param>
    /// <param name="dbContext">Contexto do banco de dados</param>
    /// <param name="usuario">Usuário logado (opcional, para auditoria)</param>
    public ResultadoOperacao<EncerrarSessaoWhatsappOutput> Executar(
        string codigo, 
        string tipo, 
        EnterpriseDBContext dbContext,
        UsuarioLogado usuario = null)
    {
        try
        {
            // Uppercasing lets "filial" match the FILIAL checks in validation; a null tipo stays
            // null.
            tipo = tipo?.ToUpper();
            // The name is resolved before validation because the token check needs it.
            var sessionName = new ObterSessaoWhatsapp().Executar(codigo, tipo);

            var resultadoValidacao = _ExecutarValidacoes(codigo, tipo, sessionName, dbContext);
            if (!resultadoValidacao.DadosValidos)
            {
                return ResultadoOperacao<EncerrarSessaoWhatsappOutput>.ErroValidacao(resultadoValidacao.Mensagem);
            }

            var resultadoOperacao = new EndPoints.FecharSessao().Executar(sessionName);

            // Needs both a SUCESSO status and a body; any other combination falls through to the
            // generic failure result.
            if (resultadoOperacao.Status == StatusOperacao.SUCESSO && resultadoOperacao.Resultado != null)
            {
                // Log apenas encerramento manual.
                if (resultadoOperacao.Resultado.status)
                {
                    // Only a confirmed closure is logged, tagged MANUAL, with the user's id when a
                    // user was supplied.
                    new HistoricoEventoSessaoWhatsapp().Salvar(
                        sessionName, tipo, "ENCERRADA",
                        "MANUAL",
                        usuario?.OidUsuario);
                }

                // erro carries the service message only when status is false.
                return ResultadoOperacao<EncerrarSessaoWhatsappOutput>.Sucesso(new EncerrarSessaoWhatsappOutput
                {
                    encerrada = resultadoOperacao.Resultado.status,
                    sessao = sessionName,
                    erro = resultadoOperacao.Resultado.status ? null : resultadoOperacao.Resultado.message
                });
            }

            // Uses the operation's error message, or a fixed text when none exists.
            return ResultadoOperacao<EncerrarSessaoWhatsappOutput>.Sucesso(new EncerrarSessaoWhatsappOutput
            {
                encerrada = false,
                sessao = sessionName,
                erro = resultadoOperacao.Erro?.Mensagem ?? "Erro ao encerrar sessao."
            });
        }
        catch (Exception e)
        {
            // Unexpected exceptions are converted into an error result instead of propagating.
            return ObterResultadoOperacaoParaExcecao<EncerrarSessaoWhatsappOutput>.Obter(e);
        }
    }

    private ResultadoValidacao<object> _ExecutarValidacoes(
        string codigo,
        string tipo,
        string sessao,
        EnterpriseDBContext dbContext)
    {
        // Three rules: the type must be valid, the code must fit the type, and a token must exist
        // for the resolved session name.
        return new PipelineValidacoes<object>(null)
            .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo),
                       _ => $"Tipo invalido. Tipos validos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")

            .Adicionar(_ => tipo == "SESSAOPADRAO" && string.IsNullOrEmpty(codigo)
                          || tipo == "VENDEDOR" && new ValidarCodigoVendedor().Executar(codigo, dbContext)
                          || tipo == "FILIAL" && new ValidarCodigoFilial().Executar(codigo, dbContext),
                       _ => $"Sessao nao encontrada para codigo [{codigo}] e tipo [{tipo}].")

            .Adicionar(_ => TokenStorageWhatsapp.TokenExists(sessao),
                       _ => $"Token nao encontrado para a sessao [{sessao}].")

            .Executar();
    }
}
