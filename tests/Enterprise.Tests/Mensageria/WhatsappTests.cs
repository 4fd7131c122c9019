using System.Net;
using System.Text;
using Enterprise.UseCases.MuWhatsapp;

namespace Enterprise.Tests.Mensageria;

/// <summary>
/// WhatsApp: disponibilidade da API MuWhatsapp (o host externo), status de mensagem e job de encerramento.
/// </summary>
[Collection("ambiente")]
public class WhatsappTests
{
    /// <summary>Responde GET /healthz como a API MuWhatsapp.</summary>
    private static HttpListener HostMuWhatsapp(int porta)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
        listener.Start();
        // Serves requests in a background loop while the listener is running. Once the listener is
        // stopped, GetContextAsync throws and the loop returns.
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // Every response carries the same JSON body; only the status code depends on the
                // path: 200 for /healthz, 404 for anything else.
                byte[] corpo = Encoding.UTF8.GetBytes("{\"uptime\":12.5,\"message\":\"OK\",\"timestamp\":1}");
                ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/healthz" ? 200 : 404;
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(corpo);
                ctx.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public void Disponibilidade_ConsultaOHostMuWhatsapp()
    {
        int porta = AmbienteDeTeste.PortaLivre();
        Environment.SetEnvironmentVariable("MU_WHATSAPP_API_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("MU_WHATSAPP_API_PORT", porta.ToString());
        // Leaving the using block disposes the listener, which stops it and ends the serving loop.
        using (HostMuWhatsapp(porta))
        {
            var resultado = new ValidarDisponibilidadeMuWhatsapp().Executar();
            Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
            Assert.True(resultado.Resultado);
        }
    }

    // Erro HTTP do host (aqui 404) na consulta do número: volta falha, não "número sem WhatsApp"
    [Fact]
    public void ConsultarNumero_HostRespondeErroHttp_VoltaFalha()
    {
        int porta = AmbienteDeTeste.PortaLivre();
        Environment.SetEnvironmentVariable("MU_WHATSAPP_API_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("MU_WHATSAPP_API_PORT", porta.ToString());
        using (HostMuWhatsapp(porta))
        {
            // The number query uses a path other than /healthz, so the fake host answers 404 and
            // the use case takes its error branch.
            var resultado = new Enterprise.UseCases.MuWhatsapp.EndPoints.ConsultarNumeroTelefone().Execute("SessaoPadrao", "5511999999999");
            Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        }
    }

    [Theory]
    [InlineData(1, "ENVIADA", false, false)]
    [InlineData(2, "ENTREGUE", true, false)]
    [InlineData(3, "LIDA", true, true)]
    [InlineData(-1, "ERRO", false, false)]
    public void StatusDaMensagem_AckDoWhatsapp(int ack, string descricao, bool recebida, bool visualizada)
    {
        // Trace: ack 1 is ENVIADA, neither received nor viewed; 2 is ENTREGUE, received only; 3 is
        // LIDA, received and viewed; -1 is ERRO, neither.
        var status = ConsultarStatusMensagemWhatsapp.MapearStatusMensagem(
            new Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos.StatusMensagemData { id = "msg-1", ack = ack });

        Assert.Equal(descricao, status.descricaoAck);
        Assert.Equal(recebida, status.foiRecebida);
        Assert.Equal(visualizada, status.foiVisualizada);
    }

    [Fact]
    public void JobDeEncerramento_ConfiguracaoDesligadaNaoChamaOHost()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // With the host variable cleared, the job treats its configuration as off and reports
        // success with zero closed sessions.
        Environment.SetEnvironmentVariable("MU_WHATSAPP_API_HOST", null);
        using var db = new ObterDBContext().Obter();

        var resultado = new ExecutarJobEncerramentoWhatsapp().Executar(null, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.Equal("Configuracao desligada.", resultado.Resultado.erro);
        Assert.Equal(0, resultado.Resultado.encerradas);
        // The job keeps its last run, and ObterUltimaExecucao returns that same result instance.
        Assert.Same(resultado.Resultado, ExecutarJobEncerramentoWhatsapp.ObterUltimaExecucao());
    }
}
