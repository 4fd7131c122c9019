/*
 * Runs a wide set of use cases and controllers against a fresh SQLite database for each test, one
 * region per business area. Each test starts with NovoBanco, which points the DB_* variables at a
 * new file, opens a context bound to a fixed logged user and turns off foreign key checks. Private
 * helpers then seed rows through EF, or through raw SQL for tables whose keys or identity columns
 * the model cannot fill. The use case's Executar or the controller action runs on that same
 * context, and results are checked with AssertSucesso/AssertErro or by reading rows back. The
 * "ambiente" collection keeps these tests from running in parallel with others that change process
 * environment variables.
 */
using Enterprise.Application.ContextoRepresentante.Inputs;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.AgrupamentoFrete;
using Enterprise.UseCases.Caixa;
using Enterprise.UseCases.CanalVenda;
using Enterprise.UseCases.CaracteristicaVolume;
using Enterprise.UseCases.CaracteristicaVolume.Contratos;
using Enterprise.UseCases.Coletor;
using Enterprise.UseCases.Compras;
using Enterprise.UseCases.CondicoesDePagamento;
using Enterprise.UseCases.Contabilidade;
using Enterprise.UseCases.ControleLiberacao;
using Enterprise.UseCases.LogCatalogoPadrao;
using Enterprise.UseCases.OrdemProducao;
using Enterprise.UseCases.Representante;
using Enterprise.UseCases.SrvCusto;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Diversos;

