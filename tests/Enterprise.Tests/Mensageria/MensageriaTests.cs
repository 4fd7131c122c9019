/*
 * Exercises the messaging use cases and Kafka handlers without a broker. Each test resets the
 * SQLite database and opens a context. It then hands the code under test one of two things: a
 * message as a consumer would deliver it, through ConsumidorDeTeste.Entregando, or a fake producer
 * that records what would be published. ComoOProdutorPublica serializes payloads with camelCase
 * names, so handlers read the same shape the producers emit. The SMTP handler test pairs with
 * ServidorSmtpDeTeste to capture the delivered mail. The "ambiente" collection makes these tests
 * run one at a time with the other classes in that collection, which share the database and
 * environment.
 */
using Confluent.Kafka;
using Enterprise.Mensageria.EventHandlers;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Evento;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.Gerenciador;
using Enterprise.UseCases.Mensageria.ModeloMensagem;
using Enterprise.UseCases.Mensageria.Whatsapp;
using Enterprise.UseCases.Mensageria.WhatsappApi;
using Enterprise.Utils;
using Enterprise.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Enterprise.Tests.Mensageria;

/// <summary>
/// Jobs da mensageria: fila de e-mail e EnvioEmailEventHandler, nota fiscal de venda emitida,
/// cobrança PIX a prazo, agendamento intercompany, modelos de mensagem e monitor da fila.
/// O broker Kafka não existe aqui: cada handler recebe a mensagem que o broker entregaria.
/// </summary>
[Collection("ambiente")]
public class MensageriaTests
{
    // Os produtores publicam com nomes camelCase (RegistrarEnvioEmailMicroKafka, RegistrarEnvioPixAPrazoMicrokafka...).
    internal static string ComoOProdutorPublica(object dados) =>
        JsonConvert.SerializeObject(dados, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

    /// <summary>
    /// Builds a fixed e-mail event in which only the SMTP port varies. Callers point it at the
    /// local fake server, at a free port with nothing listening, or at 25 when no delivery takes
    /// place. OidEmpresa 8 is checked in the first test, and the recipient and subject reappear in
    /// the monitor test's assertions.
    /// </summary>
    private static EventoEmailInput Email(int portaSmtp) => new EventoEmailInput
    {
        Remetente = "loja@exemplo.com",
        Destinatarios = new List<string> { "cliente@exemplo.com" },
        Assunto = "Pedido 123 faturado",
        CorpoMensagem = "<p>Seu pedido saiu para entrega.</p>",
        ServidorSMTP = "127.0.0.1",
        PortaSMTP = portaSmtp,
        Usuario = "loja",
        Senha = "segredo",
        OidUsuario = 5,
        OidEmpresa = 8
    };

    /// <summary>
    /// Stands in for the Kafka e-mail producer. It returns whatever result was given to its
    /// constructor and keeps the last input in Publicado. A test can then check both how the use
    /// case reacts to success or failure and that the exact input object reached the producer.
    /// </summary>
    private sealed class ProdutorDeTeste : IRegistrarEnvioEmailMicroKafka
    {
        private readonly ResultadoOperacao<bool> _resultado;
        public EventoEmailInput Publicado { get; private set; }
        public ProdutorDeTeste(ResultadoOperacao<bool> resultado) => _resultado = resultado;
        public Task<ResultadoOperacao<bool>> Registrar(EventoEmailInput dados) { Publicado = dados; return Task.FromResult(_resultado); }
    }

    /// <summary>
    /// Full path: the payload is serialized as the producer would publish it, delivered through the
    /// fake consumer, and sent by the handler over SMTP to the local server.
    /// </summary>
    [Fact]
    public void EnvioEmailEventHandler_EntregaAMensagemDoBrokerAoServidorSmtp()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        // The fake server accepts a single connection, so there is one handler call per server
        // instance. Disposal at the end of the test stops its listener.
        using var smtp = new ServidorSmtpDeTeste();

        var resultado = new EnvioEmailEventHandler().ProcessarMensagemEnvioEmail(
            ConsumidorDeTeste.Entregando(ComoOProdutorPublica(Email(smtp.Porta))), db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.ResultadoEnvio.Status);
        Assert.True(resultado.ResultadoEnvio.Resultado);
        Assert.Equal(8, resultado.Dados.OidEmpresa);
        // Recebido holds only the lines between DATA and the closing dot, that is, headers and
        // body without the SMTP commands. The text/html check therefore requires the body to be
        // sent as HTML.
        string recebido = smtp.Recebido.ToString();
        Assert.Contains("Subject: Pedido 123 faturado", recebido);
        Assert.Contains("cliente@exemplo.com", recebido);
        Assert.Contains("text/html", recebido);
    }

