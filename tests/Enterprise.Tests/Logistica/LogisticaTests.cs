/*
 * Tests the logistics use cases against a new SQLite database for each test: loads, cross-docking,
 * separation/checking notes, route validation and delivery route/manifest. Most tests first call
 * NovoBanco and fill it through a seeding helper, disposing that context. They then run the use
 * case, FoxPro entry point or controller through a second context from ObterDBContext, so it reads
 * only what was saved. Stubs such as UsuarioInexistente and RelogioFixo replace the user lookup
 * and the database clock. Membership in the "ambiente" xUnit collection keeps these tests from
 * running in parallel with the other tests that share the environment.
 */
using Enterprise.Fox;
using Enterprise.Tests.Fox;
using Enterprise.UseCases;
using Enterprise.UseCases.Carga;
using Enterprise.UseCases.Expedicao;
using Enterprise.UseCases.NotasFiscaisSaida;
using Enterprise.UseCases.Roteiro;
using Enterprise.UseCases.Separacao;
using Enterprise.UseCases.Usuario;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Logistica;

/// <summary>
/// Logística (parte 7b): cargas, cross-docking, separação/conferência, roteiros e romaneio/rota de entrega,
/// pelos casos de uso, controller e entradas FoxPro como o programa os liga, sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class LogisticaTests
{
    /// <summary>
    /// Calls AmbienteDeTeste.NovoBancoSqlite before Obter, so the context is created after the new
    /// SQLite database is set up. The context gets a fixed logged user (Oid 10, empresa 100, filial
    /// 101). The second contexts opened by the tests do not set this accessor.
    /// </summary>
    private static EnterpriseDBContext NovoBanco()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        return new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 10, Nome = "TESTE", Logado = true, OidEmpresa = 100, OidFilial = 101 }));
    }

    /// <summary>
    /// The error message is the failure text, so a failed status shows its reason; Erro is read
    /// with ?. because it can be null on success.
    /// </summary>
    private static void AssertSucesso<T>(ResultadoOperacao<T> r) => Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);

    /// <summary>
    /// Every item built here belongs to pedido 500, filial "01", product P1, quantity 1. Only the
    /// optional billing date, cancellation date and maintenance flag vary, and these are the states
    /// that keep a load out of the pending list.
    /// </summary>
    private static ItemFaturado ItemFaturado(int item, int carga, DateTime reservado, DateTime? faturado = null, DateTime? cancelado = null, string sitManut = null) => new()
    {
        Item = item, NumeroPedido = 500, CodigoFilial = "01", CodigoProduto = "P1", Usuario = "", Estacao = "",
        NumeroCarga = carga, DataReserva = reservado, DataFaturamento = faturado, DataCancelamento = cancelado,
        SituacaoManutencao = sitManut, Quantidade = 1,
    };

    /// <summary>
    /// Eight items cover one case each. Loads 10 and 20 have plain pending items. Load 30 is
    /// billed, 40 is cancelled, 50 has a transport document, 60 is under maintenance, and item 8
    /// has load 0.
    /// </summary>
    private static void GravarCargas(EnterpriseDBContext db)
    {
        // Items 1 and 3 are reserved at 08:00, and item 2 three hours later at 11:00.
        var d = new DateTime(2026, 3, 10, 8, 0, 0);
        db.ItensFaturados.AddRange(
            ItemFaturado(1, 20, d),                                  // carga 20 pendente
            ItemFaturado(2, 20, d.AddHours(3)),                       // carga 20 (reserva mais nova)
            ItemFaturado(3, 10, d),                                  // carga 10 pendente
            ItemFaturado(4, 30, d, faturado: d),                      // faturada
            ItemFaturado(5, 40, d, cancelado: d),                     // cancelada
            ItemFaturado(6, 50, d),                                  // já tem espelho (conhecimento)
            ItemFaturado(7, 60, d, sitManut: "S"),                    // em manutenção
            ItemFaturado(8, 0, d));                                  // sem carga
        // The document item points at load 50 through NumeroLista and at item 6 through ItemOid;
        // this link is what excludes load 50.
        db.ItensConhecimentoTransporte.Add(new ItemConhecimentoTransporte { NumeroConhecimento = 1, NumeroLista = 50, NumeroPedido = 500, ItemOid = 6 });
        db.SaveChanges();
    }

    // ---------- cargas ----------

    [Fact]
    public void ListarCargasPendentes_SoCargasSemFaturamentoCancelamentoEspelhoOuManutencao()
    {
        // The seeding context is disposed at the end of this statement, before the context under
        // test is opened.
        using (var db = NovoBanco()) GravarCargas(db);
        using var contexto = new ObterDBContext().Obter();

        var r = new ListarCargasPendentes().Executar(contexto);

        AssertSucesso(r);
        // Loads come back in ascending order; load 20 is second even though item 1 was added
        // first.
        Assert.Equal(new[] { 10, 20 }, r.Resultado.Cargas.Select(p => p.NumeroCarga));
        // Load 20 has items reserved at 08:00 and 11:00, and the reported DataReserva is 11:00,
        // the later of the two.
        Assert.Equal(new DateTime(2026, 3, 10, 11, 0, 0), r.Resultado.Cargas[1].DataReserva);
    }

    [Fact]
    public void AdicionarCargaParaListaPedidosItens_PedidoSemSituacaoManutencao_NaoEstaEmUso()
    {
        using var db = NovoBanco();
        // Order 700 has no SituacaoManutencao value, which is the case this test checks.
        db.Pedidos.Add(new Pedido { NumeroPedido = 700, SituacaoVenda = "2", Filial = "01" });
        db.Produtos.Add(new Produto { Codigo = "P1", Referencia = "REF1" });
        db.ItensPedidos.Add(new ItemPedido { NumeroItem = 71, NumeroPedido = 700, CodigoProduto = "P1", TipoEntrega = "E", CodigoCarga = "", ItemFat = "", Quantidade = 1 });
        db.Transportadoras.Add(new Transportadora { CodigoTran = "T01", Nome = "TRANSPORTES RAPIDOS" });
        db.SaveChanges();
        var entrada = new AdicionarCargaParaListaPedidosItensInput { CodigoTransportadora = "T01", Pedidos = new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput> { new() { NumeroPedido = 700, Itens = new List<int> { 71 } } } };

        // Validation is called directly on the seeding context, with a user that has no OidFilial;
        // DadosValidos true means an order with a null maintenance situation is not treated as in
        // use.
        var validacao = new AdicionarCargaParaListaPedidosItens()._ExecutarValidacoes(entrada, new UsuarioLogado { OidUsuario = 10, Nome = "TESTE", OidEmpresa = 100 }, db);

        Assert.True(validacao.DadosValidos, validacao.Mensagem);
    }

    [Fact]
    public void Fox_ListarCargasPendentes_DevolveCursorDeCargas()
    {
        using (var db = NovoBanco()) GravarCargas(db);

        // The FoxPro entry point receives no context and reads the seeded data through its own
        // connection to the same environment; the meaning of the false argument is not shown here.
        var resultado = new Enterprise.Fox.UseCases.Carga.ListarCargasPendentes().Executar(false);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        // Ler configures the columns in the order given, so l[0] of each row is NumeroCarga.
        var linhas = CursorDoCliente.Ler(resultado, "NumeroCarga", "Reservado");
        Assert.Equal(new object[] { 10, 20 }, linhas.Select(l => l[0]).ToArray());
    }

    /// <summary>
    /// Stub whose lookup always fails, so the test reaches the "user not found" branch without a
    /// user table.
    /// </summary>
    private sealed class UsuarioInexistente : IObterDadosUsuario
    {
        /// <summary>
        /// Returns a failure for any Oid, including null.
        /// </summary>
        public ResultadoOperacao<ObterDadosUsuarioOutput> Executar(int? oidUsuario, EnterpriseDBContext dbContext) =>
            ResultadoOperacao<ObterDadosUsuarioOutput>.Falha(new ErroSistema { CodigoErro = "E0001", Mensagem = "Usuário não encontrado." });
    }

    [Fact]
    public void ObterItensPedidoIncluirCarga_CargaExistenteUsuarioNaoEncontrado_VoltaErro()
    {
        using (var db = NovoBanco())
        {
            // Item 77 in load 20 makes the load exist, so validation gets past the load check and
            // reaches the user lookup.
            db.ItensFaturados.Add(ItemFaturado(77, 20, new DateTime(2026, 3, 10)));
            db.ItensPedidos.Add(new ItemPedido { NumeroItem = 77, NumeroPedido = 500, CodigoProduto = "P1", TipoEntrega = "E", CodigoCarga = "", ItemFat = "" });
            db.SaveChanges();
        }
        using var contexto = new ObterDBContext().Obter();

        // User 10 passes the id check (the theory below rejects 5), and the stub then fails the
        // lookup. The use case reports this with its own message that includes the id.
        var r = new ObterItensPedidoIncluirCarga().Executar(new ObterItensPedidoIncluirCarga.Input { NumeroPedido = 500, NumeroCarga = 20, UsuarioOid = 10 }, contexto, new UsuarioInexistente());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Usuário ID [10] não encontrado.", r.Erro.Mensagem);
    }

    /// <summary>
    /// Each row breaks one check on an empty database: pedido 0, user 5, missing load 99. Rows 1
    /// and 2 expect their own messages even though load 20 also does not exist, so those checks
    /// must run before the load is looked up.
    /// </summary>
    [Theory]
    [InlineData(0, 20, 10, "Informe o Número do Pedido e o Número da Carga.")]
    [InlineData(500, 20, 5, "ID [5] do usuário é inválido.")]
    [InlineData(500, 99, 10, "Carga [99] não encontrada.")]
    public void ObterItensPedidoIncluirCarga_Validacoes(int pedido, int carga, int usuario, string mensagem)
    {
        using var db = NovoBanco();

        var r = new ObterItensPedidoIncluirCarga().Executar(new ObterItensPedidoIncluirCarga.Input { NumeroPedido = pedido, NumeroCarga = carga, UsuarioOid = usuario }, db, new UsuarioInexistente());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    // ---------- separação / conferência ----------

    [Fact]
    public void ObterObservacaoSeparacaoConferencia_JuntaSeparacaoEConferenciaDoPedido()
    {
        using (var db = NovoBanco())
        {
            // Order 900 has a separation entry at 09:00, a checking entry at 10:30 and an untagged
            // entry at 11:00; order 901 also has a separation entry.
            db.HistoricosPedidos.AddRange(
                new HistoricoPedido { Oid = 11, NumeroPedido = 900, Data = new DateTime(2026, 3, 1, 9, 0, 0), Historico = "[Separação] faltou caixa", CodigoFilial = "01", CodigoSenhaLiberacao = "", SituacaoVenda = "", TipoLiberacao = "", CodigoVendedor = "" },
                new HistoricoPedido { Oid = 12, NumeroPedido = 900, Data = new DateTime(2026, 3, 1, 10, 30, 0), Historico = "[Conferência] conferido ok", CodigoFilial = "01", CodigoSenhaLiberacao = "", SituacaoVenda = "", TipoLiberacao = "", CodigoVendedor = "" },
                new HistoricoPedido { Oid = 13, NumeroPedido = 900, Data = new DateTime(2026, 3, 1, 11, 0, 0), Historico = "Liberado pelo gerente", CodigoFilial = "01", CodigoSenhaLiberacao = "", SituacaoVenda = "", TipoLiberacao = "", CodigoVendedor = "" },
                new HistoricoPedido { Oid = 14, NumeroPedido = 901, Data = new DateTime(2026, 3, 1, 11, 0, 0), Historico = "[Separação] outro pedido", CodigoFilial = "01", CodigoSenhaLiberacao = "", SituacaoVenda = "", TipoLiberacao = "", CodigoVendedor = "" });
            db.SaveChanges();
        }
        using var contexto = new ObterDBContext().Obter();

        var r = new ObterObservacaoSeparacaoConferencia().Executar(new ObterObservacaoSeparacaoConferencia.Input { NumeroPedido = 900 }, contexto);

        AssertSucesso(r);
        var nl = Environment.NewLine;
        // Newest first: the 10:30 checking block comes before the 09:00 separation block. Each
        // block is "dd/MM/yyyy HH:mm [tag]:", a new line and the text, and blocks are separated by
        // a blank line. The untagged entry and order 901 are absent. Environment.NewLine keeps the
        // expected text matching the line breaks the output uses.
        Assert.Equal($"01/03/2026 10:30 [Conferência]:{nl}conferido ok{nl}{nl}01/03/2026 09:00 [Separação]:{nl}faltou caixa", r.Resultado.Observacao);
    }

    [Fact]
    public void ObterObservacaoSeparacaoConferencia_PedidoInvalido_VoltaErro()
    {
        using var db = NovoBanco();

        var r = new ObterObservacaoSeparacaoConferencia().Executar(new ObterObservacaoSeparacaoConferencia.Input { NumeroPedido = 7 }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        // The message says the order number must be greater than 7, so 7 itself is outside the
        // accepted range.
        Assert.Contains("Número do pedido precisa ser maior do que 7.", r.Erro.Mensagem);
    }

    // ---------- roteiros ----------

    [Theory]
    [InlineData(4242, "Usuário de Oid [4242] não encontrado.")]
    [InlineData(5, "O Oid do usuário deve ser maior que 7")]
    public void ValidarRoteiro_UsuarioInvalido_VoltaErroDoUsuario(int usuario, string mensagem)
    {
        using var db = NovoBanco();

        // User 4242 passes the greater-than-7 bound but does not exist in the empty database; user
        // 5 fails the bound first. In both cases Resultado is false together with the error.
        var r = new ValidarRoteiro().Validar(new ValidarRoteiroInput { UsuarioOid = usuario, CodigoRoteiro = "R1" }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.False(r.Resultado);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    // ---------- rota e romaneio de entrega ----------

    /// <summary>Data/hora do banco (no SQL Server, GETDATE()) fixada para o teste.</summary>
    private sealed class RelogioFixo : IObterDataHoraBD
    {
        /// <summary>
        /// Fixed at 15/03/2026 08:00. With a 10-day lookback the window reaches back to 05/03, so
        /// notes issued on 10/03 fall inside it.
        /// </summary>
        public DateTime Executar(EnterpriseDBContext dbContext) => new DateTime(2026, 3, 15, 8, 0, 0);
    }

    /// <summary>
    /// Builds an output invoice where NumeroOrdemVenda is NumeroOrdem + 1000 (1001 gives 2001).
    /// Pedido 500 and filial "01" are the defaults, and the value 150.5 and the remaining fields
    /// are fixed.
    /// </summary>
    private static NotaFiscalSaida Nota(int numeroOrdem, string numero, int cliente, DateTime emissao, int pedido = 500, string filial = "01") => new()
    {
        NumeroOrdem = numeroOrdem, NumeroNota = numero, Serie = "1", NumeroPedido = pedido, NumeroOrdemVenda = numeroOrdem + 1000,
        CodigoCliente = cliente, DataEmissao = emissao, CodigoFilial = filial, ValorContabil = 150.5m, EspecieDocumento = "NF",
        Atualizado = true, TPO = "501", ModeloNF = "55", CodigoRoteiro = "", CodigoTransportadora = "", CodigoVendedor = "V1",
        Cfop = "5102", IntegracaoEstoque = "", CodigoMeioTransporte = "", CodigoTransportadora2 = "", PedidoImpo = "", TipoNota = "",
        FilialTransferencia = "", NumeroNotaFiscalEcf = "", Estado = "SP",
    };

    /// <summary>
    /// Shipping row tied to the invoice by NumeroOrdemNota; delivery type "F" by default,
    /// neighbourhood CENTRO, city CAMPINAS.
    /// </summary>
    private static Expedicao Expedicao(int numeroOrdem, string numero, string tipoEntrega = "F") => new()
    {
        NumeroOrdemNota = numeroOrdem, NumeroOrdemVenda = numeroOrdem + 1000, TipoEntrega = tipoEntrega, TipoHistorico = "1", CodigoFilial = "01",
        NumeroNota = numero, Serie = "1", FlagNotaEmitida = "S", NumeroCarga = "", BairroEntrega = "CENTRO", CidadeEntrega = "CAMPINAS", DataEntrega = new DateTime(2026, 3, 12),
    };

    /// <summary>
    /// Service history with carrier T1 and the driver CPF that matches the TransportadoraMotorista
    /// row, with 3 CD volumes and 1 store volume; saiu sets SaiuParaEntrega.
    /// </summary>
    private static HistoricoAtendimentoExpedicao Historico(int numeroOrdem, int id, DateTime data, bool saiu) => new()
    {
        NumeroOrdem = numeroOrdem, Id = id, DataHistorico = data, TipoHistorico = "1", NumeroNota = "", Serie = "1", CodigoFilial = "01",
        CodigoTransportadora = "T1", CpfMotorista = "12345678901", ResponsavelEntrega = "JOAO", DataPrevisaoEntrega = new DateTime(2026, 3, 12, 14, 0, 0),
        Observacao = "portão azul", EnderecoTransbordo = "", QuantidadeVolumeCD = 3, QuantidadeVolumeLoja = 1, SaiuParaEntrega = saiu,
        CodigoProduto = "", CodigoLiberacaoEstorno = "", ItemNotaFiscal = "", Ritemcli = "", TextoLivre = "", Usuario = "",
    };

    /// <summary>
    /// Three invoices for client 300. 1001 and 1002 are in filial "01" and 1003 is in "02". 1002
    /// has a second history entry at 11:00 marked as out for delivery, and 1001 has only an entry
    /// not marked out.
    /// </summary>
    private static void GravarNotasDeEntrega(EnterpriseDBContext db)
    {
        var emissao = new DateTime(2026, 3, 10, 9, 0, 0);
        db.Add(new PessoaFisica { Oid = 300, Nome = "MARIA SILVA", Codigo = "", Observacao = "", RazaoSocial = "", Identificador = "98765432100", EscopoOid = 7 });
        db.NotasFiscaisSaidas.AddRange(Nota(1001, "000123", 300, emissao), Nota(1002, "000124", 300, emissao), Nota(1003, "000125", 300, emissao, filial: "02"));
        db.Expedicoes.AddRange(Expedicao(1001, "000123"), Expedicao(1002, "000124"), Expedicao(1003, "000125"));
        db.HistoricosAtendimentosExpedicao.AddRange(
            Historico(1001, 1, emissao.AddHours(1), saiu: false),
            Historico(1002, 2, emissao.AddHours(1), saiu: false),
            Historico(1002, 3, emissao.AddHours(2), saiu: true));        // a 1002 já saiu para entrega
        // Only 1001 gets the complement that carries the access key and itinerary 4.
        db.ComplementosNotaFiscalSaida.Add(new ComplementoNotaFiscalSaida { NumeroOrdem = 1001, ChaveDeAcessoNFe = "3526CHAVE", Itinerario = 4, SituacaoNFe = "", Observacao = "", NumeroProtocolo = "", TipoNotaFiscalDebito = "" });
        db.Transportadoras.Add(new Transportadora { CodigoTran = "T1", Nome = "TRANSPORTES RAPIDOS", Placa = "ABC1D23", TipoTransporte = "37680", CgcCpf = "11222333000144" });
        db.TransportadoraMotoristas.Add(new TransportadoraMotorista { CodigoTransporte = "T1", CgcCpf = "12345678901", Nome = "CARLOS MOTORISTA" });
        // Billed item in load 45 under pedido 500, the order that every invoice built by Nota
        // shares.
        db.ItensFaturados.Add(ItemFaturado(1, 45, emissao));
        db.SaveChanges();
    }

    [Fact]
    public void ListarNotasRotaEntrega_NotasDaFilialQueAindaNaoSairam()
    {
        using (var db = NovoBanco()) GravarNotasDeEntrega(db);
        using var contexto = new ObterDBContext().Obter();

        var r = new ListarNotasRotaEntrega().Executar(new ListarNotasRotaEntrega.Input { CodigoFilial = "01", Estorno = false }, contexto);

        AssertSucesso(r);
        var nota = Assert.Single(r.Resultado.NotasFiscais);
        // 1002 is excluded because it already left and 1003 because it is in another filial; load
        // 45 comes from the billed item of pedido 500.
        Assert.Equal((1001, "MARIA SILVA", 45), (nota.NumeroOrdem, nota.NomeCliente, nota.NumeroCarga));
    }

    [Fact]
    public void Fox_ListarNotasRotaEntrega_EstornoListaAsQueJaSairam()
    {
        using (var db = NovoBanco()) GravarNotasDeEntrega(db);

        // With estorno true the FoxPro entry point lists the notes that already left; the
        // remaining positional arguments are passed empty.
        var resultado = new Enterprise.Fox.UseCases.Expedicao.ListarNotasRotaEntrega().Executar("01", true, null, null, 0, null, DBNull.Value, false);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        var linhas = CursorDoCliente.Ler(resultado, "NumOrd", "NumNota", "NomCliente");
        // Only 1002, the note whose history marks it out for delivery, comes back.
        Assert.Equal(new object[] { 1002, "000124", "MARIA SILVA" }, Assert.Single(linhas));
    }

    [Fact]
    public void ListarNotasRotaEntrega_SemFilial_VoltaErro()
    {
        using var db = NovoBanco();

        // A filial code made of one space is rejected as not informed.
        var r = new ListarNotasRotaEntrega().Executar(new ListarNotasRotaEntrega.Input { CodigoFilial = " " }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("O código da filial não foi informado.", r.Erro.Mensagem);
    }

    [Fact]
    public void ObterNotasFiscaisGerarRomaneioEntrega_TrazDadosDaExpedicaoEDoUltimoAtendimento()
    {
        using (var db = NovoBanco()) GravarNotasDeEntrega(db);
        using var contexto = new ObterDBContext().Obter();

        // Runs with the real database clock and without including other notes, so only note 000123
        // (order 1001) is expected.
        var r = new ObterNotasFiscaisGerarRomaneioEntrega().Executar(
            new ObterNotasFiscaisGerarRomaneioEntrega.Input { CodigoFilial = "01", NumeroNota = "000123", TipoEntrega = "F" }, contexto, new ObterDataHoraBD());

        AssertSucesso(r);
        var nota = Assert.Single(r.Resultado.NotasFiscais);
        Assert.Equal(4, nota.Itinerario);
        Assert.Equal("3526CHAVE", nota.ChaveAcesso);
        // Carrier name and plate come from carrier T1 as stored; the test expects the outsourced
        // flag to be true for this carrier row.
        Assert.Equal(("TRANSPORTES RAPIDOS", "ABC1D23", true), (nota.Transportadora, nota.Placa, nota.TransportadoraTerceirizada));
        // The driver name is found through the CPF stored in the history and matched in
        // TransportadoraMotorista; the responsible person and volumes come from the history.
        Assert.Equal(("CARLOS MOTORISTA", "JOAO", 3m, 1m), (nota.Motorista, nota.ResponsavelEntrega, nota.QuantidadeVolumeCD, nota.QuantidadeVolumeLoja));
        // The client is a PessoaFisica, reported with type "F" and its Identificador as the
        // CPF/CNPJ.
        Assert.Equal(("MARIA SILVA", "98765432100", "F"), (nota.NomeCliente, nota.CgcCliente, nota.TipoPessoaCliente));
        Assert.Equal(("CENTRO", "CAMPINAS"), (nota.BairroEntrega, nota.CidadeEntrega));
    }

    [Theory]
    [InlineData(true, new[] { 1001, 1002 })]   // inclui as demais notas do mesmo cliente (mesma filial)
    public void ObterNotasFiscaisGerarRomaneioEntrega_DemaisNotasDoMesmoCliente(bool incluir, int[] esperadas)
    {
        using (var db = NovoBanco()) GravarNotasDeEntrega(db);
        using var contexto = new ObterDBContext().Obter();

        // Uses the fixed clock so the 10-day window is predictable. 1002 joins 1001 as another
        // note of the same client even though it already left, while 1003 stays out because it is
        // in filial "02".
        var r = new ObterNotasFiscaisGerarRomaneioEntrega().Executar(
            new ObterNotasFiscaisGerarRomaneioEntrega.Input { CodigoFilial = "01", NumeroNota = "000123", IncluirDemaisNotasMesmoCliente = incluir, QuantidadeDiasRetroagirNotasMesmoCliente = 10 },
            contexto, new RelogioFixo());

        AssertSucesso(r);
        Assert.Equal(esperadas, r.Resultado.NotasFiscais.Select(p => p.NumeroOrdem).OrderBy(p => p));
    }

    [Fact]
    public void ObterNotasFiscaisGerarRomaneioEntrega_SemDados_VoltaErro()
    {
        using var db = NovoBanco();

        // A null input returns an error result instead of throwing.
        var r = new ObterNotasFiscaisGerarRomaneioEntrega().Executar(null, db, new ObterDataHoraBD());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Dados de entrada inválidos.", r.Erro.Mensagem);
    }

    // ---------- cross-docking ----------

    private const int WMS = 38604;

    /// <summary>
    /// Entry complements mark 2001 and 2002 as cross-docking outputs, and only 2001 has an item.
    /// The WMS category uses the WMS constant as its Oid, so the controller test can find the
    /// integration.
    /// </summary>
    private static void GravarCrossDocking(EnterpriseDBContext db)
    {
        var emissao = new DateTime(2026, 3, 10, 9, 0, 0);
        db.Categorias.Add(new Categoria { Oid = WMS, Nome = "WMS", Codigo = "", Observacao = "", NomeInterno = "WMS", CategoriaPaiOid = 2, EscopoOid = 7 });
        db.Add(new PessoaFisica { Oid = 300, Nome = "MARIA SILVA", Codigo = "", Observacao = "", RazaoSocial = "", Identificador = "98765432100", EscopoOid = 7 });
        db.NotasFiscaisSaidas.AddRange(Nota(2001, "000201", 300, emissao), Nota(2002, "000202", 300, emissao), Nota(2003, "000203", 300, emissao));
        db.ComplementosNotaFiscalEntrada.AddRange(
            new ComplementoNotaFiscalEntrada { NumeroOrdem = 801, SaidaCrossDocking = 2001, SaidaAutomatica = "", ChaveDeAcessoNFe = "", AtualizaLocalFisico = "", SituacaoNFe = "", DeclaracaoImportacao = "", TipoNotaFiscalCredito = "" },
            new ComplementoNotaFiscalEntrada { NumeroOrdem = 802, SaidaCrossDocking = 2002, SaidaAutomatica = "", ChaveDeAcessoNFe = "", AtualizaLocalFisico = "", SituacaoNFe = "", DeclaracaoImportacao = "", TipoNotaFiscalCredito = "" });
        // 2002 já foi enviada ao WMS; 2003 não é de cross-docking.
        db.ControlesIntegracoes.Add(new ControleIntegracao { OidIntegracao = WMS, ChavePrimaria = "2002", ChavePrimariaRelacionada = "", OidOperacao = 1, Observacao = "" });
        // Quantity 2 of P1 on note 2001 is what the controller result is expected to list.
        db.ItensNotasFiscaisSaidas.Add(new ItemNotaFiscalSaida { Id = 1, NumeroOrdem = 2001, Item = "001", CodigoProduto = "P1", Quantidade = 2, NumeroNota = "000201", Serie = "1", DigitoVerificador = "", Unidade = "UN", CodigoFilial = "01", CodigoMensagemTributaria = "", CodigoClassificacaoFiscal = "", Cst = "" });
        db.SaveChanges();
    }

    [Fact]
    public void ItensNotaFiscalSaida_DoisItensDoMesmoProduto_SaoGravadosELidos()
    {
        using (var db = NovoBanco())
        {
            db.Produtos.Add(new Produto { Codigo = "P1", Referencia = "REF1" });
            // Two rows for the same note and product, told apart by Id and Item, so a key built
            // only from note and product would collide.
            db.ItensNotasFiscaisSaidas.AddRange(
                new ItemNotaFiscalSaida { Id = 1, NumeroOrdem = 2001, Item = "001", CodigoProduto = "P1", Quantidade = 2, NumeroNota = "000201", Serie = "1", DigitoVerificador = "", Unidade = "UN", CodigoFilial = "01", CodigoMensagemTributaria = "", CodigoClassificacaoFiscal = "", Cst = "" },
                new ItemNotaFiscalSaida { Id = 2, NumeroOrdem = 2001, Item = "002", CodigoProduto = "P1", Quantidade = 1, NumeroNota = "000201", Serie = "1", DigitoVerificador = "", Unidade = "UN", CodigoFilial = "01", CodigoMensagemTributaria = "", CodigoClassificacaoFiscal = "", Cst = "" });
            db.SaveChanges();
        }

        using var contexto = new ObterDBContext().Obter();
        // Include loads the product of each item; the check below requires both items to have it.
        var itens = contexto.ItensNotasFiscaisSaidas.Include(i => i.Produto).ToList();
        Assert.Equal(2, itens.Count);
        Assert.All(itens, i => Assert.Equal("P1", i.Produto?.Codigo));
    }

    [Fact]
    public async Task CrossDocking_Controller_ListaSaidasAindaNaoEnviadasAoWms()
    {
        using (var db = NovoBanco()) GravarCrossDocking(db);
        using var contexto = new ObterDBContext().Obter();
        // The controller gets the seeded context, a new transaction context and null as its third
        // argument.
        var controller = new NotasFiscaislSaidaController(contexto, new Enterprise.DB.TransactionContext.TransactionContext(), null);

        // Paging is not set in the input, so the result uses the controller's defaults.
        var resposta = await controller.BuscarNotasSaidasCrossDockingParaEnviarWMS(new BuscarNotasSaidasCrossDockingParaEnviarWMSInput { OidIntegracao = WMS }, new UsuarioLogado());

        // The Ok result carries a PagedResult; any other result type fails the test here.
        var pagina = Assert.IsType<Enterprise.DB.Utils.PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>>(Assert.IsType<OkObjectResult>(resposta).Value);
        var nota = Assert.Single(pagina.Entities);
        Assert.Equal((2001, "000201", "MARIA SILVA", "98765432100"), (nota.NumeroOrdem, nota.NumeroNota, nota.NomeCliente, nota.CPFCNPJCliente));
        Assert.Equal(("P1", 2m), (nota.ListaDeItens.Single().CodigoProduto, nota.ListaDeItens.Single().Quantidade));
        // One row in total, with the default page size of 10.
        Assert.Equal((1, 10), (pagina.RowsCount, pagina.PageSize));
    }

    [Fact]
    public async Task CrossDocking_Controller_IntegracaoInexistente_BadRequest()
    {
        using (var db = NovoBanco()) GravarCrossDocking(db);
        using var contexto = new ObterDBContext().Obter();
        var controller = new NotasFiscaislSaidaController(contexto, new Enterprise.DB.TransactionContext.TransactionContext(), null);

        // No category has Oid 123, so the controller answers BadRequest carrying an ErroSistema.
        var resposta = await controller.BuscarNotasSaidasCrossDockingParaEnviarWMS(new BuscarNotasSaidasCrossDockingParaEnviarWMSInput { OidIntegracao = 123 }, new UsuarioLogado());

        var erro = Assert.IsType<ErroSistema>(Assert.IsType<BadRequestObjectResult>(resposta).Value);
        Assert.Contains("OidIntegracao não existe.", erro.Mensagem);
    }
}
