/*
 * Runs a fake SMTP server that takes one connection, on a loopback port picked by the system. The
 * constructor starts listening, reads back the assigned port and launches Atender in the
 * background. Atender accepts a single client, answers each command with a canned reply, and
 * appends the lines between DATA and the lone "." to Recebido. Dispose stops the listener and
 * waits up to two seconds for that loop to end.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Enterprise.Tests.Mensageria;

/// <summary>
/// Servidor SMTP mínimo em 127.0.0.1 (sem TLS, sem autenticação): responde ao diálogo do SmtpClient
/// e guarda o texto recebido depois de DATA, para o teste conferir o e-mail entregue.
/// </summary>
internal sealed class ServidorSmtpDeTeste : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port; Porta reads the real number back after
    /// Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Task _tarefa;

    public int Porta { get; }
    public StringBuilder Recebido { get; } = new();

    public ServidorSmtpDeTeste()
    {
        _listener.Start();
        Porta = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _tarefa = Task.Run(Atender);
    }

    private async Task Atender()
    {
        try
        {
            using var cliente = await _listener.AcceptTcpClientAsync();
            using var stream = cliente.GetStream();
            using var leitor = new StreamReader(stream, Encoding.ASCII);
            using var escritor = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            await escritor.WriteLineAsync("220 teste ESMTP");
            bool emDados = false;
            string linha;
            while ((linha = await leitor.ReadLineAsync()) != null)
            {
                if (emDados)
                {
                    // A line holding only "." ends the data section, as in SMTP; every other line
                    // is stored exactly as received.
                    if (linha == ".") { emDados = false; await escritor.WriteLineAsync("250 OK"); }
                    else Recebido.AppendLine(linha);
                    continue;
                }
                string comando = linha.ToUpperInvariant();
                // Only EHLO, DATA and QUIT are told apart. Any other command, such as MAIL FROM or
                // RCPT TO, gets 250 OK.
                if (comando.StartsWith("EHLO")) await escritor.WriteLineAsync("250 teste");
                else if (comando.StartsWith("DATA")) { emDados = true; await escritor.WriteLineAsync("354 fim com ."); }
                else if (comando.StartsWith("QUIT")) { await escritor.WriteLineAsync("221 tchau"); break; }
                else await escritor.WriteLineAsync("250 OK");
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    public void Dispose()
    {
        _listener.Stop();
        // Stopping the listener makes a pending accept fail; Atender swallows that exception. The
        // bounded wait keeps a stuck client from hanging the test.
        try { _tarefa.Wait(2000); } catch { }
    }
}
