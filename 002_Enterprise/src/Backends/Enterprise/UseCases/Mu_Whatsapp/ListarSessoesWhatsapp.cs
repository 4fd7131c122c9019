/*
 * Lists the session names reported as active by the MuWhatsapp API under one fixed key, together
 * with the session names that have stored tokens. Executar first runs the validations; when they
 * fail it builds error E000A around the validation message. When they pass it calls
 * _ContinuarAposValidacao, which queries the session list again and assembles the output.
 * Exceptions are turned into an operation result by the shared helper.
 */
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp;

public class ListarSessoesWhatsapp
{
    public ResultadoOperacao<ListarSessoesWhatsappOutput> Executar(int oidUsuario)
    {
        try
        {
            ResultadoValidacao<object> resultadoValidacao = _ExecutarValidacoes(oidUsuario);
            return resultadoValidacao.DadosValidos
                ? _ContinuarAposValidacao(oidUsuario)
                : new ResultadoOperacao<ListarSessoesWhatsappOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar(codigoErro: "E000A", parametros: new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };
        }
        catch (Exception exc)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<ListarSessoesWhatsappOutput>.Obter(exc);
        }
    }

    /// <summary>
    /// Returns early with the availability error message when the API is unavailable; otherwise the
    /// pipeline checks that the user id is positive, and a zero or negative id fails with the token
    /// message.
    /// </summary>
    public ResultadoValidacao<object> _ExecutarValidacoes(int OidUsuario)
    {
        ResultadoOperacao<bool> muWhatsappEstaDisponivel
            = new ValidarDisponibilidadeMuWhatsapp().Executar();

        if (muWhatsappEstaDisponivel.Status is not StatusOperacao.SUCESSO)
        {
            return new ResultadoValidacao<object>() { DadosValidos = false, Mensagem = muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível." };
        }

        List<string>? sessoesAtivas = new MuWhatsapp.EndPoints.ListarSessoes()._("galraRoMuWhatsapp").Resultado;

        PipelineValidacoes<object> validacoes = new PipelineValidacoes<object>()
        .Adicionar(_ => OidUsuario > 0, _ => $"Não foi possível obter o OidUsuario através do Token.")
        .Adicionar(_ => muWhatsappEstaDisponivel.Status == StatusOperacao.SUCESSO, _ => $"{muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."}");

        return validacoes.Executar();
    }

    public ResultadoOperacao<ListarSessoesWhatsappOutput> _ContinuarAposValidacao(int oidUsuario)
    {
        // A status other than SUCESSO or a null list is treated as failure; the endpoint's own
        // error is preferred, and E000C is used only when that error is null.
        ResultadoOperacao<List<string>> resultadoObterSessoesAtivas = new MuWhatsapp.EndPoints.ListarSessoes()._("galraRoMuWhatsapp");

        if (resultadoObterSessoesAtivas.Status is not StatusOperacao.SUCESSO || resultadoObterSessoesAtivas.Resultado is null)
            return new ResultadoOperacao<ListarSessoesWhatsappOutput>
            {
                Status = StatusOperacao.ERRO,
                Resultado = null,
                Erro = resultadoObterSessoesAtivas.Erro ?? new()
                {
                    CodigoErro = "E000C",
                    Mensagem = "Erro ao LIstar as sessões ativas do MuWhatsapp."
                }
            };

        return new ResultadoOperacao<ListarSessoesWhatsappOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new()
            {
                SessoesAtivas = resultadoObterSessoesAtivas.Resultado,
                SessoesComTokens = TokenStorageWhatsapp.ListarSessoes(),
            },
            Erro = null
        };
    }
}

public record ListarSessoesWhatsappOutput
{
    public List<string>? SessoesAtivas { get; set; }
    public List<string>? SessoesComTokens { get; set; }
    public string? Mensagem { get; set; }
}
