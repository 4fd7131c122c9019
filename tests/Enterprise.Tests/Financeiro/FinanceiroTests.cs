/*
 * Runs the financial use cases directly against a fresh SQLite database in each test. They cover
 * payable and receivable lookups and searches, source documents, settlement validation, borderô
 * SQL building, category and document-type queries, the boleto webhook, certificate validity,
 * average-cost rejections, and PIX and NeoCredit errors. NovoBanco resets the database and returns
 * a context. ContaPagar and ContaReceber place an account on a given branch, and Usuario is
 * authorised for FILIAL only, so rows on OUTRA_FILIAL exercise the branch filter. Rows the model
 * has no class for are inserted with SQL. Tests that set environment variables clear them in
 * finally.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Boleto;
using Enterprise.UseCases.Bordero;
using Enterprise.UseCases.Categoria;
using Enterprise.UseCases.CertificadoItau;
using Enterprise.UseCases.CustoMedio;
using Enterprise.UseCases.Financeiro.Comum;
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Pagar;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.UseCases.Filial;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Financeiro;

/// <summary>
/// Contas a pagar/receber, tesouraria, boletos, NeoCredit e custo médio (parte 8): casos de uso como os
/// controllers e o cliente os chamam, sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class FinanceiroTests
{
    /// <summary>
    /// OUTRA_FILIAL is left out of the logged user's authorised branches, so accounts placed on it
    /// must not appear in searches.
    /// </summary>
    private const int EMPRESA = 40, FILIAL = 50, OUTRA_FILIAL = 60;

    // Banco novo com a conexão aberta e sem checagem de chaves estrangeiras: os testes gravam só as linhas
    // de que cada caso de uso precisa (sem pessoas, TPOs e moedas referenciadas).
    internal static EnterpriseDBContext NovoBanco()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        return Pessoas.DadosDeReferencia.NovoContexto();
    }

    /// <summary>
    /// A logged user with one authorised branch, FILIAL of EMPRESA. Tests that need a user without
    /// branches build their own UsuarioLogado.
    /// </summary>
    private static UsuarioLogado Usuario() => new()
    {
        OidUsuario = 10, Nome = "teste", OidEmpresa = EMPRESA, OidFilial = FILIAL, Logado = true,
        FiliaisAutorizadas = new List<FilialAutorizadaOutput> { new() { Oid = FILIAL, EmpresaOid = EMPRESA, Codigo = "01", Nome = "Filial 01" } }
    };

    /// <summary>
    /// The branch goes into DestinatarioOid. Codigo is what the lookup later returns as Numero, as
    /// ContasAPagar_ConsultarPorOid_DevolveAConta shows for "000123".
    /// </summary>
    private static ContaAPagar ContaPagar(int oid, string numero, decimal valor, int filial, int documento = 900) => new()
    {
        Oid = oid, Codigo = numero, Nome = "Conta " + numero, ValorNaMoeda1 = valor, Emissao = new DateTime(2024, 3, 1),
        Vencimento = new DateTime(2024, 4, 1), Chegada = new DateTime(2024, 3, 2), DestinatarioOid = filial,
        DocumentoDeOrigemAPagarOid = documento, SituacaoPrevisao = Enterprise.SituacaoPrevisao.Previsto, SituacaoProtesto = Enterprise.SituacaoProtesto.NaoProtestado, CreditoAcumulado = 0
    };

    /// <summary>
    /// The branch goes into EmitenteOid. The default document 910 differs from the payable default
    /// 900, so a test can keep the two sides on separate documents.
    /// </summary>
    private static ContaAReceber ContaReceber(int oid, string numero, decimal valor, int filial, int documento = 910) => new()
    {
        Oid = oid, Codigo = numero, Nome = "Conta " + numero, ValorNaMoeda1 = valor, Emissao = new DateTime(2024, 3, 1),
        Vencimento = new DateTime(2024, 4, 1), EmitenteOid = filial, DocumentoDeOrigemAReceberOid = documento, CreditoAcumulado = 0,
        SituacaoPrevisao = Enterprise.SituacaoPrevisao.Previsto, SituacaoProtesto = Enterprise.SituacaoProtesto.NaoProtestado
    };

    // Documento de origem (nota/fatura) de onde saem as contas, gravado direto nas tabelas (o modelo não define a classe
    // do documento): destinatário e emitente na filial autorizada (a pagar filtra pelo destinatário, a receber pelo emitente).
    private static void GravarDocumento(EnterpriseDBContext db, int oid) => db.Database.ExecuteSql(
        $@"INSERT INTO ITEM (OID, NOME, CODIGO, EXCLUIDO) VALUES ({oid}, {"Nota " + oid}, {"NF-" + oid}, 0);
           INSERT INTO DocDeOrigem (OID, rSituacao, rRepresentante, rFornecedor, rFormaDePagar, rTpo, rMoeda2, rMoeda1, rDestinatario, rEmitente, rTipo,
                                    rCliente, rEndereco, Emissao, StatusEmissao, ValorDeducao, TwIdFonteReceita)
           VALUES ({oid}, 0, 0, 0, 0, 0, 0, 0, {FILIAL}, {FILIAL}, 0, 0, 0, '2024-03-01', 0, '0', 0);");

    // ---------- contas a pagar / receber ----------

    [Fact]
    public void ContasAPagar_ConsultarPorOid_DevolveAConta()
    {
        using var db = NovoBanco();
        db.ContasAPagar.Add(ContaPagar(101, "000123", 150.5M, FILIAL));
        db.SaveChanges();

        // Both of the null arguments and the user are passed the way the controller call passes
        // them. The account is on FILIAL, which the user may see.
        var resultado = new BuscarContaAPagar().Executar(new BuscarContaAPagarInput { Oid = 101 }, null, null, Usuario(), db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        var conta = Assert.Single(resultado.Resultado.ContasAPagar);
        Assert.Equal("000123", conta.Numero);
        Assert.Equal(150.5M, conta.Valor);
        Assert.Equal(900, conta.DocumentoDeOrigemAPagarOid);
    }

    [Fact]
    public void ContasAReceber_ConsultarPorOid_DevolveAConta()
    {
        using var db = NovoBanco();
        db.ContasAReceber.Add(ContaReceber(201, "R-77", 80M, FILIAL));
        db.SaveChanges();

        var resultado = new BuscarContaAReceber().Executar(new BuscarContaAReceberInput { Oid = 201 }, null, null, Usuario(), db);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        Assert.Equal("R-77", Assert.Single(resultado.Resultado.ContasAReceber).Numero);
    }

    [Fact]
    public void ContasAPagar_ListarParaPesquisa_SoDasFiliaisAutorizadas()
    {
        using var db = NovoBanco();
        // Two accounts are on FILIAL and one is on OUTRA_FILIAL. RowsCount 2 shows that the
        // paginated search drops the third.
        db.ContasAPagar.AddRange(ContaPagar(101, "000001", 10M, FILIAL), ContaPagar(102, "000002", 20M, FILIAL), ContaPagar(103, "000003", 30M, OUTRA_FILIAL));
        db.SaveChanges();

        var resultado = new ListarContasAPagarParaPesquisa(new AutorizacaoUsuarioServices(Usuario()))
            .ExecutarPaginado(new ListarContasAPagarParaPesquisaInput(), db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.Equal(2, resultado.Resultado.RowsCount);
        Assert.Equal(new[] { 101, 102 }, resultado.Resultado.Entities.Select(x => x.Oid).OrderBy(x => x));
    }

    [Fact]
    public void ContasAReceber_ListarParaPesquisa_FiltraPeloNumero()
    {
        using var db = NovoBanco();
        db.ContasAReceber.AddRange(ContaReceber(201, "ABC-1", 10M, FILIAL), ContaReceber(202, "XYZ-2", 20M, FILIAL));
        db.SaveChanges();

        // "XYZ" selects only "XYZ-2", so the number filter matches on part of the number.
        var resultado = new ListarContasAReceberParaPesquisa(new AutorizacaoUsuarioServices(Usuario()))
            .Executar(new ListarContasAReceberParaPesquisaInput { Numero = "XYZ" }, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.Equal(202, Assert.Single(resultado.Resultado).Oid);
    }

    [Fact]
    public void DocumentosDeOrigem_BuscarDocumentoEListarSuasContas()
    {
        using var db = NovoBanco();
        // A lista de contas do documento junta a situação e a moeda (navegações obrigatórias).
        db.Categorias.Add(new Models.Categoria { Oid = 3010, Nome = "ABERTO", CategoriaPaiOid = 1 });
        db.Moedas.Add(new Moeda { Oid = 3020, Nome = "REAL" });
        var contas1 = new[] { ContaPagar(101, "000001", 10M, FILIAL, documento: 900), ContaPagar(102, "000002", 20M, FILIAL, documento: 900) };
        foreach (var c in contas1) { c.SituacaoOid = 3010; c.Moeda1Oid = 3020; }
        GravarDocumento(db, 900);
        db.ContasAPagar.AddRange(contas1);
        db.SaveChanges();

        var documento = new BuscarDocumentoDeOrigemPagar().Executar(new BuscarDocumentoDeOrigemPagarInput { Oid = 900 }, null, null, Usuario(), db);
        // The same document oid is listed for the payable side, selected by
        // ClassesMasterEn.ContaAPagar.
        var contas = new BuscarListaDocumentosDoDocumentoDeOrigem().Executar(900, ClassesMasterEn.ContaAPagar, Usuario(), db);

        Assert.Equal(StatusOperacao.SUCESSO, documento.Status);
        Assert.Equal("NF-900", Assert.Single(documento.Resultado.DocumentoDeOrigemPagar).Numero);
        Assert.Equal(StatusOperacao.SUCESSO, contas.Status);
        // DocumentoOid in this list holds the oids of the accounts, 101 and 102, not the document
        // oid.
        Assert.Equal(new[] { 101, 102 }, contas.Resultado.Contas.Select(x => x.DocumentoOid).OrderBy(x => x));
    }

    [Fact]
    public void DocumentosDeOrigem_CadaLadoSoDevolveOsSeus()
    {
        using var db = NovoBanco();
        // Documents 900 and 910 get identical rows. The only thing that tells them apart is which
        // kind of account references each one.
        GravarDocumento(db, 900);
        GravarDocumento(db, 910);
        db.ContasAPagar.Add(ContaPagar(101, "000001", 10M, FILIAL, documento: 900));
        db.ContasAReceber.Add(ContaReceber(201, "R-1", 10M, FILIAL, documento: 910));
        db.SaveChanges();

        var receber = new BuscarDocumentoDeOrigemReceber().Executar(new BuscarDocumentoDeOrigemReceberInput { Oid = 910 }, null, null, Usuario(), db);
        // Asks the receivable side for document 900, which only a payable account references; an
        // error is expected.
        var receberDoPagar = new BuscarDocumentoDeOrigemReceber().Executar(new BuscarDocumentoDeOrigemReceberInput { Oid = 900 }, null, null, Usuario(), db);
        var pagarDoReceber = new BuscarDocumentoDeOrigemPagar().Executar(new BuscarDocumentoDeOrigemPagarInput { Oid = 910 }, null, null, Usuario(), db);

        Assert.True(receber.Status == StatusOperacao.SUCESSO, receber.Erro?.Mensagem);
        Assert.Equal("NF-910", Assert.Single(receber.Resultado.DocumentoDeOrigemReceber).Numero);
        Assert.Contains("Documento de Origem a Receber [900] não encontrado", receberDoPagar.Erro.Mensagem);
        // The two messages differ in gender ("encontrado" and "encontrada"), and Contains must
        // match each exactly.
        Assert.Contains("Documento de Origem a Pagar [910] não encontrada", pagarDoReceber.Erro.Mensagem);
    }

    // Documento a pagar com duas linhas de detalhe e a nota de entrada de um item (2 x 10,00 com IPI de 1,00): o total
    // dos itens é o do item, contado uma vez, e não o valor contábil da nota repetido a cada linha de detalhe.
    [Fact]
    public void DocumentosDeOrigem_DetalhesDaNotaDeEntrada_TotalDosItensUmaVez()
    {
        using var db = NovoBanco();
        GravarDocumento(db, 900);
        // Marks item 900 with CID 142 and adds the classification row. It also adds unit 920,
        // which both detail lines reference through UnidadeOid.
        db.Database.ExecuteSql($@"UPDATE ITEM SET CID = 142 WHERE OID = 900;
           INSERT INTO ITEM (OID, NOME, CODIGO, EXCLUIDO) VALUES (920, 'UNIDADE', 'UN', 0);
           INSERT INTO UNIDADE (OID, SIMBOLO) VALUES (920, 'UN');
           INSERT INTO CLASSIFICACAO (OID, RITEM, RCATEGORIA) VALUES (930, 900, 26785);");
        // Two detail lines for the same product on one document. A join from each line to the note
        // would produce the note's values twice.
        db.DetalhesDeNota.AddRange(
            new DetalheDeNota { Oid = 901, DocumentoDeOrigemOid = 900, UnidadeOid = 920, Descricao = "TINTA", Quantidade = 1m, ValorUnitario = 10m },
            new DetalheDeNota { Oid = 902, DocumentoDeOrigemOid = 900, UnidadeOid = 920, Descricao = "TINTA", Quantidade = 1m, ValorUnitario = 10m });
        // ValorContabil 100 is different from the item total on purpose, so adding it up by
        // mistake shows in the result.
        db.NotasFiscaisEntradas.Add(new NotaFiscalEntrada { NumeroOrdem = 9001, NumeroNota = "123", Serie = "1", CodigoFilial = "01", TPO = "1.1", IntegracaoEstoque = "1", DocumentoDeOrigemOid = 900, ValorContabil = 100m });
        // One item: 2 × 10,00 = 20,00, plus IPI 1,00, gives 21,00. Counting it once per detail
        // line would give 42, and using ValorContabil would give 100 or 200.
        db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 9001, Item = "1", NumeroNota = "123", Serie = "1", CodigoFilial = "01", DigitoVerificador = "0", CodigoProduto = "00001", Unidade = "UN", Quantidade = 2m, Preco = 10m, ValorIpi = 1m });
        db.SaveChanges();

        var resultado = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem().Executar(900, ClassesMasterEn.DocumentoOrigemPagar, Usuario(), db);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        Assert.Equal(21m, resultado.Resultado.TotalDosItens);
    }

    [Theory]
    [InlineData("pagar")]
    [InlineData("receber")]
    public void Contas_ConsultarOidDesconhecido_DevolveE000D(string tipo)
    {
        using var db = NovoBanco();

        // Oid 999 was never inserted on either side.
        var erro = tipo == "pagar"
            ? new BuscarContaAPagar().Executar(new BuscarContaAPagarInput { Oid = 999 }, null, null, Usuario(), db).Erro
            : new BuscarContaAReceber().Executar(new BuscarContaAReceberInput { Oid = 999 }, null, null, Usuario(), db).Erro;

        // The not-found case uses code E000D, and the message repeats the oid in brackets.
        Assert.True(erro.CodigoErro == "E000D", erro.Mensagem);
        Assert.Contains("[999]", erro.Mensagem);
    }

    [Fact]
    public void ListarParaPesquisa_UsuarioSemFiliais_DevolveErro()
    {
        using var db = NovoBanco();

        // A user with only OidUsuario has no FiliaisAutorizadas, so the search returns an error
        // instead of an empty list.
        var resultado = new ListarContasAPagarParaPesquisa(new AutorizacaoUsuarioServices(new UsuarioLogado { OidUsuario = 10 }))
            .ExecutarPaginado(new ListarContasAPagarParaPesquisaInput(), db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("filial autorizada", resultado.Erro.Mensagem);
    }

    // ---------- baixa e sua validação ----------

    // A moeda padrão vem do parâmetro MOEDA1 (consulta T-SQL aos parâmetros); aqui ela já vem definida,
    // como depois da primeira leitura, para a validação da baixa rodar no SQLite.
    private sealed class BaixaPagarComMoeda : BaixarContaPagar { public BaixaPagarComMoeda() { _MoedaOidPadrao = 1001; } }
    /// <summary>
    /// Sets the protected _MoedaOidPadrao in the constructor, before Executar runs.
    /// </summary>
    private sealed class BaixaReceberComMoeda : BaixarContaReceber { public BaixaReceberComMoeda() { _MoedaOidPadrao = 1001; } }

    [Theory]
    [InlineData("pagar", false, "Usuário logado não informado.")]
    [InlineData("pagar", true, "Contas da baixa [Pagar] não informada.")]
    [InlineData("receber", true, "Contas da baixa [Receber] não informada.")]
    public void Baixa_DadosIncompletos_DevolveErroDeValidacao(string tipo, bool comUsuario, string mensagem)
    {
        using var db = NovoBanco();
        // Contas and DocumentosFatoFinanceiro are empty lists, not null. The user is the only
        // field that varies.
        var dados = new BaixaInput
        {
            Tipo = tipo == "pagar" ? ClassesMasterEn.ContaAPagar : ClassesMasterEn.ContaAReceber,
            Usuario = comUsuario ? Usuario() : null,
            DataPagamento = DateTime.Today,
            Contas = new List<ContasBaixaInput>(),
            DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput>()
        };

        var erro = tipo == "pagar"
            ? new BaixaPagarComMoeda().Executar(dados, db, new TransactionContext()).Erro
            : new BaixaReceberComMoeda().Executar(dados, db, new TransactionContext()).Erro;

        // Both incomplete-data errors use E000A. Without a user, the user error is the one
        // reported, even though the account list is also empty. With a user, the message names the
        // side (Pagar or Receber).
        Assert.True(erro.CodigoErro == "E000A", erro.Mensagem);
        Assert.Contains(mensagem, erro.Mensagem);
    }

    [Fact]
    public void Baixa_TipoDeDocumentoInexistente_DevolveErro()
    {
        using var db = NovoBanco();
        // Account 101 and type 3002 do not exist in the empty database. The expected message is
        // about the document type.
        var dados = new BaixaInput
        {
            Tipo = ClassesMasterEn.ContaAPagar, Usuario = Usuario(), DataPagamento = DateTime.Today,
            Contas = new List<ContasBaixaInput> { new() { ContaOid = 101, Valor = 100M } },
            DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput> { new() { Valor = 90M, Data = DateTime.Today, TipoDocumentoOid = 3002, ContaCaixaOid = 3001 } }
        };

        var erro = new BaixaPagarComMoeda().Executar(dados, db, new TransactionContext()).Erro;

        // The message starts with [1], with a single fato-financeiro line in the list.
        Assert.Contains("[1] Tipo Documento FatoFinanceiro [3002] inválido.", erro.Mensagem);
    }

    // ---------- borderôs ----------

    [Fact]
    public void Borderos_AReceber_MontaSelectComNumeroEPendentes()
    {
        // _MontarSelect only writes SQL into the builder. It needs no database or authorisation
        // service, so the constructor receives null. The third argument is false.
        var sql = new SqlTextBuilder();
        new ListarBorderosAReceber(null)._MontarSelect(new ListarBorderosAReceberInput { Numero = 12, ConsiderarPendentes = false }, sql, false);

        var texto = sql.ToString();
        Assert.Contains("FROM BORDEROARECEBER_R B", texto);
        // ConsiderarPendentes = false adds the NOT EXISTS on UTILIZACAO to the query.
        Assert.Contains("NOT EXISTS(SELECT 1 FROM UTILIZACAO", texto);
        Assert.Contains("ORDER BY B.NOME DESC", texto);
    }

    [Fact]
    public void Borderos_NumeroEFaixaJuntos_DevolveErro()
    {
        using var db = NovoBanco();

        // Numero together with NumeroInicial and NumeroFinal is refused with an error instead of a
        // query.
        var resultado = new ListarBorderosAReceber(new AutorizacaoUsuarioServices(Usuario()))
            .Executar(new ListarBorderosAReceberInput { Numero = 5, NumeroInicial = 1, NumeroFinal = 9 }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("não podem ser informados juntos", resultado.Erro.Mensagem);
    }

    // ---------- caixas, contas bancárias e consultas financeiras ----------

    [Theory]
    [InlineData(0, 0, "Oid do Usuário deve ser maior do que 0")]
    [InlineData(10, 5, "Tipo deve ser 0, 1 ou 2")]
    public void CaixasBancarias_FiltroInvalido_DevolveErro(int usuario, double tipo, string mensagem)
    {
        using var db = NovoBanco();

        // Each row breaks one field: user oid 0 in the first, Tipo 5, outside 0 to 2, in the
        // second. Tipo is a double.
        var resultado = new Enterprise.UseCases.CaixaBancaria.ListarCaixasBancarias()
            .Executar(new Enterprise.UseCases.CaixaBancaria.ListarCaixasBancariasInput { oidUsuario = usuario, Tipo = tipo }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Fact]
    public void ConsultasFinanceiras_TiposDeCobranca_ListaOsFilhosDaCategoria()
    {
        using var db = NovoBanco();
        // Parent 2481 has three children, and one of them is marked excluded.
        db.Categorias.AddRange(
            new Models.Categoria { Oid = 2481, Nome = "TIPOS DE COBRANCA", CategoriaPaiOid = 1 },
            new Models.Categoria { Oid = 3001, Nome = "CARTEIRA", CategoriaPaiOid = 2481 },
            new Models.Categoria { Oid = 3002, Nome = "BANCO", CategoriaPaiOid = 2481 },
            new Models.Categoria { Oid = 3003, Nome = "EXCLUIDA", CategoriaPaiOid = 2481, Excluido = true });
        db.SaveChanges();

        var resultado = new ListarCategoriasDescendentes()
            .Executar(new ListarCategoriasDescendentesInput { CategoriaSuperiorOid = new[] { 2481 }, ConsiderarApenasPrimeiroNivel = true }, db);
        var categoria = new ObterCategoriaPorOid().Executar(3002, db);

        // Only first-level children that are not excluded come back, ordered by name. BANCO comes
        // first although it was inserted after CARTEIRA.
        Assert.Equal(new[] { "BANCO", "CARTEIRA" }, resultado.Resultado.Select(x => x.Nome));
        Assert.Equal("BANCO", categoria.Resultado.Nome);
        // Looking up the excluded category by oid returns ERRO, not the row.
        Assert.Equal(StatusOperacao.ERRO, new ObterCategoriaPorOid().Executar(3003, db).Status);
    }

    [Fact]
    public void TiposDeDocumento_APrazo_NaoListaAdministradoraDeCartoesExcluida()
    {
        using var db = NovoBanco();
        Pessoas.DadosDeReferencia.CriarPessoaFisica(db, 5001, "CARTOES ATIVA", "");
        Pessoas.DadosDeReferencia.CriarPessoaFisica(db, 5002, "CARTOES EXCLUIDA", "");
        // The exclusion is set on the tracked entity and saved together with the classifications
        // below.
        db.Pessoas.Single(x => x.Oid == 5002).Excluido = true;
        db.AddRange(
            new Classificacao { Oid = 6001, ItemOid = 5001, CategoriaOid = Oids.Oid.Categoria.ADMINISTRADORA_CARTOES },
            new Classificacao { Oid = 6002, ItemOid = 5002, CategoriaOid = Oids.Oid.Categoria.ADMINISTRADORA_CARTOES });
        db.SaveChanges();
        // Aditivo 19751 (máximo de parcelas a prazo); IDENT é gerado pelo banco (identidade no SQL Server): a linha entra por SQL.
        db.Database.ExecuteSqlRaw("INSERT INTO ADITIVO (OID, RITEM, RDEFINICAO, NVALOR, IDENT) VALUES (7001, 5001, 19751, 12, 7001), (7002, 5002, 19751, 12, 7002)");

        // Both card administrators have the same classification and additive; only the exclusion
        // differs, and only 5001 is expected.
        var resultado = new Enterprise.UseCases.TipoDocumento.ListarTiposDocumentos().Executar(2, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.Equal(new[] { 5001 }, resultado.Resultado.TiposDocumentos.Select(x => x.Oid));
    }

    // ---------- boletos ----------

    [Fact]
    public void PlugBoleto_WebhookDeBoletoJaLiquidado_RespondeSucessoSemRefazer()
    {
        using var db = NovoBanco();
        // A control row for ID-1 already has the LIQUIDADO_INTEGRACAO status.
        db.ControlesLiquidacoesBoletosTecnoSpeed.Add(new ControleLiquidacaoBoletoTecnoSpeed
        {
            IdIntegracao = "ID-1", Status = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString(), Data = DateTime.Today, DataStatus = DateTime.Today, Cliente = "C", CodigoBanco = "341", Observacao = "", ValorBoleto = 10M, JSON = "{}"
        });
        db.SaveChanges();

        var entrada = new BoletoLiquidadoSimplificadoInput
        {
            TipoWH = "notifica_liquidou",
            Titulo = new BoletoLiquidadoSimplificadoInput.TituloInfo { Idintegracao = "ID-1", Situacao = "LIQUIDADO" }
        };
        // The webhook for the same IdIntegracao must report success.
        var resultado = new LiquidarBoletoIntegracaoTecnoSpeed().Executar(entrada, "token-qualquer", db, new TransactionContext());

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.True(resultado.Resultado);
        // The row count stays at one, so the already-settled boleto gets no new control row.
        Assert.Equal(1, db.ControlesLiquidacoesBoletosTecnoSpeed.Count());
    }

    [Fact]
    public void Certificado_ParDeCertificadoEChave_DevolveAValidade()
    {
        var pasta = Directory.CreateTempSubdirectory("cert-itau").FullName;
        using var rsa = RSA.Create(2048);
        var pedido = new CertificateRequest("CN=teste", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // A self-signed certificate, valid from yesterday to 30 days from now. The remaining days
        // allow for how the use case rounds the time left, so 28 to 30 is accepted.
        using var cert = pedido.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        File.WriteAllText(Path.Combine(pasta, "itau.crt"), cert.ExportCertificatePem());
        File.WriteAllText(Path.Combine(pasta, "itau.key"), rsa.ExportPkcs8PrivateKeyPem());
        // The use case locates the certificate and key through these three variables: the folder
        // and the two file names.
        Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_PATH", pasta);
        Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_CRT", "itau.crt");
        Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_KEY", "itau.key");
        try
        {
            var resultado = new ObterValidadeCertificado().Executar();

            Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
            Assert.True(resultado.Resultado.CertificadoValido);
            Assert.InRange(resultado.Resultado.DiasRestantes, 28, 30);
        }
        finally
        {
            Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_PATH", null);
            Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_CRT", null);
            Environment.SetEnvironmentVariable("CERTIFICADO_ITAU_KEY", null);
        }
    }

    // ---------- custo médio ----------

    private static RejeicaoCustoOnline Rejeicao(int numeroOrdem, int motivo) => new()
    {
        NumeroOrdem = numeroOrdem, CodigoMotivo = motivo, Item = "001", Tipo = "E", Situacao = SituacaoRejeicaoCustoOnline.AguardandoAnalise, UsuarioOid = 1
    };

    [Fact]
    public void CustoMedio_AvaliarInconsistencia_NotaSemInconsistenciaVaiParaReprocessamento()
    {
        using var db = NovoBanco();
        // The reason code is stored as an int, so the enum is cast.
        db.RejeicoesCustoOnline.Add(Rejeicao(5001, (int)CodigoMotivoRejeicaoCustoMedio.NotaNaoDetectadaProcessadaRotinaCalculo));
        db.SaveChanges();

        var entrada = new AvaliarInconsistenciaEnviarReprocessamento.Input
        {
            Historico = "reenvio", UsuarioOid = 10,
            NotasFiscais = new() { new() { NumeroOrdem = 5001, TipoNotaFiscal = "E", Situacao = SituacaoRejeicaoCustoOnline.AguardandoAnalise, CodigoMotivo = CodigoMotivoRejeicaoCustoMedio.NotaNaoDetectadaProcessadaRotinaCalculo } }
        };
        var resultado = new AvaliarInconsistenciaEnviarReprocessamento().Executar(entrada, db, new TransactionContext(), new ObterDataHoraBD(), null);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.True(Assert.Single(resultado.Resultado.ResultadoEnvioReprocessamento).Enviado);
        Assert.Empty(resultado.Resultado.Inconsistencias);
        // AsNoTracking reads the row as stored in the database, not the entity tracked by the
        // context.
        var rejeicao = db.RejeicoesCustoOnline.AsNoTracking().Single();
        Assert.Equal(SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento, rejeicao.Situacao);
        Assert.Equal("reenvio", rejeicao.Historico);
    }

    [Fact]
    public void CustoMedio_DispensarReprocessamento_MarcaAsRejeicoesDaNota()
    {
        using var db = NovoBanco();
        // Note 5001 has two rejections and note 5002 has one. A count of 2 below shows that only
        // the rows of the informed note change.
        db.RejeicoesCustoOnline.AddRange(Rejeicao(5001, 1), Rejeicao(5001, 2), Rejeicao(5002, 1));
        db.SaveChanges();

        var entrada = new DispensarReprocessamento.Input
        {
            Historico = "ok", UsuarioOid = 10,
            NotasFiscais = new() { new() { NumeroOrdem = 5001, TipoNotaFiscal = "E", Situacao = SituacaoRejeicaoCustoOnline.AguardandoAnalise } }
        };
        var resultado = new DispensarReprocessamento().Executar(entrada, db, new TransactionContext(), new ObterDataHoraBD());

        Assert.True(resultado.Resultado.Dispensou);
        Assert.Equal(2, db.RejeicoesCustoOnline.AsNoTracking().Count(r => r.Situacao == SituacaoRejeicaoCustoOnline.DispensadoRecalculo));
    }

    [Theory]
    [InlineData(7, "E", "", "Historico")]
    [InlineData(7, "X", "h", "TipoNotaFiscal")]
    [InlineData(0, "E", "h", "NumeroOrdem")]
    public void CustoMedio_AvaliarInconsistencia_EntradaInvalida_DevolveE000A(int numeroOrdem, string tipo, string historico, string campo)
    {
        using var db = NovoBanco();
        var entrada = new AvaliarInconsistenciaEnviarReprocessamento.Input
        {
            Historico = historico, UsuarioOid = 10,
            NotasFiscais = new() { new() { NumeroOrdem = numeroOrdem == 7 ? 5001 : numeroOrdem, TipoNotaFiscal = tipo, CodigoMotivo = CodigoMotivoRejeicaoCustoMedio.EntradaComPrecoZerado } }
        };

        var resultado = new AvaliarInconsistenciaEnviarReprocessamento().Executar(entrada, db, new TransactionContext(), new ObterDataHoraBD(), null);

        Assert.Equal("E000A", resultado.Erro.CodigoErro);
        Assert.Contains(campo, resultado.Erro.Mensagem);
    }

    [Theory]
    [InlineData(2024, 13, "Mês [13] inválido.")]
    [InlineData(1800, 1, "Ano [1800] inválido.")]
    public void CustoMedio_ValidarPeriodoEncerramento_PeriodoInvalido_DevolveErro(int ano, int mes, string mensagem)
    {
        using var db = NovoBanco();

        // Month 13 and year 1800 are each reported with the value in brackets.
        var resultado = new ValidarPeriodoEncerramento().Executar(new ValidarPeriodoEncerramento.Input { Ano = ano, Mes = mes, TipoValidacao = ValidarPeriodoEncerramento.TipoValidacao.Todas }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    // ---------- PIX a prazo e NeoCredit ----------

    [Fact]
    public void PixAPrazo_GerarCobrancaDeIdIntegracaoDesconhecido_NaoChegaAoBanco()
    {
        using var db = NovoBanco();

        // The order's IDIntegracao matches no stored record, so the call ends with "Registro não
        // encontrado.".
        var resultado = new Enterprise.UseCases.Mensageria.PixAPrazo.GerarQRCodePixAPrazo().Executar(
            new Enterprise.UseCases.Evento.Contratos.PixAPrazo.PixAPrazoInput { IDIntegracao = "TX-NAO-EXISTE", NumeroPedido = 10 },
            db, new TransactionContext(), null, null, null);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("Registro não encontrado.", resultado.Erro.Mensagem);
    }

    [Theory]
    [InlineData(0, "deve ser maior que 0")]
    [InlineData(77, "não encontrado para o 'idProcessamento' [77]")]
    public void NeoCredit_AtualizarProcessamentoInexistente_DevolveErro(int id, string mensagem)
    {
        using var db = NovoBanco();

        // An id of 0 fails the positive-id check. Id 77 passes that check, but no processing
        // record exists for it.
        var resultado = new Enterprise.UseCases.ProcessamentoNeoCredit.AtualizarProcessamentoNeocredit().Executar(
            id, new Enterprise.UseCases.ProcessamentoNeoCredit.Contratos.AtualizarProcessamentoNeocreditInput { OidStatus = 38619, Historico = "h" }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Theory]
    [InlineData("2024-03-10", "2024-03-01", "001", "DataInicial deve ser menor ou igual a DataFinal.")]
    [InlineData("2024-03-01", "2024-03-10", null, "É necessário informar o(s) produto(s)")]
    public void CustoMedio_ReprocessarEncerramentoDiario_EntradaInvalida_DevolveErro(string inicial, string final, string produto, string mensagem)
    {
        using var db = NovoBanco();
        // One row has inverted dates with a product. The other has valid dates with an empty,
        // non-null product list.
        var entrada = new ReprocessarEncerramentoDiarioInput
        {
            DataInicial = DateTime.Parse(inicial), DataFinal = DateTime.Parse(final),
            CodigosProdutos = produto == null ? new List<string>() : new List<string> { produto }
        };

        var resultado = new ReprocessarEncerramentoDiario().Executar(entrada, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }
}