/// <summary>
/// Arquivos sem parte nomeada (parte 16): caixa, log do catálogo padrão, característica de volume, compras,
/// liberação, custos, contas contábeis, representantes, chave única/número de ordem, coletor, condições de
/// pagamento, ordem de produção e canais de venda, pelos casos de uso e controllers como o programa os liga,
/// sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class DiversosTests
{
    /// <summary>
    /// Builds an isolated database for one test. Every call creates a new SQLite file, so no rows
    /// leak between tests. The returned context carries user 10, company 100 and branch 101, which
    /// the seeded data in the helpers below lines up with.
    /// </summary>
    private static EnterpriseDBContext NovoBanco()
    {
        // Must run before ObterDBContext().Obter(), because it sets the DB_PROVIDER and DB_NAME
        // variables the context is created from. The file path it returns is not kept here.
        AmbienteDeTeste.NovoBancoSqlite();
        var db = new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 10, Nome = "TESTE", Logado = true, OidEmpresa = 100, OidFilial = 101 }));
        db.Database.OpenConnection();
        // With checks off, tests can insert rows that reference OIDs with no row of their own,
        // such as the ADITIVO and AGRUPAMENTO rows written by raw SQL.
        db.Database.ExecuteSqlRaw("PRAGMA foreign_keys = OFF;");
        return db;
    }

    /// <summary>
    /// Passes the error message as the failure text, so a test that expected success reports the
    /// use case's own error instead of a bare false.
    /// </summary>
    private static void AssertSucesso<T>(ResultadoOperacao<T> r) => Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);

    /// <summary>
    /// Matches only a fragment of the message with Contains, so tests can pass a stable piece such
    /// as "já cadastrada" instead of the full text.
    /// </summary>
    private static void AssertErro<T>(ResultadoOperacao<T> r, string trecho)
    {
        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(trecho, r.Erro.Mensagem);
    }

    // ---------- caixa ----------

    private static void GravarFilialECaixa(EnterpriseDBContext db, int oidCaixa = 3001, int oidFilialDoCaixa = 101)
    {
        // Seeds two branches of company 100 and one cash register whose ItemOid ties it to a
        // branch. Passing oidFilialDoCaixa 102 places the register in "LOJA 2", creating a
        // mismatch with branch 101.
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        db.Filiais.Add(new Filial { Oid = 102, CodigoFilial = "02", Nome = "LOJA 2", EmpresaOid = 100 });
        db.CaixaBancaria.Add(new CaixaBancaria { Oid = oidCaixa, Nome = "CAIXA 1", ItemOid = oidFilialDoCaixa });
        db.SaveChanges();
    }

    [Fact]
    public void Caixa_ObterFilialPadraoDoCaixa_DevolveAFilialDoCaixa()
    {
        using var db = NovoBanco();
        GravarFilialECaixa(db);

        // Register 3001 was seeded with ItemOid 101, so the lookup goes from the register to
        // branch Oid 101 and its code "01".
        var resultado = new ObterFilialPadraoDoCaixa().Executar(3001, db);

        AssertSucesso(resultado);
        Assert.Equal(101, resultado.Resultado.Oid);
        Assert.Equal("01", resultado.Resultado.CodigoFilial);
    }

    /// <summary>
    /// Zero is rejected by the input check. 3999 passes that check, but no register with that Oid
    /// was seeded.
    /// </summary>
    [Theory]
    [InlineData(0, "Oid do caixa deve ser maior que zero.")]
    [InlineData(3999, "Caixa 3999 não encontrado.")]
    public void Caixa_ObterFilialPadraoDoCaixa_CaixaInvalido_DevolveE000A(int oidCaixa, string mensagem)
    {
        using var db = NovoBanco();
        GravarFilialECaixa(db);

        AssertErro(new ObterFilialPadraoDoCaixa().Executar(oidCaixa, db), mensagem);
    }

    [Fact]
    public void Caixa_ObterStatusCaixa_DevolveOFechamentoDoDia()
    {
        using var db = NovoBanco();
        GravarFilialECaixa(db);
        // DATAFCXA in the inserted row is this same date at midnight, so only a query for 10 March
        // finds the closing.
        var dia = new DateTime(2026, 3, 10);
        // DOCFCXACAD não tem chave no modelo: a linha entra por SQL.
        db.Database.ExecuteSqlRaw(@"INSERT INTO DOCFCXACAD (CAIXA, DATAFCXA, DOCUMEN, DESCR, TIPOVALOR, VALORFCXA, INTEGRADO, FILIAL, VALORAPUR, VALORSANG, VALORREC, VALORCRPREVISTO, OBSERVACAO, CTB, RAPURACAOCONTABILFCXA, IDFONTERECEITA)
            VALUES (3001, '2026-03-10 00:00:00', 8, 'FECHAMENTO', 'D', 150, 'S', '01', 150, 0, 0, 0, '', 'N', 7, 0)");

        var comFechamento = new ObterStatusCaixa().Executar(new ObterStatusCaixaInput { OidCaixa = 3001, CodigoFilial = "01", Data = dia }, db);
        // Same register and branch one day later, where no DOCFCXACAD row exists.
        var semFechamento = new ObterStatusCaixa().Executar(new ObterStatusCaixaInput { OidCaixa = 3001, CodigoFilial = "01", Data = dia.AddDays(1) }, db);

        AssertSucesso(comFechamento);
        Assert.Equal(3001, comFechamento.Resultado.Caixa);
        Assert.Equal("S", comFechamento.Resultado.Integrado);
        // Sem fechamento no dia, a validação recusa.
        AssertErro(semFechamento, "Sem registro de fechamento para o caixa 3001");
    }

    // Aditivo 39434 da filial: o caixa do checkout (ObterCaixaCheckoutFilial).
    private static void GravarCaixaCheckout(EnterpriseDBContext db, int oidFilial, string oidCaixa)
    {
        // IDENT é gerado pelo banco (identidade no SQL Server): a linha entra por SQL.
        db.Database.ExecuteSqlRaw("INSERT INTO ADITIVO (OID, RITEM, RDEFINICAO, SVALOR, IDENT) VALUES ({0}, {1}, 39434, {2}, {0})", 5000 + oidFilial, oidFilial, oidCaixa);
    }

    [Fact]
    public void Caixa_VerificarCaixaCheckoutFilial_CaixaDaMesmaFilial_DevolveVerdadeiro()
    {
        using var db = NovoBanco();
        GravarFilialECaixa(db);
        // Stores register "3001" as the checkout register for branch 101 (row Oid 5101). Because
        // the register also belongs to branch 101, the check for branch "01" succeeds.
        GravarCaixaCheckout(db, 101, "3001");

        var resultado = new VerificarCaixaCheckoutFilial().Executar("01", db);

        AssertSucesso(resultado);
        Assert.True(resultado.Resultado);
    }

    [Fact]
    public void Caixa_VerificarCaixaCheckoutFilial_CaixaDeOutraFilial_DevolveErro()
    {
        using var db = NovoBanco();
        // Here the register belongs to branch 102 while the checkout entry is for branch 101, so
        // the branch comparison fails.
        GravarFilialECaixa(db, oidFilialDoCaixa: 102);
        GravarCaixaCheckout(db, 101, "3001");

        AssertErro(new VerificarCaixaCheckoutFilial().Executar("01", db), "é diferente da filial do caixa associado");
    }

    // ---------- agrupamento de frete por peso ----------

    [Fact]
    public void AgrupamentoFrete_GravarOutraFilialEFornecedor_AtualizaOAgrupamento()
    {
        using var db = NovoBanco();
        // IDENT é gerado pelo banco (identidade no SQL Server): a linha entra por SQL.
        db.Database.ExecuteSqlRaw("INSERT INTO AGRUPAMENTO (OID, RITEM, RGRUPO, RPAPEL, VALOR, IDENT) VALUES (9001, 500, 101, 41442, 10, 1)");

        // Moves grouping 9001 from group 101, item 500 and value 10 to group 102, item 600 and
        // value 12.5.
        var r = new GravarAgrupamentoFretePorPeso().Executar(9001, 102, 600, 12.5m, db, new TransactionContext());

        AssertSucesso(r);
        // Single proves the row was updated rather than a second row inserted. AsNoTracking reads
        // the values from the database instead of returning the tracked entity already in memory.
        var agrupamento = Assert.Single(db.Agrupamentos.AsNoTracking());
        Assert.Equal((9001, 102, 600, 12.5m), (agrupamento.Oid, agrupamento.GrupoOid, agrupamento.ItemOid, agrupamento.Valor));
    }

    // ---------- log do catálogo padrão (controller) ----------

    [Fact]
    public async Task LogsCatalogoPadrao_Salvar_GravaOLogEDevolveORegistro()
    {
        using var db = NovoBanco();
        // The controller is built directly with the test's context and a new TransactionContext.
        // The action therefore runs without the HTTP pipeline and writes through the same context.
        var controller = new LogsCatalogoPadraoController(db, new TransactionContext());

        var resposta = await controller.Salvar(new CadastrarLogCatalogoPadraoInput
        {
            CodigoProduto = "00001", OidPlataforma = 39215, Variacao = true, Comando = "PUT /produto", Tipo = "ERRO", Mensagem = "timeout", CodigoCatalogo = 55, OidStatusCatalogo = 39735
        }, new UsuarioLogado { OidUsuario = 10 });

        // The action returns Ok with the saved entity. An Id above zero shows the database
        // assigned the key on insert.
        var log = Assert.IsType<LogCatalogoPadrao>(Assert.IsType<OkObjectResult>(resposta).Value);
        Assert.True(log.Id > 0);
        var gravado = db.LogsCatalogoPadrao.AsNoTracking().Single();
        Assert.Equal("00001", gravado.CodigoProduto);
        Assert.True(gravado.Variacao);
        Assert.Equal("timeout", gravado.Mensagem);
        // CriadoEm was not part of the input, so a non-null value shows the save filled it in.
        Assert.NotNull(gravado.CriadoEm);
    }

    // ---------- característica de volume ----------

    private static void GravarPedidoComCarga(EnterpriseDBContext db, string situacaoManutencao = "")
    {
        // Order 600 with one invoiced item in load 20. Passing situacaoManutencao "S" marks the
        // order as in use, which the registration test expects to be rejected.
        db.Pedidos.Add(new Pedido { NumeroPedido = 600, Filial = "01", SituacaoManutencao = situacaoManutencao });
        db.ItensFaturados.Add(new ItemFaturado { Item = 1, NumeroPedido = 600, CodigoFilial = "01", CodigoProduto = "P1", Usuario = "", Estacao = "", NumeroCarga = 20, DataReserva = DateTime.Today, SituacaoManutencao = "", Quantidade = 1 });
        db.SaveChanges();
    }

    /// <summary>
    /// Volume row for order 600. Only the load and the quantity vary; weights and box type stay
    /// fixed.
    /// </summary>
    private static CaracteristicaVolumePedido Volume(int carga, decimal quantidade) => new()
    {
        NumeroPedido = 600, NumeroCarga = carga, PaginaOrdemSeparacao = 0, SequenciaOrdemSeparacao = "0", QuantidadeVolume = quantidade, PesoBruto = 12.5m, PesoLiquido = 11m, TipoVolume = "CX"
    };

    [Fact]
    public void CaracteristicaVolume_Buscar_DevolveOsVolumesDoPedidoOuDaCarga()
    {
        using var db = NovoBanco();
        GravarPedidoComCarga(db);
        // A second item in load 21 spreads order 600 over two loads, with volumes of 3 and 4
        // seeded below.
        db.ItensFaturados.Add(new ItemFaturado { Item = 2, NumeroPedido = 600, CodigoFilial = "01", CodigoProduto = "P2", Usuario = "", Estacao = "", NumeroCarga = 21, DataReserva = DateTime.Today, SituacaoManutencao = "", Quantidade = 1 });
        db.CaracteristicaVolumePedido.AddRange(Volume(20, 3), Volume(21, 4));
        db.SaveChanges();

        // A null load returns every volume of the order (loads 20 and 21). Load 21 narrows the
        // result to the single volume with quantity 4.
        var todas = new BuscarCaracteristicaVolume().Executar(600, null, 10, db);
        var daCarga = new BuscarCaracteristicaVolume().Executar(600, 21, 10, db);

        AssertSucesso(todas);
        // OrderBy makes the check independent of the order in which the query returns rows.
        Assert.Equal(new[] { 20, 21 }, todas.Resultado.Select(v => v.NumeroCarga).OrderBy(c => c));
        Assert.Equal(4m, Assert.Single(daCarga.Resultado).QuantidadeVolume);
    }

    // Cadastrar e atualizar gravam o histórico do pedido com GerarOid (sequência do SQL Server): aqui, as regras.
    [Fact]
    public void CaracteristicaVolume_CadastrarJaCadastradaOuPedidoEmUso_DevolveErro()
    {
        using var db = NovoBanco();
        GravarPedidoComCarga(db);
        db.CaracteristicaVolumePedido.Add(Volume(20, 3));
        db.SaveChanges();
        var dados = new CadastrarAtualizarCaracteristicaVolumeInput { NumeroCarga = 20, QuantidadeVolume = 3, PesoBruto = 12.5m, PesoLiquido = 11m, TipoVolume = "CX" };

        // Load 20 already has a volume, so registering it again is refused.
        AssertErro(new CadastrarCaracteristicaVolume().Executar(600, dados, 10, db, new TransactionContext()), "já cadastrada");

        // A second NovoBanco points the environment at another new file, while the first context
        // keeps its own open connection. In this new database the order is flagged "S".
        using var emUso = NovoBanco();
        GravarPedidoComCarga(emUso, situacaoManutencao: "S");
        AssertErro(new CadastrarCaracteristicaVolume().Executar(600, dados, 10, emUso, new TransactionContext()), "Pedido [600] em uso no ERP.");
    }

    /// <summary>
    /// The three cases follow the checks in turn. Order 0 fails the number check, load 99 has no
    /// invoiced item for order 600, and load 20 exists but has no volume seeded.
    /// </summary>
    [Theory]
    [InlineData(0, 20, "O numero do pedido deve ser maior que 0.")]
    [InlineData(600, 99, "Carga [99] do pedido [600] não encontrada.")]
    [InlineData(600, 20, "Característica de volume da carga [20] do pedido [600] não encontrada.")]
    public void CaracteristicaVolume_AtualizarSemPedidoCargaOuVolume_DevolveErro(int pedido, int carga, string mensagem)
    {
        using var db = NovoBanco();
        GravarPedidoComCarga(db);

        var resultado = new AtualizarCaracteristicaVolume().Executar(pedido, new CadastrarAtualizarCaracteristicaVolumeInput { NumeroCarga = carga, QuantidadeVolume = 5 }, 10, db, new TransactionContext());

        AssertErro(resultado, mensagem);
    }

    // ---------- compras: filial de entrada no pedido de venda ----------

    // A troca é gravada antes do histórico do orçamento (GerarOid: sequência do SQL Server, que aqui falha).
    [Fact]
    public void Compras_AtualizarFilialEntrada_ItemSemRetirada_PassaAFaturarDiretoDaNovaFilial()
    {
        // Item 1 of order 600 starts in branch "01", with empty pickup and transfer branches and
        // FaturamentoDireto 0.
        using var db = NovoBanco();
        db.Filiais.AddRange(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 }, new Filial { Oid = 102, CodigoFilial = "02", Nome = "CD", EmpresaOid = 100 });
        db.ItensPedidos.Add(new ItemPedido { NumeroItem = 1, NumeroPedido = 600, CodigoProduto = "P1", Quantidade = 1, CodigoFilial = "01", CodigoFilialRetirada = "", FilialTransferencia = "", FaturamentoDireto = 0, CodigoCarga = "" });
        db.SaveChanges();

        // The return value is not inspected; the test checks only what was persisted for the item.
        new AtualizarFilialEntradaNoPedidoDeVenda().Executar(new AtualizarFilialEntradaNoPedidoDeVendaInput { CodigoFilial = "02", NumeroPedido = 600, ItemPedido = 1 }, db);

        var item = db.ItensPedidos.AsNoTracking().Single();
        // After switching to branch "02", pickup becomes "02", the previous branch "01" moves to
        // FilialTransferencia, and FaturamentoDireto becomes 1.
        Assert.Equal("02", item.CodigoFilialRetirada);
        Assert.Equal("01", item.FilialTransferencia);
        Assert.Equal(1m, item.FaturamentoDireto);
    }

    [Fact]
    public void Compras_AtualizarFilialEntrada_ItemInexistente_DevolveErro()
    {
        using var db = NovoBanco();
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        db.SaveChanges();

        var resultado = new AtualizarFilialEntradaNoPedidoDeVenda().Executar(new AtualizarFilialEntradaNoPedidoDeVendaInput { CodigoFilial = "01", NumeroPedido = 600, ItemPedido = 1 }, db);
        // Branch 99 was not seeded. Item 1 is missing in both calls, yet this call reports the
        // branch, which shows the branch is validated before the item.
        var filialInexistente = new AtualizarFilialEntradaNoPedidoDeVenda().Executar(new AtualizarFilialEntradaNoPedidoDeVendaInput { CodigoFilial = "99", NumeroPedido = 600, ItemPedido = 1 }, db);

        AssertErro(resultado, "Item do pedido [600 - 1] não encontrado.");
        AssertErro(filialInexistente, "Filial [99] não encontrada.");
    }

    // ---------- liberação ----------

    [Fact]
    public void Liberacao_GravarEAtualizar_MantemUmRegistroPorPedidoItemETipo()
    {
        using var db = NovoBanco();
        // ItemOid 0 means no item was given. Both calls share order, item and type, so the second
        // call must update the first row.
        var entrada = new GravarAtualizarLiberacao.Input
        {
            NumeroPedido = 600, ItemOid = 0, TipoLiberacao = TipoLiberacao.LiberaEntregasTipoDocumentoExigeLiberacao, CodigoSenhaLiberacao = "S1"
        };

        var primeira = new GravarAtualizarLiberacao().Executar(entrada, db, new TransactionContext(), new ObterDataHoraBD());
        var segunda = new GravarAtualizarLiberacao().Executar(entrada with { CodigoSenhaLiberacao = "S2" }, db, new TransactionContext(), new ObterDataHoraBD());

        AssertSucesso(primeira);
        AssertSucesso(segunda);
        // Single shows the second call updated instead of inserting, and the password "S2" from
        // that call is the one that remains.
        var liberacao = db.ControleLiberacoes.AsNoTracking().Single();
        Assert.Equal("S2", liberacao.CodigoSenhaLiberacao);
        Assert.Equal(7, liberacao.ItemOid);   // item não informado: OID indeterminado
        Assert.Equal((int)TipoLiberacao.LiberaEntregasTipoDocumentoExigeLiberacao, liberacao.TipoLiberacao);
    }

    /// <summary>
    /// Preenchido is refused as a release type. A valid type with ControleOid 50 but no Controle
    /// text yields a message naming CONTROLE.
    /// </summary>
    [Theory]
    [InlineData(TipoLiberacao.Preenchido, 0, null, "Tipo de liberação inválido.")]
    [InlineData(TipoLiberacao.LiberaEntregasTipoDocumentoExigeLiberacao, 50, null, "CONTROLE")]
    public void Liberacao_EntradaInvalida_DevolveErro(TipoLiberacao tipo, int controleOid, string controle, string mensagem)
    {
        using var db = NovoBanco();

        var resultado = new GravarAtualizarLiberacao().Executar(new GravarAtualizarLiberacao.Input
        {
            NumeroPedido = 600, TipoLiberacao = tipo, ControleOid = controleOid, Controle = controle
        }, db, new TransactionContext(), new ObterDataHoraBD());

        AssertErro(resultado, mensagem);
    }

    // ---------- custos ----------

    [Fact]
    public void CalcularCustos_SemContexto_DevolveErro()
    {
        // Called without a context, and no database is set up. The use case must answer with an
        // error result instead of throwing.
        var resultado = new CalcularCustos().Executar(new CalcularCustosInput
        {
            PrecoUnitario = 10m, CodigoProduto = "00001", EstadoFornecedor = "SP", EstadoFilial = "SP", Tpo = "NORMAL", CodigoFilial = "01"
        });

        AssertErro(resultado, "dbContext é obrigatório.");
    }

    // ---------- contas contábeis (controller; a consulta é T-SQL) ----------

    [Theory]
    [InlineData(0, null, "Plano de Contas não foi informado.")]
    [InlineData(900, null, "Nenhum filtro da conta foi informado.")]
    public async Task ContasContabeis_Get_FiltroIncompleto_DevolveBadRequest(int plano, string codigoReduzido, string mensagem)
    {
        using var db = NovoBanco();
        var controller = new ContasContabeisController(db, new TransactionContext());

        // Plan 0 fails the plan check, and plan 900 with no reduced code fails the filter check.
        // Both cases are rejected before the T-SQL query runs, so they work on SQLite.
        var resposta = await controller.Get(new BuscarContaContabilInput { PlanoDeContasOid = plano, CodigoReduzido = codigoReduzido }, new UsuarioLogado { OidUsuario = 10 });

        // Validation failures come back as BadRequest carrying an ErroSistema.
        var erro = Assert.IsType<ErroSistema>(Assert.IsType<BadRequestObjectResult>(resposta).Value);
        Assert.Contains(mensagem, erro.Mensagem);
    }

    // ---------- representantes ----------

    private static void GravarRepresentantes(EnterpriseDBContext db)
    {
        // Codes R01 and R02 start with "R" while X10 does not. ANA and MARIA share
        // "REPRESENTACOES", so each search below matches exactly two rows.
        db.Representantes.AddRange(
            new Representante { Codigo = "R01", Nome = "JOSE VENDAS", Cgc = "11111111000111", Oid = 7001 },
            new Representante { Codigo = "R02", Nome = "ANA REPRESENTACOES", Cgc = "22222222000122", Oid = 7002 },
            new Representante { Codigo = "X10", Nome = "MARIA REPRESENTACOES", Cgc = "33333333000133", Oid = 7003 });
        db.SaveChanges();
    }

    [Fact]
    public void Representante_ObterPorOid_DevolveORepresentante()
    {
        using var db = NovoBanco();
        GravarRepresentantes(db);

        // Oid 7002 maps to code R02, which the output exposes as Codrep.
        var resultado = new ObterRepresentantePorOid().Executar(7002, db);

        AssertSucesso(resultado);
        Assert.Equal("R02", resultado.Resultado.Codrep);
        Assert.Equal("22222222000122", resultado.Resultado.Cgc);
    }

    [Fact]
    public void Representante_Pesquisar_PeloCodigoEPeloNome()
    {
        using var db = NovoBanco();
        GravarRepresentantes(db);

        // The code search "R" matches R01 and R02, and the name search matches R02 and X10. The
        // expected lists are in name order (ANA before JOSE, ANA before MARIA), and the test does
        // no sorting of its own.
        var porCodigo = new PesquisarPorRepresentante().Executar(new RepresentanteInput { Codrep = "R", Nome = "" }, db);
        var porNome = new PesquisarPorRepresentante().Executar(new RepresentanteInput { Codrep = "", Nome = "REPRESENTACOES" }, db);

        AssertSucesso(porCodigo);
        Assert.Equal(new[] { "ANA REPRESENTACOES", "JOSE VENDAS" }, porCodigo.Resultado.Representantes.Select(r => r.Nome));
        Assert.Equal(new[] { "R02", "X10" }, porNome.Resultado.Representantes.Select(r => r.Codrep));
    }

    /// <summary>
    /// Oid 7 is refused by a dedicated check whose message says the Oid must differ from 7. Oid
    /// 7999 passes that check but was never seeded.
    /// </summary>
    [Theory]
    [InlineData(7, "diferente de 7")]
    [InlineData(7999, "Representante de Oid (7999) não encontrado.")]
    public void Representante_ObterPorOidInvalidoOuInexistente_DevolveErro(int oid, string mensagem)
    {
        using var db = NovoBanco();
        GravarRepresentantes(db);

        AssertErro(new ObterRepresentantePorOid().Executar(oid, db), mensagem);
    }

    [Fact]
    public void Representante_PesquisarCodigoLongo_DevolveErro()
    {
        using var db = NovoBanco();

        // "ABCDEF" has six characters, one over the five-character limit on the code filter.
        AssertErro(new PesquisarPorRepresentante().Executar(new RepresentanteInput { Codrep = "ABCDEF", Nome = "" }, db), "no máximo 5 caracteres");
    }

    // ---------- chave única e número de ordem ----------

    [Fact]
    public void NumeroOrdem_ObterNovo_ReservaOProximoNumeroNaChaveUnica()
    {
        using var db = NovoBanco();
        // The last order number in use is 41, so the next candidate is 42.
        db.Database.ExecuteSqlRaw("INSERT INTO ParametCad (NumOrd) VALUES (41)");
        // O 42 já está reservado por outro processo: vai para o 43.
        db.ChavesUnicas.Add(new ChaveUnica { Oid = 100, Descricao = "##NO##" + "42".PadLeft(10) });
        db.SaveChanges();

        // With 42 taken, the use case moves on to 43 and reserves it as "##NO##" followed by eight
        // spaces and "43". It then writes 43 back to ParametCad.
        var resultado = new ObterNovoNumeroOrdem().Executar(db, new AlterarChaveUnica());

        AssertSucesso(resultado);
        Assert.Equal(43, resultado.Resultado.NumeroOrdem);
        Assert.True(db.ChavesUnicas.AsNoTracking().Any(c => c.Descricao == "##NO##" + "43".PadLeft(10)));
        Assert.Equal(43, db.ParametrosGerais.AsNoTracking().Select(p => p.NumeroOrdem).Single());
    }

    [Theory]
    [InlineData("", "1", "Campo \"Prefixo\" em branco.")]
    [InlineData("##XX##", "1", "Prefixo \"##XX##\" é inválido.")]
    [InlineData("##PD##", " ", "Campo \"Valor\" em branco.")]
    public void ChaveUnica_Alterar_EntradaInvalida_DevolveErro(string prefixo, string valor, string mensagem)
    {
        using var db = NovoBanco();

        // An empty prefix and an unknown prefix each fail the prefix checks, and a value of a
        // single space counts as blank.
        var resultado = new AlterarChaveUnica().Executar(new AlterarChaveUnica.Input { Prefixo = prefixo, Valor = valor, EstadoObjeto = EstadoObjeto.EmCriacao }, db);

        AssertErro(resultado, mensagem);
    }

    [Fact]
    public void ChaveUnica_ExcluirChaveInexistente_NaoDizQueAtualizou()
    {
        using var db = NovoBanco();

        // Deleting a key that was never created still succeeds, but Atualizou stays false.
        var resultado = new AlterarChaveUnica().Executar(new AlterarChaveUnica.Input { Prefixo = "##PD##", Valor = "123", EstadoObjeto = EstadoObjeto.Excluido }, db);

        AssertSucesso(resultado);
        Assert.False(resultado.Resultado.Atualizou);
    }

    // ---------- coletor ----------

    // Os logs são gravados como os casos de uso os gravam, sem NumeroOperacao (identidade no banco): a situação
    // que vale é a do último log gravado.
    private static void GravarNotaNoColetor(EnterpriseDBContext db, params string[] situacoes)
    {
        // The note with order number 801 that every coletor test uses.
        db.NotasFiscaisEntradas.Add(new NotaFiscalEntrada { NumeroOrdem = 801 });
        foreach (var situacao in situacoes)
        {
            db.LogsOperacaoEntradaSaida.Add(new LogOperacaoEntradaSaida { NumeroOrdem = 801, SituacaoNota = situacao, TipoNotaFiscal = "E", FilialNotaFiscal = "01" });
            // Saving inside the loop inserts the logs one at a time in argument order. The
            // database identity therefore numbers them 1, 2 and so on, and the last argument is
            // the current situation.
            db.SaveChanges();
        }
    }

    // Sem log de cadastro (LOGOPERCAD) da nota: com ele, o novo log de operação pede um OID a GerarOid, que
    // consulta a sequence por T-SQL e para no SQLite.
    [Fact]
    public void Coletor_Estornar_NotaEnviadaAoColetor_GravaLogAguardandoConferencia()
    {
        using var db = NovoBanco();
        // Logs "1" then "A" receive operations 1 and 2, leaving "A" as the current situation,
        // which the estorno accepts.
        GravarNotaNoColetor(db, "1", "A");
        db.ComplementosNotaFiscalEntrada.Add(new ComplementoNotaFiscalEntrada { NumeroOrdem = 801, ConferenciaFinalizada = ConferenciaFinalizada.Finalizada });
        db.ConferePedidoItens.Add(new ConferePedidoItem { NumeroOrdem = 801, Item = "1", CodigoProduto = "00001", NumeroLista = 1, QuantidadeConferida = 2m });
        db.SaveChanges();

        // The estorno adds operation 3 with situation "1", resets the conference to EmAberto and
        // deletes the conferred items.
        var resultado = new EstornarColetor().Executar(new EstornarColetorInput { NumeroOrdem = 801, OidUsuario = 10, Sistema = "APP" }, db, new TransactionContext());

        AssertSucesso(resultado);
        // Ordering by NumeroOperacao descending picks the log the estorno added; the value 3
        // follows from the two seeded logs.
        var ultimo = db.LogsOperacaoEntradaSaida.AsNoTracking().OrderByDescending(l => l.NumeroOperacao).First();
        Assert.Equal((3, "1", 10, "01"), (ultimo.NumeroOperacao, ultimo.SituacaoNota, ultimo.OidUsuario, ultimo.FilialNotaFiscal));
        Assert.Equal(ConferenciaFinalizada.EmAberto, db.ComplementosNotaFiscalEntrada.AsNoTracking().Single().ConferenciaFinalizada);
        Assert.False(db.ConferePedidoItens.AsNoTracking().Any());
    }

    /// <summary>
    /// User 5 is refused, order 999 has no note, and a note whose last log is "1" cannot be
    /// reversed, unlike "A" in the test above.
    /// </summary>
    [Theory]
    [InlineData(5, 801, "A", "Usuário inválido.")]
    [InlineData(10, 999, "A", "Nota não encontrada.")]
    [InlineData(10, 801, "1", "Nota não pode ser estornada.")]
    public void Coletor_Estornar_UsuarioNotaOuSituacaoInvalidos_DevolveErro(int usuario, int numeroOrdem, string situacao, string mensagem)
    {
        using var db = NovoBanco();
        // The first log "A" is followed by the case's situation, so the second argument decides
        // the note's current state.
        GravarNotaNoColetor(db, "A", situacao);

        AssertErro(new EstornarColetor().Executar(new EstornarColetorInput { NumeroOrdem = numeroOrdem, OidUsuario = usuario, Sistema = "APP" }, db, new TransactionContext()), mensagem);
    }

    // ---------- condições de pagamento ----------

    [Theory]
    [InlineData(4, 101, "Opção deve ser 0")]
    [InlineData(0, 999, "Filial OID 999 não encontrada")]
    public void CondicoesDePagamento_Listar_EntradaInvalida_DevolveErro(int opcao, int filial, string mensagem)
    {
        using var db = NovoBanco();
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        db.SaveChanges();

        // Opção 4 is outside the accepted values, and branch 999 was never seeded while branch 101
        // was.
        AssertErro(new ListarCondicoesDePagamento().Executar(new CondicaoPagamentoInput { Opcao = opcao, FilialOID = filial }, db), mensagem);
    }

    [Fact]
    public void CondicoesDePagamento_ListarGeral_SoAsFormasUsadasNoSistemaDeVendas()
    {
        using var db = NovoBanco();
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        // DadoAdicional 60002 ties category 60001 to item 1 and is the definition that the ADITIVO
        // rows below reference through RDEFINICAO.
        db.Categorias.Add(new Models.Categoria { Oid = 60001, Nome = "FORMA DE PAGAR NO SISTEMA DE VENDAS", NomeInterno = "FORMADEPAGAR_SISTEMADEVENDAS", CategoriaPaiOid = 1 });
        db.DadoAdicionais.Add(new DadoAdicional { Oid = 60002, CategoriaOid = 60001, ItemOid = 1 });
        // Four payment forms: two plain ones, one later marked "N" (60 DIAS) and one flagged
        // Excluido.
        db.FormasDePagar.AddRange(
            new FormaDePagar { Oid = 61001, Nome = "A VISTA" },
            new FormaDePagar { Oid = 61002, Nome = "30 DIAS", TaxaPadrao = 1 },
            new FormaDePagar { Oid = 61003, Nome = "60 DIAS", TaxaPadrao = 2 },
            new FormaDePagar { Oid = 61004, Nome = "EXCLUIDA", Excluido = true });
        db.SaveChanges();
        // Geral "S" (item 1): todas, menos as marcadas "N"
        db.Database.ExecuteSqlRaw("INSERT INTO ADITIVO (OID, RITEM, RDEFINICAO, SVALOR, IDENT) VALUES (62001, 1, 60002, 'S', 62001), (62002, 61003, 60002, 'N', 62002)");

        // With the general flag "S" every form qualifies at first. 60 DIAS drops out for its "N"
        // and EXCLUIDA for its flag, leaving 30 DIAS and A VISTA.
        var resultado = new ListarCondicoesDePagamento().Executar(new CondicaoPagamentoInput { Opcao = 0, FilialOID = 101 }, db);

        AssertSucesso(resultado);
        Assert.Equal(new[] { "30 DIAS", "A VISTA" }, resultado.Resultado.FormasPagamentos.Select(f => f.Nome).OrderBy(n => n));
        // The form's TaxaPadrao is carried into the output unchanged.
        Assert.Equal(1, resultado.Resultado.FormasPagamentos.Single(f => f.Oid == 61002).TaxaPadrao);
    }

    // ---------- ordem de produção ----------

    private static void GravarPedidoComOrdemDeProducao(EnterpriseDBContext db)
    {
        // Order 700 with items 71 (P1) and 72 (P2), plus a pending production order 90 for P1,
        // which both tests reuse.
        db.Pedidos.Add(new Pedido { NumeroPedido = 700, Filial = "01", SituacaoVenda = "1", CodigoVendedor = "V1" });
        db.ItensPedidos.AddRange(
            new ItemPedido { NumeroItem = 71, NumeroPedido = 700, CodigoProduto = "P1", Quantidade = 4, CodigoCarga = "" },
            new ItemPedido { NumeroItem = 72, NumeroPedido = 700, CodigoProduto = "P2", Quantidade = 2, CodigoCarga = "" });
        db.OrdensProducao.Add(new Enterprise.Models.OrdemProducao { Id = 90, NumeroPedido = 700, OidSituacao = Enterprise.Oids.Oid.SituacaoOrdemProducao.PENDENTE, CodigoProduto = "P1" });
        db.SaveChanges();
    }

    // Os dois casos de uso gravam o histórico do pedido com GerarOid (sequência do SQL Server); no SQLite a
    // gravação falha e nada fica gravado (transação desfeita).
    [Fact]
    public void OrdemProducao_RegistrarTrocaFilialRetirada_SemSequenciaDoBanco_NaoGravaNada()
    {
        using var db = NovoBanco();
        GravarPedidoComOrdemDeProducao(db);

        // Asks to move item 71's pickup from "01" to "02". Only the error status and the absence
        // of history rows are checked, not the message.
        var resultado = new RegistrarTrocaFilialRetiradaDeItemComOrdemDeProducao()._(new RegistrarTrocaFilialRetiradaDeItemComOrdemDeProducao.Input
        {
            IdItem = 71, CodigoFilialRetiradaAnterior = "01", CodigoFilialRetiradaNova = "02", OidUsuario = 10, NomeSistema = "PDV", VersaoSistema = "1.0"
        }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Empty(db.HistoricosOrdemProducao.AsNoTracking());
    }

    [Fact]
    public void OrdemProducao_ReplicarDesdobramento_ItemNovoInexistente_DevolveErro()
    {
        using var db = NovoBanco();
        GravarPedidoComOrdemDeProducao(db);

        // Item 79 is not among the seeded items 71 and 72, so the replication fails without
        // linking anything to the production order.
        var resultado = new ReplicarDesdobramentoDoItemParaOrdemDeProducao()._(new ReplicarDesdobramentoDoItemParaOrdemDeProducao.Input
        {
            IdItemDesdobrado = 71, IdsNovosItens = new List<int> { 79 }, OidUsuario = 10
        }, db, new TransactionContext());

        AssertErro(resultado, "Item 79 nao encontrado");
        Assert.Empty(db.OrdemProducaoItensPedido.AsNoTracking());
    }

    // ---------- canais de venda ----------

    [Fact]
    public void CanalVenda_SalvarEListar()
    {
        using var db = NovoBanco();

        // Two descriptions that share "LOJA", so the filtered listing returns both.
        var loja = new SalvarCanalVenda().Executar(new SalvarCanalVendaInput { Descricao = "LOJA FISICA" }, db, new TransactionContext());
        var site = new SalvarCanalVenda().Executar(new SalvarCanalVendaInput { Descricao = "LOJA VIRTUAL" }, db, new TransactionContext());
        var lista = new ListarCanaisVenda().Executar(new ListarCanaisVendaInput { Descricao = "LOJA" }, db);

        AssertSucesso(loja);
        AssertSucesso(site);
        AssertSucesso(lista);
        // Here the expected order matches both insertion order and alphabetical order, so this
        // check does not tell which one the listing uses.
        Assert.Equal(new[] { "LOJA FISICA", "LOJA VIRTUAL" }, lista.Resultado.CanalVenda.Select(c => c.Descricao));
    }

    [Fact]
    public void CanalVenda_DescricaoRepetidaOuListarSemFiltro_DevolveErro()
    {
        using var db = NovoBanco();
        // The first save of a description succeeds; the identical second save below is rejected.
        AssertSucesso(new SalvarCanalVenda().Executar(new SalvarCanalVendaInput { Descricao = "LOJA FISICA" }, db, new TransactionContext()));

        AssertErro(new SalvarCanalVenda().Executar(new SalvarCanalVendaInput { Descricao = "LOJA FISICA" }, db, new TransactionContext()), "Já existe um registro com a descrição");
        // An input with no filter set is refused instead of listing everything.
        AssertErro(new ListarCanaisVenda().Executar(new ListarCanaisVendaInput(), db), "pelo menos um dos filtros");
    }

    // Parâmetro gravado com valor vazio: fica desligado, sem exceção.
    [Fact]
    public void ObterParametroOutput_ValorVazio_FicaDesativado()
    {
        // Only Valor is set, and no database is used.
        var parametro = new Enterprise.UseCases.Parametro.ObterParametroOutput { Valor = "" };

        // An empty value reads as off: Ativado is false and Desativado is true, and no exception
        // is thrown.
        Assert.False(parametro.Ativado());
        Assert.True(parametro.Desativado());
    }
}
