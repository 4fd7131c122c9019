using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.UseCases.PixAPrazo.Contratos.Api;

namespace Enterprise.Tests.Financeiro;

/// <summary>
/// Cancelamento do PIX a prazo (CancelarQRCodePixAPrazo), chamado pelo CobrancaPixAPrazoEventHandler (mensagem com
/// Cancelar = true) e pelo GerarQRCodePixAPrazo quando a geração falha depois de criar o QR Code no banco.
/// </summary>
[Collection("ambiente")]
public class PixAPrazoCancelamentoTests
{
    // Fronteira com a API Pix do Itaú: anota as chamadas; nenhuma deve acontecer neste caminho.
    private sealed class PixClientFalso : IPixClient
    {
        /// <summary>
        /// Records every call the use case makes through the client, so an empty list proves the
        /// cancellation never reached the bank, not even to configure the client.
        /// </summary>
        public List<string> Chamadas { get; } = new();

        public void _Configurar(string clientId, string clientSecret, string certPath, string certPassword, string urlAutenticacao, string urlIntegracao) => Chamadas.Add("configurar");
        public void _ConfigurarSandbox(string clientId, string clientSecret, string urlAutenticacao, string urlIntegracao) => Chamadas.Add("configurarSandbox");
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> ConsultarCobrancaQrCodeComVencimento(string txId) { Chamadas.Add("get " + txId); return null; }
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> CriarCobrancaQrCodeComVencimento(string txId, PixApiCobrancaComVencimentoRequest cobranca) { Chamadas.Add("put " + txId); return null; }
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> AlterarCobrancaQrCodeComVencimento(string txId, PixApiCancelarCobrancaComVencimentoRequest cobranca) { Chamadas.Add("patch " + txId); return null; }
    }

    // Os parâmetros da integração (URL, client id/secret do banco) são lidos por ObterParametros, em T-SQL
    // (CATEGORIA_R/ADITIVO com NOLOCK), que o SQLite não executa: o cancelamento para na leitura da URL,
    // antes de configurar o cliente Pix, e desfaz a transação — a cobrança continua em CANCELAR_PIX, sem histórico.
    [Fact]
    public void CancelarPixAPrazo_SemParametrosDaIntegracao_NaoChamaOBancoENaoAlteraACobranca()
    {
        // Fresh SQLite database. The cobrança is written and saved in its own context, so the use
        // case reads it as stored data rather than as a tracked instance.
        AmbienteDeTeste.NovoBancoSqlite();
        using (var db = new ObterDBContext().Obter())
        {
            // CANCELAR_PIX is the status the final assertion expects to find unchanged after the
            // rollback.
            db.CobrancasPixAPrazo.Add(new CobrancaPixAPrazo
            {
                IDIntegracao = "PED910-1", NumeroPedido = 910, IDParcela = 1, Status = "CANCELAR_PIX", OidUsuario = 5,
                Requisicao = "cobrancapixaprazo", PayloadRequisicao = "{}", CriadoEm = new DateTime(2026, 3, 1), AtualizadoEm = new DateTime(2026, 3, 1),
            });
            db.SaveChanges();
        }
        var pix = new PixClientFalso();

        ResultadoOperacao<bool> resultado;
        // A separate context just for the run. The read-back below uses a third one, so it sees
        // only what was committed.
        using (var db = new ObterDBContext().Obter())
        {
            resultado = new CancelarQRCodePixAPrazo().Executar(
                new PixAPrazoInput { NumeroPedido = 910, IDParcela = 1, Valor = 80m, DataVencimento = "2026-12-20", OIDBanco = 341, IDIntegracao = "PED910-1", CPFCNPJCliente = "12345678901", Cancelar = true },
                db, new TransactionContext(), new RegistrarEnvioEmailMicroKafka(), pix);
        }

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        // The URL parameter is the one that fails. Any change in the order of the parameter reads
        // changes this message.
        Assert.Contains("Erro ao obter parâmetro (URL_INTEGRACAO_PIX_PRAZO)", resultado.Erro.Mensagem);
        // Covers the configure calls too. The parameter read fails before the client is
        // configured.
        Assert.Empty(pix.Chamadas);
        using var leitura = new ObterDBContext().Obter();
        // Read through a new context, so a rolled-back change still held by the run's context
        // cannot hide the result.
        Assert.Equal("CANCELAR_PIX", leitura.CobrancasPixAPrazo.Single(c => c.IDIntegracao == "PED910-1").Status);
        // No history row: it is undone together with the rest of the transaction.
        Assert.Empty(leitura.Set<CobrancaPixAPrazoHistorico>());
    }
}
