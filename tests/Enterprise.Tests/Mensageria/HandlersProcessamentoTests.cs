using Enterprise.DB.TransactionContext;
using Enterprise.Mensageria.EventHandlers;
using Enterprise.UseCases.Anexo;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.UseCases.PixAPrazo.Common;
using Enterprise.UseCases.Usuario;
using Newtonsoft.Json;

namespace Enterprise.Tests.Mensageria;

/// <summary>
/// Processamento dos handlers do modo --executarEventHandlers depois da leitura da mensagem.
/// O laço de cada handler (consumer.Consume dentro de while(true), broker Kafka) não existe aqui: o teste entrega
/// a mensagem como o produtor a publica e segue os mesmos passos que o handler dá com ela, até onde roda sem
/// hosts externos (API Itaú, bancos SQL Server das empresas intercompany).
/// </summary>
[Collection("ambiente")]
public class HandlersProcessamentoTests
{
    // CobrancaPixAPrazoEventHandler, tópico CobrancaPIXAPRAZO: a cobrança na fila passa a GERAR_PIX; sem os
    // parâmetros da integração do banco (URL, client id/secret) a geração não chama a API Itaú e a cobrança
    // termina em PIX_GERADO_FALHA com o motivo, os dois passos no histórico.
    [Fact]
    public void CobrancaPixAPrazo_MensagemDoBroker_MarcaACobrancaComoFalhaSemParametrosDoBanco()
    {
        // The "ambiente" collection keeps these tests from running in parallel over the shared
        // SQLite environment.
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        db.CobrancasPixAPrazo.Add(new CobrancaPixAPrazo
        {
            IDIntegracao = "PED900-2", NumeroPedido = 900, IDParcela = 2, Status = "NA_FILA_PROCESSAMENTO", OidUsuario = 5,
            Requisicao = "cobrancapixaprazo", PayloadRequisicao = "{}", CriadoEm = new DateTime(2026, 3, 1), AtualizadoEm = new DateTime(2026, 3, 1),
        });
        db.SaveChanges();
        // Serialized the way the producer publishes, so the handler's deserialization sees the
        // same JSON shape.
        string mensagem = MensageriaTests.ComoOProdutorPublica(new PixAPrazoInput
        {
            NumeroPedido = 900, IDParcela = 2, Valor = 150.25m, DataVencimento = "2026-12-20", OIDBanco = 341,
            IDIntegracao = "PED900-2", Emails = new[] { "cliente@exemplo.com" }, Cancelar = false
        });

        // os passos do handler com a mensagem
        PixAPrazoInput pixAPrazo = JsonConvert.DeserializeObject<PixAPrazoInput>(mensagem);
        // No integration parameters exist for bank 341, so generation fails before any HTTP call
        // and records the failure.
        var resultado = new GerarQRCodePixAPrazo().Executar(pixAPrazo, db, new TransactionContext(), new RegistrarEnvioEmailMicroKafka(), new PixClient(), new AnexarDocumento());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("Paramêtro de URL de integração PIX a prazo não cadastrado para [341]", resultado.Erro.Mensagem);
        // A new context reads what was committed, not the entities tracked by db.
        using var leitura = new ObterDBContext().Obter();
        var cobranca = leitura.CobrancasPixAPrazo.Single(c => c.IDIntegracao == "PED900-2");
        Assert.Equal("PIX_GERADO_FALHA", cobranca.Status);
        // Both history rows can share a CriadoEm value. The second key keeps GERAR_PIX ahead of
        // PIX_GERADO_FALHA on a tie.
        Assert.Equal(new[] { "GERAR_PIX", "PIX_GERADO_FALHA" },
            leitura.Set<CobrancaPixAPrazoHistorico>().OrderBy(h => h.CriadoEm).ThenBy(h => h.Status == "PIX_GERADO_FALHA").Select(h => h.Status).ToArray());
    }

