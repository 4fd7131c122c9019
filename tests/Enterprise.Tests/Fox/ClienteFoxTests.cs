/*
 * Calls the Fox entry points the way the Fox client does, in process and without passing a
 * context, so each entry opens the SQLite database that NovoBanco has just reset. Each test seeds
 * rows through a context it disposes before the call. It then reads the answer either as a cursor
 * through CursorDoCliente.Ler or by parsing the returned JSON. Several seeds are inserted in an
 * order, or with padding, that differs from what is expected, so the assertions also check the
 * sorting, filtering and trimming the entries perform.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Fox;
using Enterprise.Fox.COM.EnterpriseCOM;
using Enterprise.UseCases.Cashback;
using Enterprise.Web;
using Newtonsoft.Json.Linq;

namespace Enterprise.Tests.Fox;

/// <summary>
/// Entradas do cliente FoxPro (Enterprise.Fox.UseCases.* e EnterpriseCOM.Consumir._(json)), chamadas como o
/// FoxPro chama: no mesmo processo, banco aberto pelo próprio Enterprise (aqui o SQLite), resposta em
/// ResultadoOperacaoFox/CursorFox ou em JSON.
/// </summary>
[Collection("ambiente")]
public class ClienteFoxTests
{
    /// <summary>Banco novo, com o esquema criado; o teste grava o que o FoxPro encontraria e a entrada abre o seu próprio contexto.</summary>
    private static EnterpriseDBContext NovoBanco()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // The context gets a fixed logged-in user (user 10, company 100, filial 101), so code that
        // reads the current user through it sees known values.
        return new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 10, Nome = "TESTE", Logado = true, OidEmpresa = 100, OidFilial = 101 }));
    }

    /// <summary>
    /// Puts the error message into the failure output when the status is not SUCESSO.
    /// </summary>
    private static void AssertSucesso(ResultadoOperacaoFox resultado) =>
        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);

    // ---------- ativo fixo / CIAP ----------

    [Fact]
    public void AtivoFixo_ValidarExclusaoNotaFiscalEntrada_SemPatrimonioPermiteExcluir()
    {
        // The using block only resets the database and disposes the context at once, so the entry
        // finds no asset rows for 1234 and allows the deletion.
        using (NovoBanco()) { }

        var resultado = new Enterprise.Fox.UseCases.AtivoFixo.ValidarExclusaoNotaFiscalEntrada().Executar(1234, false);

        AssertSucesso(resultado);
        // O FoxPro lê as propriedades do objeto por late binding (IDispatch); aqui, por reflexão.
        Assert.Equal(true, resultado.Resultado.GetType().GetProperty("PermiteExclusao").GetValue(resultado.Resultado));
    }

    // ---------- custo médio ----------

    [Fact]
    public void CustoMedio_ObterListaMotivoRejeicao_DevolveCursorOrdenadoPorId()
    {
        using (var db = NovoBanco())
        {
            // Ids are inserted as 2 and then 1, so the expected order has to come from the entry's
            // sort by Id, not from insertion order.
            db.MotivosRejeicaoCustoMedio.Add(new MotivoRejeicaoCustoMedio { Id = 2, Motivo = "Custo zerado" });
            db.MotivosRejeicaoCustoMedio.Add(new MotivoRejeicaoCustoMedio { Id = 1, Motivo = "Nota sem itens" });
            db.SaveChanges();
        }

        var resultado = new Enterprise.Fox.UseCases.CustoMedio.ObterListaMotivoRejeicao().Executar(false);

        AssertSucesso(resultado);
        // Reads the named columns of every cursor row back as arrays, so rows can be compared
        // value by value.
        var linhas = CursorDoCliente.Ler(resultado, "Id", "Motivo");
        Assert.Equal(new object[] { 1, "Nota sem itens" }, linhas[0]);
        Assert.Equal(new object[] { 2, "Custo zerado" }, linhas[1]);
    }

    [Fact]
    public void CursorFox_ListaVaziaComColunas_NaoTemBlocoParaLer()
    {
        // An empty list still yields a cursor with zero records, and PegarProximoBloco returns
        // false at once, so a reading loop ends without a block.
        var cursor = CursorFox.ConverterListaParaCursorFox(new List<MotivoRejeicaoCustoMedio>(), "Id", "Motivo");

        Assert.Equal(0, cursor.NumeroRegistrosTotal);
        Assert.False(cursor.PegarProximoBloco());
    }

    // ---------- eventos NF-e ----------

    [Fact]
    public void EventoNFe_ObterEventosNFe_ListaOsEventosDaNotaComNomeDoEventoEUsuario()
    {
        using (var db = NovoBanco())
        {
            // Category Oids equal the event-type values, which is how each event gets its name;
            // user 20 supplies the user name.
            db.Categorias.Add(new Categoria { Oid = (int)TipoEventoNotaFiscalEletronica.ItemConsumoPessoal, Nome = "Item consumo pessoal" });
            db.Categorias.Add(new Categoria { Oid = (int)TipoEventoNotaFiscalEletronica.ItemImobilizado, Nome = "Item imobilizado" });
            db.Usuarios.Add(new Usuario { Oid = 20, Nome = "MARIA" });
            // Event 3 belongs to order 78 and must be left out. Event 2 has no CBS value and must
            // come back as 0.
            db.EventosNotaFiscalEletronica.Add(new EventoNotaFiscalEletronica { Id = 1, NumeroOrdem = 77, EventoOid = TipoEventoNotaFiscalEletronica.ItemConsumoPessoal, DataHoraEvento = new DateTime(2026, 1, 5), UsuarioOid = 20, ValorTotalCBS = 1.5m });
            db.EventosNotaFiscalEletronica.Add(new EventoNotaFiscalEletronica { Id = 2, NumeroOrdem = 77, EventoOid = TipoEventoNotaFiscalEletronica.ItemImobilizado, DataHoraEvento = new DateTime(2026, 1, 6), UsuarioOid = 20 });
            db.EventosNotaFiscalEletronica.Add(new EventoNotaFiscalEletronica { Id = 3, NumeroOrdem = 78, EventoOid = TipoEventoNotaFiscalEletronica.ItemImobilizado, DataHoraEvento = new DateTime(2026, 1, 7), UsuarioOid = 20 });
            db.SaveChanges();
        }

        var resultado = new Enterprise.Fox.UseCases.EventoNFe.ObterEventosNFe().Executar(77, DBNull.Value, false);

        AssertSucesso(resultado);
        var linhas = CursorDoCliente.Ler(resultado, "EventoId", "Evento", "Usuario", "ValorCBS");
        Assert.Equal(new object[] { 1, "Item consumo pessoal", "MARIA", 1.5m }, linhas[0]);
        Assert.Equal(new object[] { 2, "Item imobilizado", "MARIA", 0m }, linhas[1]);
    }

    // ---------- montagem de móveis ----------

    [Fact]
    public void MontagemMoveis_ObterMontadoras_SoAsTransportadorasQueFazemMontagem()
    {
        using (var db = NovoBanco())
        {
            // "002 " and "MONTA JA  " carry trailing spaces that the result must not keep. Carrier
            // 003 does no assembly and is filtered out. Rows come back by code: ordering by name
            // would put "MONTA JA" first, which the expected order rules out.
            db.Transportadoras.Add(new Transportadora { CodigoTran = "002 ", Nome = "MONTA JA  ", FazMontagem = true });
            db.Transportadoras.Add(new Transportadora { CodigoTran = "001", Nome = "MONTADORA SUL", FazMontagem = true });
            db.Transportadoras.Add(new Transportadora { CodigoTran = "003", Nome = "SO FRETE", FazMontagem = false });
            db.SaveChanges();
        }

        var resultado = new Enterprise.Fox.UseCases.MontagemMoveis.ObterMontadoras().Executar(false);

        AssertSucesso(resultado);
        var linhas = CursorDoCliente.Ler(resultado, "Codigo", "Nome");
        Assert.Equal(new[] { "001|MONTADORA SUL", "002|MONTA JA" }, linhas.Select(l => $"{l[0]}|{l[1]}"));
    }

    // ---------- mix de produtos / preço / ofertas / estoque / cashback / vendedores ----------

    [Fact]
    public void Cashback_ObterSaldoCashbackCliente_SomaOsSaldosEmJson()
    {
        using (var db = NovoBanco())
        {
            db.Pessoas.Add(new Pessoa { Oid = 500, Nome = "CLIENTE", Identificador = "52998224725" });
            db.SaveChanges();
            // The inclusion adds 50 with a validity ten days ahead and the update adds −20, so the
            // balance in the JSON must be 30.
            new AtualizarCadastrarCashback().Executar(new AtualizarCadastrarCashbackInput
            { OidCliente = 500, Operacao = Operacao.INCLUSAO, OidUsuario = 10, Valor = 50m, Validade = DateTime.Today.AddDays(10) }, db, new TransactionContext());
            new AtualizarCadastrarCashback().Executar(new AtualizarCadastrarCashbackInput
            { OidCliente = 500, Operacao = Operacao.ATUALIZACAO, OidUsuario = 10, Valor = -20m }, db, new TransactionContext());
        }

        var json = JObject.Parse(new Enterprise.Fox.UseCases.Cashback.ObterSaldoCashbackCliente().Executar(500, true, false));

        // Status comes back as a number in the JSON, so both sides are compared as int.
        Assert.Equal((int)StatusOperacao.SUCESSO, (int)json["Status"]);
        Assert.Equal(30m, (decimal)json["Resultado"]);
    }

    [Fact]
    public void MixProdutos_BuscarDadosMixProdutosFilial_SemFiltroDevolveErroDeValidacao()
    {
        using (NovoBanco()) { }
        object produtos = "";

        // An empty product filter with the other filters zero or DBNull trips the "at least one
        // filter" rule.
        var resultado = new Enterprise.Fox.UseCases.Produto.BuscarDadosMixProdutosFilial().Executar(ref produtos, 0, DBNull.Value, false);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("Informe ao menos um filtro.", resultado.Erro.Mensagem);
    }

    [Fact]
    public void MixProdutos_GerarListaMixProdutosFiliais_ProdutoSemFornecedorForaDoMixEntraNaLista()
    {
        using (var db = NovoBanco())
        {
            // Product 00001 has no supplier and no mix row. The expected description comes from
            // ProdutoComplemento and the filial name from Filiais, so the entry reads both tables.
            db.Produtos.Add(new Produto { Codigo = "00001", Referencia = "REF1" });
            db.ProdutosComplemento.Add(new ProdutoComplemento { CodigoProduto = "00001", DescricaoLonga = "TINTA ACRILICA 18L" });
            db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
            db.SaveChanges();
        }
        // The product and the filial each go in as a single code inside an object passed by ref.
        object produtos = "00001";
        object filiais = "01";

        var resultado = new Enterprise.Fox.UseCases.Produto.GerarListaMixProdutosFiliais().Executar(ref produtos, ref filiais, false);

        AssertSucesso(resultado);
        Assert.Equal(new object[] { "00001", "TINTA ACRILICA 18L", "01", "MATRIZ" }, Assert.Single(CursorDoCliente.Ler(resultado, "Codigo", "Descricao", "Filial", "NomeFilial")));
    }

    // ---------- classificação tributária, CBS/IBS, códigos NBS ----------

    [Fact]
    public void ClassificacaoTributaria_Listar_FiltraPeloCstEDevolveCursor()
    {
        using (var db = NovoBanco())
        {
            // The "000" row must be excluded by the CST filter "200". The codes are sorted before
            // comparing because the row order is not asserted.
            db.ClassificacoesTributarias.Add(new ClassificacaoTributaria { Codigo = "000001", CodigoSituacaoTributaria = "000", Nome = "Tributação integral", IndicadorDeGTribRegular = true });
            db.ClassificacoesTributarias.Add(new ClassificacaoTributaria { Codigo = "200001", CodigoSituacaoTributaria = "200", Nome = "Alíquota reduzida" });
            db.ClassificacoesTributarias.Add(new ClassificacaoTributaria { Codigo = "200002", CodigoSituacaoTributaria = "200", Nome = "Alíquota reduzida 60%" });
            db.SaveChanges();
        }

        var resultado = new Enterprise.Fox.UseCases.ClassificacaoTributaria.ListarClassificacaoTributaria().Executar(null, "200");

        AssertSucesso(resultado);
        var linhas = CursorDoCliente.Ler(resultado, "CodigoClassificacaoTributaria", "CodigoSituacaoTributaria", "Nome");
        Assert.Equal(new[] { "200001", "200002" }, linhas.Select(l => (string)l[0]).OrderBy(c => c));
    }

    [Theory]
    [InlineData("{ \"metodo\": \"ObterTributacaoCBSIBSPorOperacao\", \"parametros\": { \"SiglaUF\": \"SP\", \"OidCidade\": 0 } }", "Informe o número do TpO ou o código da classificação tributária.")]
    [InlineData("{ \"metodo\": \"MetodoQueNaoExiste\", \"parametros\": { } }", "Método 'MetodoQueNaoExiste' não suportado.")]
    public void COM_Consumir_EntradaJsonInvalidaDevolveErroEmJson(string entrada, string mensagem)
    {
        using (NovoBanco()) { }

        // Consumir._ takes JSON naming a method and its parameters and answers in JSON. A known
        // method given neither a TpO nor a classification code fails its validation, and an
        // unknown method name is reported as not supported.
        var json = JObject.Parse(new Consumir()._(entrada));

        Assert.Equal((int)StatusOperacao.ERRO, (int)json["Status"]);
        Assert.Contains(mensagem, (string)json["Erro"]["Mensagem"]);
    }

    // ---------- logística e o resto (expedição, anexos) ----------

    [Theory]
    [InlineData("", "JOAO", "Informe pelo menos uma nota fiscal.")]
    [InlineData("101,102", " ", "O usuário não foi informado.")]
    public void Expedicao_RegistrarRotaEntrega_ValidaNotasEUsuarioAntesDoSql(string numerosOrdem, string usuario, string mensagem)
    {
        using (NovoBanco()) { }

        // Order numbers come as one comma-separated string. An empty string fails first, and a
        // user made only of spaces fails once notes are present, both before any SQL runs.
        var resultado = new Enterprise.Fox.UseCases.Expedicao.RegistrarRotaEntrega().Executar(10, usuario, numerosOrdem, false, false);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Fact]
    public void Anexo_AtualizarCampoEntidadeOid_PassaOsAnexosParaANovaEntidade()
    {
        using (var db = NovoBanco())
        {
            // Anexos 1 and 2 belong to entity 900 and anexo 3 to entity 901, so moving 900 to 950
            // must change only the first two.
            db.Anexos.Add(new Anexo { Oid = 1, EntidadeOid = 900, ItemOid = 11, Data = DateTime.Today });
            db.Anexos.Add(new Anexo { Oid = 2, EntidadeOid = 900, ItemOid = 12, Data = DateTime.Today });
            db.Anexos.Add(new Anexo { Oid = 3, EntidadeOid = 901, ItemOid = 13, Data = DateTime.Today });
            db.SaveChanges();
        }

        var json = JObject.Parse(new Enterprise.Fox.UseCases.Anexo.AtualizarCampoEntidadeOid().Executar(900, 950));

        Assert.Equal((int)StatusOperacao.SUCESSO, (int)json["Status"]);
        // A new context reads the saved values, ordered by Oid to line up with the expected array.
        using var depois = new ObterDBContext().Obter();
        Assert.Equal(new[] { 950, 950, 901 }, depois.Anexos.OrderBy(a => a.Oid).Select(a => a.EntidadeOid).ToArray());
    }
}
