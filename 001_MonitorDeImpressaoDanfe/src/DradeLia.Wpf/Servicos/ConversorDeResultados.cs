using Enterprise;
using Enterprise.UseCases.MonitorImpressaoDanfe;

namespace DradeLia.Wpf.Servicos;

/// <summary>
/// Converte o envelope de resultado do <c>Enterprise</c> (o contrato dos UseCases) no
/// <c>ResultadoServico</c> que o app entrega à MainWindow.
///
/// O envelope do UseCase já distingue "sucesso" de "erro de negócio" por código; o
/// único detalhe a acrescentar é separar a perda de conexão dos demais erros, para a janela
/// mostrar um aviso próprio.
/// </summary>
public static class ConversorDeResultados
{
    // Trechos da mensagem do ADO.NET que indicam queda de conexão.
    internal static readonly string[] MarcasDeConexao =
    {
        "Timeout expired",
        "network-related",
        "transport-level",
        "forcibly closed",
        "Não foi possível estabelecer conexão",
        "server was not found"
    };

    /// <summary>
    /// Passo genérico. <paramref name="resultado"/> carrega ou o resultado do
    /// UseCase ou o motivo de ele não ter chegado. O chamador passa isso junto com a função
    /// que projeta o DTO em tipo do app.
    /// </summary>
    public static ResultadoServico<TDestino> Converter<TOrigem, TDestino>(
        ResultadoOperacao<TOrigem>? resultado,
        Func<TOrigem, TDestino> projetar,
        Func<bool>? sondaDeConexao = null)
    {
        if (resultado is null)
            return ResultadoServico<TDestino>.Erro("E0000", "O UseCase não devolveu resultado.");

        if (resultado.Status == StatusOperacao.SUCESSO)
            return ResultadoServico<TDestino>.Ok(projetar(resultado.Resultado!));

        // A missing Erro gives an empty code, which never matches E0000, so it is always a plain
        // error.
        var codigo = resultado.Erro?.CodigoErro ?? "";
        var mensagem = resultado.Erro?.Mensagem ?? "";

        return PareceFalhaDeConexao(codigo, mensagem, sondaDeConexao)
            ? ResultadoServico<TDestino>.SemConexao(mensagem)
            : ResultadoServico<TDestino>.Erro(codigo, mensagem);
    }

    public static ResultadoServico<ProntidaoDaBase> ConverterProntidao(
        ResultadoOperacao<VerificarProntidaoMonitorImpressaoDanfe.Output>? resultado,
        Func<bool>? sondaDeConexao = null)
    {
        // Any non-null Resultado is returned as Ok without looking at Status.
        if (resultado?.Resultado is { } saida)
            return ResultadoServico<ProntidaoDaBase>.Ok(new ProntidaoDaBase(saida.Pronta, saida.Faltando ?? ""));

        return Converter(resultado, (VerificarProntidaoMonitorImpressaoDanfe.Output o) =>
            new ProntidaoDaBase(o.Pronta, o.Faltando ?? ""), sondaDeConexao);
    }

    // E0000 é o genérico do UseCase. Ele sozinho já sinaliza que algo fora do padrão
    // aconteceu; só vira "aviso de rede" quando a mensagem entrega mesmo a perda de
    // conexão, ou quando a sonda confirma que o banco sumiu.
    internal static bool PareceFalhaDeConexao(string codigo, string mensagem, Func<bool>? sondaDeConexao)
    {
        // Only the generic E0000 can become a connection warning; any other code stays a business
        // error.
        if (codigo != "E0000") return false;
        if (MarcasDeConexao.Any(m => mensagem.Contains(m, StringComparison.OrdinalIgnoreCase))) return true;
        if (sondaDeConexao is null) return false;
        // The probe returns true while the database answers, so the result is negated; a probe
        // that throws also counts as lost connection.
        try { return !sondaDeConexao(); } catch { return true; }
    }

    // Reclassifica a falha de conexão na borda, varrendo a cadeia de InnerException inteira.
    public static bool EhPerdaDeConexao(Exception excecao)
    {
        // The first SqlException or TimeoutException anywhere in the chain decides it.
        for (Exception? e = excecao; e is not null; e = e.InnerException)
        {
            if (e is Microsoft.Data.SqlClient.SqlException sql)
            {
                if (sql.IsTransient) return true;
                bool perda = sql.Number switch
                {
                    64 or 121 or 233 or 1231 => true,
                    -2 or 53 or 4060 or 18456 or 17142 or 10060 or 10061 or 10053 or 10054 or 40613 => true,
                    _ => false
                };
                if (perda) return true;
                // A SqlException with an empty Errors collection is also treated as lost
                // connection.
                if (sql.Errors.Count == 0) return true;
            }
            if (e is TimeoutException) return true;
        }
        // Only the outermost exception's message is checked here, not the inner ones.
        var msg = excecao.Message;
        return msg.Contains("Não foi possível estabelecer conexão", StringComparison.OrdinalIgnoreCase);
    }

    public static ResultadoServico<T> DeExcecao<T>(Exception excecao)
    {
        if (!EhPerdaDeConexao(excecao)) return ResultadoServico<T>.Erro("E0000", excecao.Message);
        return ResultadoServico<T>.SemConexao(excecao.Message);
    }
}