    // ProcessarAgendamentoIntercompanyEventHandler, tópico AgendamentoInterCompany: o usuário vem do token da
    // mensagem; a baixa intercompany sem configuração intercompany gravada volta erro (com ela, abre os bancos
    // SQL Server das duas empresas) e o agendamento fica ProcessadoComErro com o motivo.
    [Fact]
    public void AgendamentoIntercompany_MensagemDoBroker_GravaORetornoNoAgendamento()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        var uid = Guid.NewGuid();
        string payload = JsonConvert.SerializeObject(new TitulosBaixarContasAPagarEReceberIntercompanyInput
        {
            DataPagamento = new DateTime(2026, 3, 10), ContaCaixaReceberOid = 11, TipoDeDocumentoReceberOid = 12, ContaCaixaPagarOid = 21, TipoDeDocumentoPagarOid = 22,
            ContaAReceber = new List<DocumentoBaixarContasAPagarEReceberIntercompanyInput> { new() { ContaOid = 101, Valor = 50m } },
            ContaAPagar = new List<DocumentoBaixarContasAPagarEReceberIntercompanyInput> { new() { ContaOid = 201, Valor = 50m } },
        });
        using (var db = new ObterDBContext().Obter())
        {
            db.SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(new Enterprise.Web.UsuarioLogado { OidUsuario = 1 }));
            db.Usuarios.Add(new Usuario { Oid = 20, Nome = "FINANCEIRO" });
            // Hash "tok-20" is what the message's token must match to resolve user 20.
            db.TokenUsuario.Add(new TokenUsuario { Codigo = 1, CodigoUsuario = 20, Hash = "tok-20", Ip = "127.0.0.1", Expiracao = new DateTime(2027, 1, 1) });
            db.AgendamentosIntercompany.Add(new AgendamentoIntercompany
            {
                Uid = uid, UsuarioOid = 20, CriadoEm = new DateTime(2026, 3, 10), Requisicao = "BaixarContasAPagarEReceber",
                PayloadRequisicao = payload, JsonDetalheTitulo = "{}", Status = AgendamentoIntercompanyStatus.NaFilaDeProcessamento,
            });
            db.SaveChanges();
        }
        string mensagem = MensageriaTests.ComoOProdutorPublica(new EventoCadastroAgendamentoIntercompanyInput
        {
            Token = "tok-20", Uid = uid, Requisicao = "BaixarContasAPagarEReceber", PayloadRequisicao = payload
        });

        // os passos do handler com a mensagem (getDbContext do modo --executarEventHandlers: o mesmo contexto do escopo raiz)
        using var dbContext = new ObterDBContext().Obter();
        var handler = new ProcessarAgendamentoIntercompanyEventHandler();
        var dados = JsonConvert.DeserializeObject<EventoCadastroAgendamentoIntercompanyInput>(mensagem);
        var input = JsonConvert.DeserializeObject<TitulosBaixarContasAPagarEReceberIntercompanyInput>(dados.PayloadRequisicao);
        var usuario = handler.getUsuarioLogado(dados.Token, dbContext, new ObterDadosUsuarioPorToken());
        var resposta = new BaixarContasAPagarEReceberIntercompany().Executar(input, usuario, dbContext);
        // Success maps to ProcessadoComSucesso with a fixed text. Anything else maps to
        // ProcessadoComErro with the baixa's error message.
        var retorno = new AtualizarRetornoRequisicaoInterCompany().Executar(new AtualizarRetornoRequisicaoInterCompanyInput
        {
            Uid = dados.Uid,
            Status = resposta.Status == StatusOperacao.SUCESSO ? AgendamentoIntercompanyStatus.ProcessadoComSucesso : AgendamentoIntercompanyStatus.ProcessadoComErro,
            RetornoRequisicao = resposta.Status == StatusOperacao.SUCESSO ? "Agendamento processado com sucesso." : resposta.Erro.Mensagem
        }, dbContext, new TransactionContext());

        Assert.Equal((20, true), (usuario.OidUsuario, usuario.Logado));
        Assert.Equal((101, 201), (input.ContaAReceber.Single().ContaOid, input.ContaAPagar.Single().ContaOid));
        // Recording the return succeeds even though the baixa itself failed.
        Assert.Equal(StatusOperacao.SUCESSO, retorno.Status);
        using var leitura = new ObterDBContext().Obter();
        var agendamento = leitura.AgendamentosIntercompany.Single(a => a.Uid == uid);
        // No intercompany configuration is seeded, so the baixa fails and its message is stored on
        // the agendamento.
        Assert.Equal(AgendamentoIntercompanyStatus.ProcessadoComErro, agendamento.Status);
        Assert.Contains("Não foi encontrada nenhuma configuração intercompany no banco de dados", agendamento.RetornoRequisicao);
        Assert.NotNull(agendamento.ProcessadoEm);
    }

    // Token desconhecido: nenhum usuário vem do token e o handler segue com o usuário não logado (a baixa volta
    // erro e o agendamento sai da fila com ele).
    [Fact]
    public void AgendamentoIntercompany_TokenDesconhecido_UsuarioNaoLogado()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var dbContext = new ObterDBContext().Obter();

        // An unknown token yields a user with a null Oid and Logado false, not an exception.
        var usuario = new ProcessarAgendamentoIntercompanyEventHandler().getUsuarioLogado("tok-desconhecido", dbContext, new ObterDadosUsuarioPorToken());

        Assert.Null(usuario.OidUsuario);
        Assert.False(usuario.Logado);
    }
}
