using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Recebimento;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Financeiro;

/// <summary>
/// Gravação do documento recebido (recebimento à vista do checkout), chamada pública da biblioteca do servidor.
/// Os parâmetros da filial (fechamento automático de cartões, troco) vêm por T-SQL (ObterParametros): no SQLite
/// ficam como não configurados.
/// </summary>
[Collection("ambiente")]
public class RecebimentoTests
{
    /// <summary>
    /// Order, receipt, cashier and filial are fixed here. Only the devolução flag and the à vista
    /// lines vary. The cheque and card lists start empty, not null, and the cheque test adds to
    /// RecebeAVistaCheque.
    /// </summary>
    private static GravarDocumentoRecebidoInput Entrada(bool devolucao, params GravarDocumentoRecebidoInputRecebeAVista[] valores) => new()
    {
        Devolucao = devolucao, NumeroOrdem = 9100, NumeroRecibo = "R-1", OidAtoFinanceiro = 7, Tpo = "01", OidCliente = 5001,
        Filial = "01", OidCaixa = 3001, OidUsuario = 10, OidFilial = 101, DataProcessamento = new DateTime(2026, 3, 10), TotalReceber = 100m,
        RecebeAVista = valores.ToList(),
        RecebeAVistaCheque = new List<GravarDocumentoRecebidoInputRecebeAVistaCheque>(),
        CartaoSemTef = new List<GravarDocumentoRecebidoInputCartaoSemTef>()
    };

    // Usuário do caixa com filial padrão (ObterDadosUsuario), lido antes dos parâmetros da filial.
    private static void GravarUsuarioDoCaixa(EnterpriseDBContext db)
    {
        // Oid 101 and code "01" match OidFilial and Filial in Entrada.
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        db.Usuarios.Add(new Usuario { Oid = 10, Nome = "CAIXA" });
        // Links user 10 (OidUsuario in Entrada) to filial 101. This is the user's default filial.
        db.Utilizacoes.Add(new Utilizacao { Oid = 9001, ItemOid = 10, UtilizadoOid = 101, UnidadeOid = 10449 });
        db.SaveChanges();
    }

    [Fact]
    public void GravarDocumentoRecebido_RecebimentoEmDinheiro_GravaOLancamentoDoCaixa()
    {
        using var db = FinanceiroTests.NovoBanco();
        GravarUsuarioDoCaixa(db);

        var resultado = new GravarDocumentoRecebido().Executar(Entrada(false, new GravarDocumentoRecebidoInputRecebeAVista { Valor = 100m, Manual = 1, Oid = 11056, Tipo = 11056, NumeroDocumento = "D1", NumeroParcelas = 1 }), db, new TransactionContext());

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        var lancamento = db.LancamentosRecebimentosDocumentosAVista.AsNoTracking().Single();
        Assert.Equal(11056, lancamento.OidDocumento);
        Assert.Equal(100d, lancamento.ValorLancamento);
        Assert.Equal("Baixa Rec. Proprio: Recibo No: R-1", lancamento.Historico);
        Assert.Equal("R$", lancamento.Moeda);
        // 7 is the OidAtoFinanceiro passed in Entrada.
        Assert.Equal(7, lancamento.OidContaContabil);   // conta e pedido não preenchidos: OID indeterminado
        Assert.Equal(7, lancamento.NumeroPedido);
        Assert.Equal("C", lancamento.TipoLancamento);
    }

    // Valor negativo (devolução de crédito): o documento é o do troco devedor, achado pelo NomeInterno da categoria.
    [Fact]
    public void GravarDocumentoRecebido_DevolucaoDeCredito_UsaODocumentoDoTrocoDevedor()
    {
        using var db = FinanceiroTests.NovoBanco();
        GravarUsuarioDoCaixa(db);
        // The category is found by NomeInterno. Its Oid, 88001, is what the lançamento must carry
        // instead of the 11056 sent in the input.
        db.Categorias.Add(new Models.Categoria { Oid = 88001, Nome = "TROCO DEVEDOR", NomeInterno = "TROCO_DEVEDOR", CategoriaPaiOid = 1 });
        db.SaveChanges();

        // Devolução with a negative value. The input document Oid is not the one expected in the
        // lançamento.
        var resultado = new GravarDocumentoRecebido().Executar(Entrada(true, new GravarDocumentoRecebidoInputRecebeAVista { Valor = -30m, Manual = 1, Oid = 11056, Tipo = 11056, NumeroParcelas = 1 }), db, new TransactionContext());

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        var lancamento = db.LancamentosRecebimentosDocumentosAVista.AsNoTracking().Single();
        Assert.Equal(88001, lancamento.OidDocumento);
        Assert.StartsWith("Devolução de crédito: ", lancamento.Historico);
    }

    // Dinheiro e cheque (ambos sem valor manual): os cheques informados são lançados uma vez só.
    [Fact]
    public void GravarDocumentoRecebido_DinheiroECheque_LancaOChequeUmaVez()
    {
        using var db = FinanceiroTests.NovoBanco();
        GravarUsuarioDoCaixa(db);
        var entrada = Entrada(false,
            new GravarDocumentoRecebidoInputRecebeAVista { Valor = 60m, Manual = 0, Oid = 11056, Tipo = 11056, NumeroDocumento = "D1", NumeroParcelas = 1 },
            new GravarDocumentoRecebidoInputRecebeAVista { Valor = 40m, ValorCheques = 40m, Manual = 0, Oid = 11054, Tipo = 11054, NumeroParcelas = 1 });
        // Tipo 11054 and the 40 match the second à vista line and its ValorCheques.
        entrada.RecebeAVistaCheque.Add(new GravarDocumentoRecebidoInputRecebeAVistaCheque { Tipo = 11054, Valor = 40m, Vencimento = new DateTime(2026, 3, 10), NumeroDocumento = "CH-1" });

        var resultado = new GravarDocumentoRecebido().Executar(entrada, db, new TransactionContext());

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        // Counted by cheque number: a second "CH-1" row would mean the cheque was posted once per
        // à vista line.
        Assert.Equal(1, db.LancamentosRecebimentosDocumentosAVista.AsNoTracking().Count(l => l.NumeroCheque == "CH-1"));
    }
}