    [Fact]
    public void EnvioEmailEventHandler_TopicoVazioOuServidorSmtpFora()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var handler = new EnvioEmailEventHandler();

        // A delivered message with a null value yields null instead of a result object, so a
        // caller must check for null before reading ResultadoEnvio.
        Assert.Null(handler.ProcessarMensagemEnvioEmail(ConsumidorDeTeste.Entregando(null), db));

        var resultado = handler.ProcessarMensagemEnvioEmail(
            ConsumidorDeTeste.Entregando(ComoOProdutorPublica(Email(AmbienteDeTeste.PortaLivre()))), db);
        Assert.Equal(StatusOperacao.ERRO, resultado.ResultadoEnvio.Status);
        Assert.False(resultado.ResultadoEnvio.Resultado);
        // _ObterMensagemHistorico turns the failed result into its history text. Only the fixed
        // prefix is asserted, not the socket error detail.
        Assert.Contains("Falha no envio do email", handler._ObterMensagemHistorico(resultado.ResultadoEnvio));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FilaDeEmail_RegistraNoBrokerOuRelataBrokerIndisponivel(bool brokerDisponivel)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        // Sem broker, ProduceAsync termina em ProduceException (Local_MsgTimedOut) e o catch do
        // RegistrarEnvioEmailMicroKafka a converte com ObterResultadoOperacaoParaExcecao.
        var produtor = new ProdutorDeTeste(brokerDisponivel
            ? new ResultadoOperacao<bool> { Resultado = true, Status = StatusOperacao.SUCESSO }
            : ObterResultadoOperacaoParaExcecao<bool>.Obter(new ProduceException<Null, string>(
                new Error(ErrorCode.Local_MsgTimedOut), new DeliveryResult<Null, string>())));
        var dados = Email(25);

        // Calls the step that runs after input validation directly, with the fake producer
        // injected. The same call covers both the success and failure results.
        var output = new AdicionarEventoEmail()._ContinuarAposValidacao(dados, db, new DB.TransactionContext.TransactionContext(), produtor);

