/*
 * Reports whether MuWhatsapp can be used. It first requires host and port settings, then runs a
 * health check. Every failure, including any exception, comes back as a false result with error
 * E000C, whose message text is built from a template with the reason substituted.
 */
using System;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;

namespace Enterprise.UseCases.MuWhatsapp;

public class ValidarDisponibilidadeMuWhatsapp
{
    public ResultadoOperacao<bool> Executar()
    {
        try
        {
            // Valida se há configurações do MuWhatsapp
            string host = Env.Obter("MU_WHATSAPP_API_HOST");
            string port = Env.Obter("MU_WHATSAPP_API_PORT");

            if (string.IsNullOrEmpty(host))
            {
                return enviarMensagemDeErro("Configuração do MuWhatsapp inválida. Host não configurado.");
            }

            if (string.IsNullOrEmpty((port ?? "").Replace("http://", "")))
            {
                return enviarMensagemDeErro("Configuração do MuWhatsapp inválida. Porta não configurada.");
            }

            // Verifica se a api MuWhatsapp está disponível
            ResultadoOperacao<Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos.HealthCheckOutput> resultado = new VerificarSaude()._();

            // Se a API fornecida não estiver respondendo com sucesso, retorna alerta
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                // The health check's own error message is appended to explain the failure.
                return enviarMensagemDeErro($"API MuWhatsapp não está disponível. {resultado.Erro?.Mensagem}");
            }

            return new ResultadoOperacao<bool> { Resultado = true, Status = StatusOperacao.SUCESSO };
        }
        catch (Exception ex)
        {
            return enviarMensagemDeErro($"Erro ao validar disponibilidade da MuWhatsapp: {ex.Message}");
        }
    }

    private ResultadoOperacao<bool> enviarMensagemDeErro(string mensagem)
    {
        // The reason is substituted for the %mensagem placeholder in the E000C message template.
        return new ResultadoOperacao<bool>
        {
            Resultado = false,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = new ObterMensagemErro().Executar("E000C", new Dictionary<string, string>
                {
                    { "%mensagem", mensagem }
                })
            }
        };
    }
}
