namespace DradeLia.Wpf.Servicos;

/// <summary>
/// Resultado de uma operação de serviço, sem expor os tipos de retorno do
/// Enterprise: sucesso com valor, ou erro com código e mensagem. Não lançamos exceção
/// de regra de negócio — resultado explícito.
/// </summary>
/// <remarks>
/// <para><see cref="ConexaoPerdida"/> é a terceira possibilidade, distinta de falha de
/// negócio: a operação não aconteceu porque o banco não respondeu, e o operador precisa
/// recuperar a CONEXÃO (internet, VPN), não corrigir dados. A distinção é feita pela
/// camada de serviço, sondando o banco (<c>CanConnect</c>).</para>
/// <para>Construa sempre por <see cref="Ok"/>/<see cref="Erro"/>/<see cref="SemConexao"/>;
/// as propriedades só se inicializam por dentro da classe.</para>
/// </remarks>
public sealed class ResultadoServico<T>
{
    public bool Sucesso { get; private init; }
    public T? Valor { get; private init; }

    public string CodigoErro { get; private init; } = "";
    public string Mensagem { get; private init; } = "";

    /// <summary>
    /// A falha veio de o banco não responder (queda de internet, VPN fora) e não de um
    /// problema nos dados. Sempre com <see cref="Sucesso"/> falso.
    /// </summary>
    public bool ConexaoPerdida { get; private init; }

    /// <summary>
    /// The value is stored unchecked, so Sucesso true alone does not mean Valor is non-null.
    /// </summary>
    public static ResultadoServico<T> Ok(T valor) =>
        new() { Sucesso = true, Valor = valor };

    /// <summary>
    /// A null code or message becomes "", so CodigoErro and Mensagem are never null in any result,
    /// while Valor stays default(T).
    /// </summary>
    public static ResultadoServico<T> Erro(string codigoErro, string mensagem) =>
        new() { Sucesso = false, CodigoErro = codigoErro ?? "", Mensagem = mensagem ?? "" };

    /// <summary>
    /// The fixed code "ConexaoPerdida" lets callers that read only CodigoErro still tell a lost
    /// connection from a business error.
    /// </summary>
    public static ResultadoServico<T> SemConexao(string mensagem) =>
        new() { Sucesso = false, ConexaoPerdida = true, CodigoErro = "ConexaoPerdida", Mensagem = mensagem ?? "" };
}