        // Same compares references: the use case passes the input object itself to the producer,
        // not a rebuilt copy.
        Assert.Same(dados, produtor.Publicado);
        if (brokerDisponivel)
        {
            Assert.Equal(StatusOperacao.SUCESSO, output.Status);
            Assert.True(output.Resultado.Sucesso);
        }
        else
        {
            Assert.Equal(StatusOperacao.ERRO, output.Status);
            // On failure the message starts with this fixed prefix, followed by text from the
            // converted exception.
            Assert.StartsWith("Erro ao registrar email no Micro Kafka:", output.Erro.Mensagem);
        }
    }

    /// <summary>
    /// Records the idControleMensageria of each published event in call order and always reports
    /// success. This lets the test compare those ids with the ones the use case returns as
    /// successful.
    /// </summary>
    private sealed class ProdutorWhatsappDeTeste : IRegistrarEnvioWhatsappApiMicroKafka
    {
        public List<int> IdsPublicados { get; } = new();
        public Task<ResultadoOperacao<ResultadoRegistroKafka>> Registrar(RegistrarEventoWhatsappApiInput dados)
        {
            IdsPublicados.Add(dados.idControleMensageria);
            return Task.FromResult(new ResultadoOperacao<ResultadoRegistroKafka> { Status = StatusOperacao.SUCESSO, Resultado = new ResultadoRegistroKafka { Sucesso = true } });
        }
    }

    [Fact]
    public void FilaDeWhatsapp_CadaEventoPublicaOIdDaSuaLinhaNoControleMensageria()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var produtor = new ProdutorWhatsappDeTeste();
        var eventos = new List<AdicionarEventoMuWhatsappApi.EventoMuWhatsappApiInput>
        {
            new() { Telefone = "5511999990001", Mensagem = "Pedido 1 faturado" },
            new() { Telefone = "5511999990002", Mensagem = "Pedido 2 faturado" },
        };

        var output = new AdicionarEventoMuWhatsappApi()._ContinuarAposValidacao(eventos, 5, db, new DB.TransactionContext.TransactionContext(), produtor);

        Assert.Equal(StatusOperacao.SUCESSO, output.Status);
        // Equal on two sequences also compares order. The ids returned as successful must match
        // the published ones one for one, so each of the two events was published with its own
        // control row id.
        Assert.Equal(output.Resultado.IdsControleMensageriaSucesso, produtor.IdsPublicados);
    }

    /// <summary>
    /// Fake for the other WhatsApp producer interface. It keeps each Celular it receives instead of
    /// a control id, and always reports success.
    /// </summary>
    private sealed class ProdutorWhatsappKafkaDeTeste : IRegistrarEnvioWhatsappMicroKafka
    {
        public List<string> Celulares { get; } = new();
        public Task<ResultadoOperacao<bool>> Registrar(RegistrarEventoWhatsappInput dados)
        {
            Celulares.Add(dados.Celular);
            return Task.FromResult(new ResultadoOperacao<bool> { Status = StatusOperacao.SUCESSO, Resultado = true });
        }
    }

    [Fact]
    public void FilaDeWhatsapp_MensagemSemTipo_PublicaSemGravarHistoricoDePedido()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var produtor = new ProdutorWhatsappKafkaDeTeste();

        var output = new AdicionarEventoWhatsapp()._ContinuarAposValidacao(
            new EventoWhatsappInput { Telefone = "5511999990001", Mensagem = "Seu pedido saiu para entrega" },
            5, db, new DB.TransactionContext.TransactionContext(), produtor);

        // The error message is passed as the assertion text, so a failing run shows why the use
        // case refused.
        Assert.True(output.Status == StatusOperacao.SUCESSO, output.Erro?.Mensagem);
        Assert.Equal(new[] { "5511999990001" }, produtor.Celulares);
        // A message with no type is still published once for its phone number, but no
        // HistoricosPedidos row is written.
        Assert.Empty(db.HistoricosPedidos);
    }

    [Fact]
    public void FilaDeEmail_SeparaDestinatariosPorPontoEVirgulaOuVirgula()
    {
        // Each item may hold several addresses. Both ';' and ',' split them, surrounding spaces
        // are dropped, and the results are flattened in input order: two items become four
        // addresses.
        var lista = new AdicionarEventoEmail()._TratarEmailsComSeparador(new List<string> { "a@x.com; b@x.com", "c@x.com,d@x.com" });
        Assert.Equal(new[] { "a@x.com", "b@x.com", "c@x.com", "d@x.com" }, lista);
    }

    [Fact]
    public void NotaFiscalVendaEmitida_PayloadDoControllerTemOsNomesQueOHandlerLe()
    {
        // O que EventosController.NotaFiscalVendaEmitida publica no tópico NotaFiscalVendaEmitida-Nivel1.
        var dados = new Enterprise.Web.Controllers.DadosNotaFiscal { IdNota = 4711 };
        var usuario = new UsuarioLogado { OidUsuario = 33 };
        // An anonymous object with lowercase names reproduces the controller payload, since
        // System.Text.Json keeps property names as written unless a naming policy is set.
        string payload = System.Text.Json.JsonSerializer.Serialize(new { idNota = dados.IdNota, oidUsuario = usuario.OidUsuario });

        // O que NotaFiscalVendaEmitidaEventHandler lê (System.Text.Json, sensível a maiúsculas).
        var lido = System.Text.Json.JsonSerializer.Deserialize<DadosNota>(payload);
        // Matching is case-sensitive by default, so a PascalCase payload would leave both fields
        // at 0 and fail here.
        Assert.Equal(4711, lido.idNota);
        Assert.Equal(33, lido.oidUsuario);
    }

    [Fact]
    public void ModelosMensagem_ListaPorEventoComONomeDoEvento()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var agora = DateTime.Now;
        // Two events are seeded so the filter on event 1 has something to exclude.
        db.EventosMensagerias.Add(new EventoMensageria { Id = 1, NomeInterno = "PEDIDO_FATURADO", Nome = "Pedido faturado", Ativo = true, MaximoTentativas = 3, CriadoEm = agora, AtualizadoEm = agora });
        db.EventosMensagerias.Add(new EventoMensageria { Id = 2, NomeInterno = "ANIVERSARIO", Nome = "Aniversário", Ativo = true, MaximoTentativas = 3, CriadoEm = agora, AtualizadoEm = agora });
        // Event 1 has templates in two different filials, 10 and 11, and event 2 has one, 12. With
        // null as the second argument, both templates of event 1 are expected back.
        db.ModelosMensagens.Add(new ModeloMensagem { Id = 10, codigoFilial = "01", IdEvento = 1, Assunto = "Faturado", TextoMensagem = "Pedido {{NumeroPedido}}", Ativo = true, DataCriacao = agora, DataAtualizacao = agora });
        db.ModelosMensagens.Add(new ModeloMensagem { Id = 11, codigoFilial = "02", IdEvento = 1, Assunto = "Faturado", TextoMensagem = "Pedido {{NumeroPedido}}", Ativo = true, DataCriacao = agora, DataAtualizacao = agora });
        db.ModelosMensagens.Add(new ModeloMensagem { Id = 12, codigoFilial = "01", IdEvento = 2, Assunto = "Parabéns", TextoMensagem = "Feliz aniversário", Ativo = true, DataCriacao = agora, DataAtualizacao = agora });
        db.SaveChanges();

        var resultado = new ObterModelosMensagens().Executar(1, null, new UsuarioLogado { OidUsuario = 5 }, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        // The expected sequence 10, 11 is also the insertion and Id order, and template 12 of
        // event 2 must be absent.
        Assert.Equal(new[] { 10, 11 }, resultado.Resultado.Select(m => m.Id));
        Assert.All(resultado.Resultado, m => Assert.Equal("Pedido faturado", m.NomeEvento));

        // An event id with no row, 99, yields ERRO instead of an empty successful list.
        var erro = new ObterModelosMensagens().Executar(99, null, new UsuarioLogado { OidUsuario = 5 }, db);
        Assert.Equal(StatusOperacao.ERRO, erro.Status);
    }

    [Fact]
    public void MonitorDaFila_DetalheComPayloadEHistorico()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var agora = DateTime.Now;
        db.EventosMensagerias.Add(new EventoMensageria { Id = 1, NomeInterno = "PEDIDO_FATURADO", Nome = "Pedido faturado", Ativo = true, MaximoTentativas = 3, CriadoEm = agora, AtualizadoEm = agora });
        // The channel is stored lowercase, and the payload is the producer-format e-mail JSON. The
        // detail must pull the recipient and subject out of that JSON.
        db.ControleMensageria.Add(new ControleMensageria
        {
            Id = 7, OidUsuario = 5, CriadoEm = agora, Canal = "email", Status = "ERRO_ENVIO_MENSAGEM", IdEvento = 1, Tentativas = 1,
            PayloadEnvio = ComoOProdutorPublica(Email(25)), RetornoRequisicao = "{}", PayloadEntradaItem = "{}", Observacao = "Falha"
        });
        // Two history rows, the older one a minute earlier, so the expected sequence EM_FILA then
        // ERRO_ENVIO_MENSAGEM checks that history comes out in time order.
        db.ControleMensageriaHistorico.Add(new ControleMensageriaHistorico { IdControleMensageria = 7, CriadoEm = agora.AddMinutes(-1), Status = "EM_FILA", RetornoRequisicao = "", Observacao = "", OidUsuario = 5 });
        db.ControleMensageriaHistorico.Add(new ControleMensageriaHistorico { IdControleMensageria = 7, CriadoEm = agora, Status = "ERRO_ENVIO_MENSAGEM", RetornoRequisicao = "smtp fora", Observacao = "Falha", OidUsuario = 5 });
        db.SaveChanges();

        var detalhe = new ObterDetalheControleMensageria().Executar(7, db);

        Assert.Equal(StatusOperacao.SUCESSO, detalhe.Status);
        Assert.Equal("Pedido faturado", detalhe.Resultado.Evento);
        // Canal comes back uppercase although it was stored as "email".
        Assert.Equal("EMAIL", detalhe.Resultado.Canal);
        Assert.Equal("cliente@exemplo.com", detalhe.Resultado.Destinatario);
        Assert.Equal("Pedido 123 faturado", detalhe.Resultado.Assunto);
        Assert.Equal(new[] { "EM_FILA", "ERRO_ENVIO_MENSAGEM" }, detalhe.Resultado.Historico.Select(h => h.StatusDetalhado));

        // Id 8 has no control row, so the detail query returns ERRO.
        Assert.Equal(StatusOperacao.ERRO, new ObterDetalheControleMensageria().Executar(8, db).Status);
    }
}
