/*
 * Tests the order and purchase flows against a fresh SQLite database per test: splitting order
 * items, lot reservation, the collector in-use flag, purchase orders, incoming invoices,
 * distribution centers and intercompany requests. Each test calls NovoBanco first and seeds rows
 * through EF or raw SQL. It then either calls a controller action and unwraps the BadRequest
 * payload with ErroDe, or calls an underscore-prefixed step of a use case directly. Several tests
 * seed in one using block and then read through a second context, so the assertions see what was
 * persisted rather than what the first context still tracks. The shared static Usuario is the
 * logged user for every controller call.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.CentroDeDistribuicao;
using Enterprise.UseCases.DesdobrarItemPedido;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.LoteProduto;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.NotasFiscaisEntrada;
using Enterprise.UseCases.PedidoDeCompra;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Pedidos;

/// <summary>
/// Parte 7a (pedidos e compras): tratamento de pedido no orçamento (desdobrar item, reserva de lotes), pedidos de compra
/// (cadastro e encomenda expressa), notas fiscais de entrada (itens, conferidas não confirmadas, confirmação de estoque),
/// centros de distribuição e intercompany (consultas e agendamento), pelos controllers/casos de uso como o programa os liga, sobre o SQLite.
/// Os parâmetros do sistema (ObterParametros) são lidos por T-SQL e não existem no SQLite: os testes ficam antes deles.
/// </summary>
[Collection("ambiente")]
public class PedidosEComprasTests
{
    /// <summary>
    /// Logged user passed to controller actions; the purchase order test checks that OidUsuario 10
    /// replaces the user sent in the body.
    /// </summary>
    private static readonly UsuarioLogado Usuario = new() { OidUsuario = 10, Nome = "TESTE", Logado = true, OidEmpresa = 100, OidFilial = 101 };

    /// <summary>
    /// Every test starts here, and the database is recreated before the context is obtained. Tests
    /// that later call ObterDBContext again in the same test read the rows seeded through this
    /// context.
    /// </summary>
    private static EnterpriseDBContext NovoBanco()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        return new ObterDBContext().Obter();
    }

    /// <summary>
    /// Fails the test unless the response is exactly a BadRequestObjectResult whose Value is
    /// exactly an ErroSistema, since IsType does not accept subclasses; it returns that error for
    /// further checks.
    /// </summary>
    private static ErroSistema ErroDe(IActionResult resposta) => Assert.IsType<ErroSistema>(Assert.IsType<BadRequestObjectResult>(resposta).Value);

    /// <summary>
    /// Builds a split request for a single order item. For example, Desdobramento(77, 10, 4, 6)
    /// asks to split item 77, originally 10, into 4 and 6. Every part gets delivery type "E" and
    /// shift "M".
    /// </summary>
    private static DesdobrarItemPedidoInput Desdobramento(int item, decimal original, params decimal[] quantidades) => new()
    {
        ItensDesdobrar = new List<ItemADesdobrarInput>
        {
            new()
            {
                ItemPedido = item, QuantidadeOriginal = original,
                QuantidadesDesdobrar = quantidades.Select(q => new DesdobramentoItemInput { Quantidade = q, TipoEntrega = "E", Turno = "M" }).ToList()
            }
        }
    };

    // ---------- orçamento: desdobrar item do pedido ----------

    [Fact]
    public async Task Orcamentos_DesdobrarItemPedido_OrcamentoSemNumero_RespondeBadRequest()
    {
        using var db = NovoBanco();
        // The third constructor argument is null; the order number 0 is rejected before that
        // dependency is needed.
        var controller = new OrcamentosController(db, new TransactionContext(), null);

        var resposta = await controller.DesdobrarItemPedido(0, Desdobramento(1, 10, 4, 6), Usuario, db, new TransactionContext());

        // Order number 0 is answered with error code E000A rather than an exception.
        Assert.Equal("E000A", ErroDe(resposta).CodigoErro);
    }

    [Theory]
    [InlineData(501, "Número do pedido ou item inválido!")]
    public void DesdobrarItemPedido_PedidoOuItemInexistente_ValidacaoRecusa(int numeroPedido, string mensagem)
    {
        using var db = NovoBanco();
        // The only item belongs to order 500, so asking for order 501 finds no matching order and
        // item.
        db.ItensPedidos.Add(new ItemPedido { NumeroItem = 77, NumeroPedido = 500, CodigoProduto = "00001", TipoEntrega = "E", CodigoCarga = "", ItemFat = "", Quantidade = 10 });
        db.SaveChanges();

        // Calls the validation step alone, without the controller or a transaction.
        var validacao = new DesdobrarItemPedido()._ExecutarValidacoes(numeroPedido, Desdobramento(77, 10, 4, 6), 10, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }

    [Fact]
    public void DesdobrarItemPedido_RatearDescontoGeral_CadaQuantidadeGanhaOProximoCodigoDeCarga()
    {
        using var db = NovoBanco();
        // The item starts with load code "A" and quantity 9, and the parts 2 + 3 + 4 add up to
        // that 9. DescontoGeral 0 leaves no discount to share out.
        db.ItensPedidos.Add(new ItemPedido { NumeroItem = 77, NumeroPedido = 500, CodigoProduto = "00001", TipoEntrega = "E", CodigoCarga = "A", ItemFat = "", Quantidade = 9, CodigoFilial = "01", CodigoFilialRetirada = "", Complemento = new ItemPedidoComplemento { DescontoGeral = 0 } });
        db.SaveChanges();

        // Expected: the first part keeps "A" and each following part takes the next letter, giving
        // A, B, C for the three parts.
        var lista = new DesdobrarItemPedido()._RatearDescontoGeral(500, new List<ObjetoDesdobramento>(), Desdobramento(77, 9, 2, 3, 4), db);

        Assert.Equal(new[] { "A", "B", "C" }, lista.Select(o => o.CodigoCarga));
    }

    [Fact]
    public void DesdobrarItemPedido_AtualizaEmpenho_AtualizaALinhaDoItemECopiaParaOItemNovo()
    {
        using var db = NovoBanco();
        db.Pedidos.Add(new Pedido { NumeroPedido = 500, Empenho = true });
        // The row for item 76 is a control that must come out unchanged.
        db.ItensPedidosEmpenho.AddRange(
            new ItemPedidoEmpenho { NumeroPedido = 500, NumeroItem = 76, QuantidadeNotaFiscal = 5, TextoTecnico = "OUTRO" },
            new ItemPedidoEmpenho { NumeroPedido = 500, NumeroItem = 77, QuantidadeNotaFiscal = 10, TextoTecnico = "DESDOBRADO" });
        db.SaveChanges();
        var desdobrar = new DesdobrarItemPedido();
        var itemPedido = new ItemPedido { NumeroItem = 77, NumeroPedido = 500 };

        // Same item number as the existing row, so that row's quantity becomes 4.
        desdobrar._AtualizaEmpenho(500, 77, new ObjetoDesdobramento { NumeroPedido = 500, Item = 77, Quantidade = 4 }, itemPedido, db);
        // New item 78, with Item still 77 in the split object, so the row of item 77 is copied
        // with quantity 6 and keeps its TextoTecnico. The first call must run first for row 77 to
        // end at 4.
        desdobrar._AtualizaEmpenho(500, 78, new ObjetoDesdobramento { NumeroPedido = 500, Item = 77, Quantidade = 6 }, itemPedido, db);

        // AsNoTracking reads the stored values. AsEnumerable moves the tuple projection into
        // memory before the comparison.
        var empenhos = db.ItensPedidosEmpenho.AsNoTracking().OrderBy(e => e.NumeroItem).AsEnumerable().Select(e => (e.NumeroItem, e.QuantidadeNotaFiscal, e.TextoTecnico));
        Assert.Equal(new[] { (76, 5m, "OUTRO"), (77, 4m, "DESDOBRADO"), (78, 6m, "DESDOBRADO") }, empenhos);
    }

    // Vários itens do pedido com o mesmo produto; sem pedido de transferência, numpedfil fica 0.
    [Fact]
    public void ItensPedido_DoisItensDoMesmoProduto_SaoGravadosSemPedidoDeTransferencia()
    {
        // Seeds and saves in its own context, which is disposed before the read below.
        using (var db = NovoBanco())
        {
            db.ItensPedidos.AddRange(
                new ItemPedido { NumeroItem = 77, NumeroPedido = 500, CodigoProduto = "00001", TipoEntrega = "E", CodigoCarga = "", ItemFat = "", Quantidade = 10 },
                new ItemPedido { NumeroItem = 78, NumeroPedido = 500, CodigoProduto = "00001", TipoEntrega = "E", CodigoCarga = "", ItemFat = "", Quantidade = 5 });
            db.SaveChanges();
        }

        using var contexto = new ObterDBContext().Obter();
        var itens = contexto.ItensPedidos.Where(i => i.NumeroPedido == 500).ToList();
        Assert.Equal(2, itens.Count);
        // NumeroPedidoTransferencia is never set in the seed, so each saved item is expected to
        // read back 0.
        Assert.All(itens, i => Assert.Equal(0, i.NumeroPedidoTransferencia));
    }

    // ---------- orçamento: reserva de lotes ----------

    [Fact]
    public async Task Orcamentos_ReservaLote_PedidoInexistente_RespondeBadRequest()
    {
        using var db = NovoBanco();
        var controller = new OrcamentosController(db, new TransactionContext(), null);

        // Order 999 does not exist in the fresh database, so the controller answers E000A.
        var resposta = await controller.Gravar(999, new ReservarLotesProdutoInput { ListaItens = new() }, Usuario);

        Assert.Equal("E000A", ErroDe(resposta).CodigoErro);
    }

    [Theory]
    [InlineData(0, null, "O numeroPedido deve ser maior que 0.")]
    [InlineData(600, "S", "O pedido [600] está em uso por outro processo.")]
    public void ReservarLotesProduto_PedidoInvalidoOuEmUso_ValidacaoRecusa(int numeroPedido, string situacaoManutencao, string mensagem)
    {
        using var db = NovoBanco();
        // Order 600 exists in both cases. The case with number 0 fails on the number check before
        // any lookup, and the case with 600 fails because SituacaoManutencao is "S".
        db.Pedidos.Add(new Pedido { NumeroPedido = 600, SituacaoManutencao = situacaoManutencao });
        db.SaveChanges();

        var validacao = new ReservarLotesProduto()._ExecutarValidacoes(numeroPedido, new ReservarLotesProdutoInput { ListaItens = new() }, 10, db, new TransactionContext());

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }

    // Pedido em uso por outro processo: a recusa não libera a marca de manutenção que o outro processo pôs.
    [Fact]
    public void ReservarLotesProduto_PedidoEmUso_MantemASituacaoDeManutencao()
    {
        using var db = NovoBanco();
        db.Pedidos.Add(new Pedido { NumeroPedido = 600, SituacaoManutencao = "S" });
        db.SaveChanges();

        // Runs the full use case rather than only the validation, so the cleanup path after a
        // refusal is exercised too.
        var resultado = new ReservarLotesProduto().Executar(600, new ReservarLotesProdutoInput { ListaItens = new() }, 10, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        // Reads the stored row without tracking, so "S" must still be in the database and not only
        // in the tracked entity.
        Assert.Equal("S", db.Pedidos.AsNoTracking().Single(x => x.NumeroPedido == 600).SituacaoManutencao);
    }

    // ---------- orçamento: sinalizar em uso no coletor ----------

    [Fact]
    public void Coletor_SinalizarOrcamentoEmUso_OrcamentoSemNumero_Recusa()
    {
        using var db = NovoBanco();

        // Order 0 with load 5 is refused with E000A by Executar itself.
        var resultado = new Enterprise.UseCases.Coletor.SinalizarOrcamentoEmUsoNoColetor().Executar(0, 5, 10, "TESTE", "127.0.0.1", db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Equal("E000A", resultado.Erro.CodigoErro);
    }

    [Theory]
    [InlineData(10, 0, "O número da carga deve ser maior que 0.")]
    [InlineData(10, 5, "Pedido [10] não encontrado.")]
    public void Coletor_SinalizarOrcamentoEmUso_PedidoOuCargaInvalidos_ValidacaoRecusa(int numeroPedido, int numeroCarga, string mensagem)
    {
        using var db = NovoBanco();

        // Neither case seeds order 10. The load-0 case still gets the load message, so the load
        // number is checked before the order is looked up.
        var validacao = new Enterprise.UseCases.Coletor.SinalizarOrcamentoEmUsoNoColetor()._ExecutarValidacoes(numeroPedido, numeroCarga, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }

    // Os complementos dos itens da carga são lidos por SQL (FromSql): o texto leva pedido e carga como parâmetros.
    [Fact]
    public void Coletor_SqlDosComplementosDaCarga_FiltraPedidoECargaPorParametro()
    {
        // The SQL is built as a FormattableString. Its Format keeps the placeholders {0} and {1},
        // and GetArguments holds order 10 and load 5 in that order, so the values are not written
        // into the text.
        var sql = new Enterprise.UseCases.Coletor.SinalizarOrcamentoEmUsoNoColetor()._ObterSql(10, 5);

        Assert.Contains("A.NumPed = {0}", sql.Format);
        Assert.Contains("B.NumeroLista = {1}", sql.Format);
        Assert.Equal(new object[] { 10, 5 }, sql.GetArguments());
    }

    // ---------- pedidos de compra ----------

    [Fact]
    public async Task PedidosDeCompra_Cadastrar_SemMoedaPadrao_RespondeBadRequest()
    {
        using var db = NovoBanco();
        var controller = new PedidosDeCompraController(db, new TransactionContext());

        // A fresh database has no default currency, so saving is refused. Only the presence of an
        // error is checked.
        var resposta = await controller.Salvar(new PedidoDeCompraInput { CodigoFilial = "01" }, Usuario);

        Assert.NotNull(ErroDe(resposta));
    }

    [Fact]
    public async Task PedidosDeCompra_Cadastrar_CorpoComOutroUsuario_UsaOUsuarioLogado()
    {
        using var db = NovoBanco();
        var controller = new PedidosDeCompraController(db, new TransactionContext());
        // The body claims user 50; after Salvar the same input object must hold the logged user's
        // 10. The response itself is not checked.
        var dados = new PedidoDeCompraInput { CodigoFilial = "01", UsuarioOid = 50 };

        await controller.Salvar(dados, Usuario);

        Assert.Equal(Usuario.OidUsuario, dados.UsuarioOid);
    }

    /// <summary>
    /// Spy for the undo step. It counts calls to Executar and always reports success with an empty
    /// output, so a test can assert the undo was never reached.
    /// </summary>
    private sealed class DesfazerEncomendaExpressaEspiao : IDesfazerEncomendaExpressa
    {
        public int Chamadas;
        public ResultadoOperacao<DesfazerEncomendaExpressa.Output> Executar(DesfazerEncomendaExpressa.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
        {
            Chamadas++;
            return ResultadoOperacao<DesfazerEncomendaExpressa.Output>.Sucesso(new DesfazerEncomendaExpressa.Output());
        }
    }

    /// <summary>
    /// Each case breaks one field: order 5 is under the minimum named in the message, user 3 is
    /// refused, and the branch code is empty.
    /// </summary>
    [Theory]
    [InlineData(5, 10, "01", "Número do pedido precisa ser maior do que 7.")]
    [InlineData(500, 3, "01", "ID [3] do usuário é inválido.")]
    [InlineData(500, 10, "", "Campo \"CodigoFilial\" é obrigatório.")]
    public void EncomendaExpressa_DadosDoPedidoInvalidos_RecusaSemDesfazer(int numeroPedido, int usuarioOid, string filial, string mensagem)
    {
        using var db = NovoBanco();
        var desfazer = new DesfazerEncomendaExpressaEspiao();

        // The remaining dependencies are null, so validation must refuse before any of them is
        // used. Contains is used because the stored message may carry more text than the expected
        // phrase.
        var resultado = new CadastrarPedidoDeCompraEncomendaExpressa().Executar(
            new CadastrarPedidoDeCompraEncomendaExpressa.Input { NumeroPedido = numeroPedido, UsuarioOid = usuarioOid, CodigoFilial = filial },
            db, new TransactionContext(), null, null, null, null, desfazer);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
        // A refusal on input data must not trigger the undo of an express order.
        Assert.Equal(0, desfazer.Chamadas);
    }

    // ---------- notas fiscais de entrada ----------

    private static void GravarNota(EnterpriseDBContext db, int numeroOrdem, string filial, string numero, DateTime chegada, params (int NumeroOperacao, string Situacao)[] logs)
    {
        // Adds an invoice with fixed series, supplier, operation type and accounting value 150.
        // Each (operation, situation) pair becomes a log row stamped with the arrival date.
        // Nothing is saved here, so the caller must call SaveChanges.
        db.NotasFiscaisEntradas.Add(new NotaFiscalEntrada
        {
            NumeroOrdem = numeroOrdem, NumeroNota = numero, Serie = "1", CodigoFilial = filial, OidFornecedor = 5001, DataChegada = chegada,
            TPO = "1.1", IntegracaoEstoque = "1", ValorContabil = 150m
        });
        foreach (var (numeroOperacao, situacao) in logs)
            db.LogsOperacaoEntradaSaida.Add(new LogOperacaoEntradaSaida { NumeroOperacao = numeroOperacao, NumeroOrdem = numeroOrdem, SituacaoNota = situacao, DataHora = chegada });
    }

    [Fact]
    public async Task NotasFiscaisEntrada_Itens_QuantidadeNaUnidadeDoEstoqueConferidaEDivergente()
    {
        using (var db = NovoBanco())
        {
            // CX converts to the stock unit with factor 12. No third unit is set.
            db.Produtos.Add(new Produto { Codigo = "00001", Referencia = "REF1", DescricaoCurta = "TINTA 18L", Unidade2 = "CX", FatorConversao = 12m, Unidade3 = "", FatorConversao3 = 0m });
            GravarNota(db, 9001, "01", "123", new DateTime(2026, 3, 10));
            // Item 1 comes in 2 CX, item 2 comes in 5 UN, and only item 1 has a check record, with
            // 20 counted.
            db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 9001, Item = "1", NumeroNota = "123", Serie = "1", CodigoFilial = "01", DigitoVerificador = "0", CodigoProduto = "00001", Unidade = "CX", Quantidade = 2m });
            db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 9001, Item = "2", NumeroNota = "123", Serie = "1", CodigoFilial = "01", DigitoVerificador = "0", CodigoProduto = "00001", Unidade = "UN", Quantidade = 5m });
            db.ConferePedidoItens.Add(new ConferePedidoItem { NumeroOrdem = 9001, Item = "1", CodigoProduto = "00001", NumeroLista = 1, QuantidadeConferida = 20m });
            db.SaveChanges();
        }
        using var contexto = new ObterDBContext().Obter();

        // Uses the second context, so the items, product and check rows come from the database.
        var resposta = await new NotasFiscaisEntradaController(contexto, new TransactionContext(), null).BuscarItens(9001, Usuario);

        var itens = Assert.IsType<List<BuscarItensNotaFiscalEntrada.Output>>(Assert.IsType<OkObjectResult>(resposta).Value);
        // Item 1: 2 CX × 12 = 24 in the stock unit; 20 were counted, so 24 − 20 = 4 differ.
        Assert.Equal((24m, 20m, 4m), (itens[0].QuantNotaFiscal, itens[0].QuantidadeConferida, itens[0].QuantidadeDivergente));   // 2 CX x 12
        // Item 2 is in UN and keeps 5. With no check record its counted quantity is null rather
        // than 0.
        Assert.Equal((5m, (decimal?)null), (itens[1].QuantNotaFiscal, itens[1].QuantidadeConferida));                             // sem conferência
        Assert.Equal("TINTA 18L", itens[0].DescricaoCurta);
    }

    [Fact]
    public void NotasFiscaisEntrada_ConferidasNaoConfirmadas_SoAsDeUltimaSituacaoAguardandoConfirmacao()
    {
        using (var db = NovoBanco())
        {
            db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
            var dia = new DateTime(2026, 3, 10);
            // All logs of a note share the arrival date as DataHora, so the latest situation can
            // only come from the operation number order.
            GravarNota(db, 1, "01", "100", dia, (1, "1"), (2, "3"));          // conferida, aguardando confirmação
            GravarNota(db, 2, "01", "200", dia, (3, "3"), (4, "E"));          // já confirmada
            GravarNota(db, 3, "01", "300", dia, (5, "1"));                      // aguardando conferência
            GravarNota(db, 4, "01", "400", dia.AddDays(10), (6, "3"));          // fora do período
            db.SaveChanges();
        }
        using var contexto = new ObterDBContext().Obter();

        // Skips validation and runs the query with branch "01" and a period that contains notes 1
        // to 3.
        var resultado = new ListarConferidaENaoConfirmadaNotaFiscalEntrada()._ContinuarAposValidacoes(new ListarConferidaENaoConfirmadaNotaFiscalEntradaInput
        {
            Filiais = "01", DataChegadaInicial = new DateTime(2026, 3, 1), DataChegadaFinal = new DateTime(2026, 3, 15)
        }, contexto);

        var nota = Assert.Single(resultado.Resultado);
        // Nome comes from branch 01 and ValorContabilizacao from the note's ValorContabil of 150.
        Assert.Equal((1, "100", "MATRIZ", 150m), (nota.NumeroOrdem, nota.NumeroNota, nota.Nome, nota.ValorContabilizacao));
    }

    [Theory]
    [InlineData("", true, true, "O campo Filial é obrigatório.")]
    [InlineData("01", false, true, "O campo DataChegadaInicial é obrigatório.")]
    [InlineData("01", true, false, "O campo DataChegadaFinal é obrigatório.")]
    public void NotasFiscaisEntrada_ConferidasNaoConfirmadas_FiltroObrigatorioAusente_ValidacaoRecusa(string filiais, bool comInicial, bool comFinal, string mensagem)
    {
        using var db = NovoBanco();

        // Each case leaves out exactly one filter and expects the message for that filter.
        var validacao = new ListarConferidaENaoConfirmadaNotaFiscalEntrada()._ExecutarValidacoes(new ListarConferidaENaoConfirmadaNotaFiscalEntradaInput
        {
            Filiais = filiais, DataChegadaInicial = comInicial ? new DateTime(2026, 3, 1) : null, DataChegadaFinal = comFinal ? new DateTime(2026, 3, 15) : null
        }, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }

    [Fact]
    public void NotasFiscaisEntrada_Itens_NotaInexistente_ValidacaoRecusa()
    {
        using var db = NovoBanco();

        // No invoice with order number 404 exists, so the lookup fails validation.
        var validacao = new BuscarItensNotaFiscalEntrada()._ExecutarValidacoes(new BuscarItensNotaFiscalEntrada.Input { NumeroOrdem = 404 }, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal("Nota fiscal não encontrada.", validacao.Mensagem);
    }

    [Fact]
    public async Task NotasFiscaisEntrada_ConfirmacaoEstoque_NotaInexistente_RespondeBadRequest()
    {
        using var db = NovoBanco();

        // Confirming stock for a missing invoice answers BadRequest with a message.
        var resposta = await new NotasFiscaisEntradaController(db, new TransactionContext(), null).ConfirmarEstoque(404, Usuario);

        Assert.NotNull(ErroDe(resposta).Mensagem);
    }

    // Fluxo de lote da nota de entrada: dois itens de 10 UN do mesmo produto, com saídas de lote já lançadas.
    // SaidaLote.Id é identidade no SQL Server: as saídas existentes entram por SQL, com o Id; o caso só atualiza saídas.
    [Fact]
    public void NotasFiscaisEntrada_FluxoLote_LoteJaLancadoNoItem_DescontaAsSaidasDosOutrosLotes()
    {
        using (var db = NovoBanco())
        {
            db.Produtos.Add(new Produto { Codigo = "00001", Referencia = "REF1", DescricaoCurta = "PISO", Unidade1 = "UN", Unidade2 = "CX", FatorConversao = 2m, Unidade3 = "", FatorConversao3 = 0m });
            GravarNota(db, 9001, "01", "123", new DateTime(2026, 3, 10));
            foreach (var item in new[] { "1", "2" })
                db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 9001, Item = item, NumeroNota = "123", Serie = "1", CodigoFilial = "01", DigitoVerificador = "0", CodigoProduto = "00001", Unidade = "UN", Quantidade = 10m });
            db.SaveChanges();
            // Existing outputs: item 1 has 4 from lot 0000001 and 3 from lot 0000002, and item 2
            // has 1 from lot 0000001. The Id values are written explicitly.
            db.Database.ExecuteSqlRaw(@"INSERT INTO SaidaLote (FILIAL, NumOrd, CodPro, RItem, LoteInterno, ItemPedido, Deposito, Quant, Atualizado, Id)
                VALUES ('01', 9001, '00001', '1', '0000001', 0, '', 4, 1, 1), ('01', 9001, '00001', '1', '0000002', 0, '', 3, 1, 2), ('01', 9001, '00001', '2', '0000001', 0, '', 1, 1, 3)");
        }
        using var contexto = new ObterDBContext().Obter();
        var nota = contexto.NotasFiscaisEntradas.Include(x => x.ItensNota).ThenInclude(x => x.Produto).AsNoTracking().Single(x => x.NumeroOrdem == 9001);
        // The lot being posted is 0000001, which already has outputs on both items.
        var lote = new Enterprise.Models.LoteProduto { CodigoFilial = "01", NumeroOrdem = 9001, CodigoProduto = "00001", LoteInterno = "0000001", Lote = "A" };

        // Posting 5 more of lot 0000001. Item 1 can rise only from 4 to 7 (10 − 3 used by lot
        // 0000002), taking 3. The other 2 go to item 2, so 1 + 2 = 3, and the whole 5 is placed.
        new MovimentarFluxoLote()._GravarAtualizarSaidaLote(nota, lote, new LoteProdutoInput { Lote = "A", QuantidadePrimeiraUnidade = 5m }, contexto);

        // ToDictionary throws if an item has two rows for this lot, so the test also requires
        // existing rows to be updated rather than new ones added.
        var saidas = contexto.MovimentacoesLotesProdutos.AsNoTracking().Where(x => x.LoteInterno == "0000001").ToDictionary(x => x.Item, x => x.Quantidade);
        Assert.Equal(7m, saidas["1"]);    // o item 1 só comporta mais 3: 10 - 4 - 3 do lote 0000002
        Assert.Equal(3m, saidas["2"]);    // os outros 2 vão para o item 2
    }

    // ---------- centros de distribuição ----------

    [Fact]
    public async Task CentroDeDistribuicao_Listar_SoFiliaisMarcadasComoCD()
    {
        using (var db = NovoBanco())
        {
            // Two branches of company 100, and only branch 102 ("02") will carry the distribution
            // center mark.
            db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
            db.Filiais.Add(new Filial { Oid = 102, CodigoFilial = "02", Nome = "CD NORTE", EmpresaOid = 100 });
            db.SaveChanges();
            // IDENT é gerado pelo SQL Server (ValueGeneratedOnAddOrUpdate): o aditivo entra por SQL para informá-lo.
            db.Database.ExecuteSqlRaw("INSERT INTO ADITIVO (OID, RITEM, RDEFINICAO, SVALOR, IDENT) VALUES (9001, 102, 26804, 's', 1), (9002, 101, 26804, 'N', 2)");
        }
        using var contexto = new ObterDBContext().Obter();

        var resposta = await new CentroDeDistribuicaoController(contexto, new TransactionContext(), null).ListarCDs();

        var cds = Assert.IsType<List<ListarCentrosDeDistribuicao.CentroDeDistribuicaoOutput>>(Assert.IsType<OkObjectResult>(resposta).Value);
        // Only "02" is listed, so the lower-case "s" is accepted as a yes.
        Assert.Equal(new[] { "02" }, cds.Select(c => c.Filial));
    }

    // ---------- intercompany ----------

    [Fact]
    public async Task InterCompany_Agendamento_SemConfiguracaoIntercompany_RespondeBadRequest()
    {
        using var db = NovoBanco();

        // A fresh database has no intercompany configuration, so scheduling is refused even with
        // all fields filled.
        var resposta = await new InterCompanyController(db, new TransactionContext()).CadastrarAgendamentoInterCompany(
            new CadastrarAgendamentoInterCompanyInput { Requisicao = "BaixarTitulos", PayloadRequisicao = "{}", JsonDetalheTitulo = "[]" }, Usuario);

        Assert.Contains("configuração intercompany", ErroDe(resposta).Mensagem);
    }

    [Fact]
    public async Task InterCompany_ConsultaContaAPagar_SemConfiguracaoIntercompany_RespondeBadRequest()
    {
        using var db = NovoBanco();

        // Querying payable 1234 is refused for the same missing configuration.
        var resposta = await new InterCompanyController(db, new TransactionContext()).ObterContaPagarIntercompany(1234, Usuario);

        Assert.Contains("configuração intercompany", ErroDe(resposta).Mensagem);
    }

    [Theory]
    [InlineData(null, "{}", "[]", "Requisicao não pode ser nulo ou vazio.")]
    [InlineData("BaixarTitulos", "", "[]", "PayloadRequisicao é obrigatório.")]
    [InlineData("BaixarTitulos", "{}", "", "JsonDetalheTitulo é obrigatório.")]
    public void InterCompany_Agendamento_CampoObrigatorioVazio_ValidacaoRecusa(string requisicao, string payload, string detalhe, string mensagem)
    {
        using var db = NovoBanco();

        // Each case empties one field: null Requisicao, or an empty string for the payload or the
        // title detail, and expects the message for that field.
        var validacao = new CadastrarAgendamentoInterCompany()._ExecutarValidacoes(
            new CadastrarAgendamentoInterCompanyInput { Requisicao = requisicao, PayloadRequisicao = payload, JsonDetalheTitulo = detalhe }, db);

        Assert.False(validacao.DadosValidos);
        Assert.Equal(mensagem, validacao.Mensagem);
    }
}
