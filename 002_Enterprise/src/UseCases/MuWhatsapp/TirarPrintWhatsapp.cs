/*
 * Returns a screenshot of a MuWhatsapp session as a string result. The session name is built from
 * the code and type. Validation runs before any capture is attempted, and a failed check is
 * reported as error E000A carrying the validation message. Any exception thrown along the way is
 * converted into an error result rather than propagated.
 */
using System;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.MuWhatsapp.EndPoints;

namespace Enterprise.UseCases.MuWhatsapp;

/// <summary>
/// Use case que encapsula validações (seguindo o mesmo estilo de EnviarMensagemWhatsapp)
/// e obtém o print da sessão na MU Whatsapp.
/// </summary>
public class TirarPrintWhatsapp
{
    public ResultadoOperacao<string> Executar(
        int oidUsuario,
        string codigo,
        string tipo,
        EnterpriseDBContext dbContext)
    {
        try
        {
            // monta string sessao
            string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);

            // executa validações
            ResultadoValidacao<object> resultadoValidacao = _ExecutarValidacoes(oidUsuario, sessao, codigo, tipo, dbContext);
            // The checks require a positive user id and a session that is either in the active
            // list or has a stored token file. The tipo must be known once upper-cased. The code
            // must match the tipo: any non-empty code for SESSAOPADRAO, and a database lookup for
            // VENDEDOR and FILIAL.
            if (!resultadoValidacao.DadosValidos)
            {
                return new ResultadoOperacao<string>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
            }
            else
            {
                // chama método para continuar processamento
                return _ContinuarAposValidacao(oidUsuario, sessao);
            }

        }
        catch (Exception e)
        {
            // Exceptions, for example from resolving the session or from the database lookups,
            // become an operation result instead of escaping to the caller.
            return ObterResultadoOperacaoParaExcecao<string>.Obter(e);
        }
    }

    /// <summary>
    /// Realiza as validações para tirar o print da sessão.
    /// </summary>
    /// <returns>Indica se todas as validações passaram ou não</returns>
    public ResultadoValidacao<object> _ExecutarValidacoes(
        int OidUsuario,
        string sessao,
        string codigo,
        string tipo,
        EnterpriseDBContext dbContext)
    {
        // Valida se a API MuWhatsapp está disponível
        ResultadoOperacao<bool> muWhatsappEstaDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
        // When MuWhatsapp is unavailable, this returns at once, so neither the session listing nor
        // the database checks run.
        if (muWhatsappEstaDisponivel.Status != StatusOperacao.SUCESSO)
        {
            return new ResultadoValidacao<object> { DadosValidos = false, Mensagem = muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível." };
        }

        // Obtém a lista de sessões ativas
        List<string> sessoesAtivas = new ListarSessoes().Executar("galraRoMuWhatsapp").Resultado;
        // Verifica se a sessão existe na lista de sessões ativas

        // define validações
        PipelineValidacoes<object> pipelineValidacao = new PipelineValidacoes<object>()
            .Adicionar(_ => OidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(_ => muWhatsappEstaDisponivel.Status == StatusOperacao.SUCESSO, _ => $"{muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."}")
            .Adicionar(_ => sessoesAtivas.Contains(sessao) || TokenStorageWhatsapp.TokenExists(sessao), _ => $"Sessão [{sessao}] não encontrada.")
            .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
            .Adicionar(_ =>
                (tipo?.ToUpper() == "SESSAOPADRAO" && !string.IsNullOrEmpty(codigo)) ||
                (tipo?.ToUpper() == "VENDEDOR" && new ValidarCodigoVendedor().Executar(codigo, dbContext)) ||
                (tipo?.ToUpper() == "FILIAL" && new ValidarCodigoFilial().Executar(codigo, dbContext)), _ => $"{System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tipo)} não encontrado ou código [{codigo}] inválido.");


        // Executa validações
        return pipelineValidacao.Executar();
    }

    /// <summary>
    /// Asks for the capture and normalises the outcome into a success or error result.
    /// </summary>
    public ResultadoOperacao<string> _ContinuarAposValidacao(
        int oidUsuario,
        string sessao
    )
    {
        // Obtém o print da sessão
        ResultadoOperacao<string> resultadoPrint = new CapturarScreenshot().Executar(sessao);

        // Trata o resultado
        if (resultadoPrint.Status != StatusOperacao.SUCESSO || resultadoPrint.Resultado == null)
        {
            // A null screenshot counts as failure even when the status is SUCESSO. The upstream
            // error is kept when present; otherwise a generic E000C error is created.
            return new ResultadoOperacao<string>
            {
                Status = StatusOperacao.ERRO,
                Resultado = null,
                Erro = resultadoPrint.Erro ?? new ErroSistema { CodigoErro = "E000C", Mensagem = "Erro ao obter o print da sessão." + resultadoPrint.Erro?.Mensagem },
            };
        }

        // On success, the screenshot string is passed through unchanged.
        return new ResultadoOperacao<string>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = resultadoPrint.Resultado,
            Erro = null
        };
    }
}
