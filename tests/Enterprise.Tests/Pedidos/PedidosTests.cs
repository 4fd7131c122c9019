using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.Pedido;
using Enterprise.Utils;

namespace Enterprise.Tests.Pedidos;

/// <summary>
/// Pedidos, logística e intercompany: casos de uso da parte 7 como o programa os chama, sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class PedidosTests
{
    // Subclasse só para chegar ao método protegido com o contexto que _ExecutarBase guardaria.
    private sealed class TitulosEmAberto : ObterTitulosEmAbertoIntercompany
    {
        /// <summary>
        /// Sets the protected context directly, since _ExecutarBase never runs here.
        /// </summary>
        public TitulosEmAberto(EnterpriseDBContext db) { _dbContextIntercompany = db; }
        public (IList<int> receber, IList<int> pagar) EmProcessamento() => _ObterListaDocumentosEmProcessamento();
    }

    [Fact]
    public void Intercompany_TitulosComAgendamentoNaFila_FicamForaDaListaDeEmAberto()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        // A queued schedule whose detail is an array of two title pairs. Both pairs must be
        // collected.
        db.AgendamentosIntercompany.Add(new AgendamentoIntercompany
        {
            Uid = Guid.NewGuid(), UsuarioOid = 1, CriadoEm = DateTime.Now, Requisicao = "BaixarTitulos", PayloadRequisicao = "{}", RetornoRequisicao = "",
            JsonDetalheTitulo = "[{\"DocumentoDeOrigemAPagarOid\":11,\"DocumentoDeOrigemAReceberOid\":21},{\"DocumentoDeOrigemAPagarOid\":12,\"DocumentoDeOrigemAReceberOid\":22}]",
            Status = AgendamentoIntercompanyStatus.NaFilaDeProcessamento
        });
        // An already processed schedule whose detail is a single object. It must not contribute
        // any id.
        db.AgendamentosIntercompany.Add(new AgendamentoIntercompany
        {
            Uid = Guid.NewGuid(), UsuarioOid = 1, CriadoEm = DateTime.Now, Requisicao = "BaixarTitulos", PayloadRequisicao = "{}", RetornoRequisicao = "",
            JsonDetalheTitulo = "{\"DocumentoDeOrigemAPagarOid\":99,\"DocumentoDeOrigemAReceberOid\":98}",
            Status = AgendamentoIntercompanyStatus.ProcessadoComSucesso
        });
        db.SaveChanges();

        var (receber, pagar) = new TitulosEmAberto(db).EmProcessamento();

        // The receivable ids come from DocumentoDeOrigemAReceberOid and the payable ones from
        // DocumentoDeOrigemAPagarOid. Sorting makes the check independent of the order returned.
        Assert.Equal(new[] { 21, 22 }, receber.OrderBy(x => x));
        Assert.Equal(new[] { 11, 12 }, pagar.OrderBy(x => x));
    }

    // As regras de entrada do caso de uso (a mensagem final passa por ObterMensagemErro, que lê arquivos de erros fora do repositório)
    [Theory]
    [InlineData("", 10, "Código de filial deve ser informado")]
    [InlineData("01", 0, "Número do pedido deve ser informado")]
    public void TipoFreteETransportadoraDoPedido_CampoObrigatorioVazio_ValidacaoRecusa(string filial, int pedido, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // An empty branch and order 0 are each refused on their own, the other field being valid.
        var validacao = new ObterTipoFreteETransportadoraPedido()._ExecutarValidacoes(filial, pedido, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }
}
