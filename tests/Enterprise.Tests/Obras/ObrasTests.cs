/*
 * Tests obras and their auxiliary registers (fases, status, tipos and destinos de imóvel), the
 * Motivos CRUD controller and montagem de móveis forecasts, each against a fresh SQLite database
 * from AmbienteDeTeste.NovoBancoSqlite. Each test opens its context through ObterDBContext and
 * calls use cases or controllers directly with a new TransactionContext. CadastrosDaObra and
 * NotaParaMontagem seed the rows that obras and assembly forecasts reference, and NovaObra builds
 * a valid obra input from the seeded ids. ChaveUnicaDoBanco replaces the unique-key reservation
 * with an in-memory set.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases.CRM;
using Enterprise.UseCases.FaseObra;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.UseCases.TipoImovel;
using Enterprise.UseCases.StatusObra;
using Enterprise.UseCases.DestinoImovel;
using Enterprise.UseCases.Obra;
using Enterprise.UseCases.Obra.Contratos;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Tests.Obras;

/// <summary>
/// Obras e cadastros auxiliares (fases, tipos de imóvel): casos de uso da parte 10 como os controllers os chamam, sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class ObrasTests
{
    /// <summary>
    /// Two fases are created and the first is deleted by the id its creation returned, so only
    /// Acabamento may remain.
    /// </summary>
    [Fact]
    public void FaseObra_CadastrarDuasEExcluirUma_GravaPeloEF()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        var a = new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Fundação" }, db, new TransactionContext());
        var b = new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Acabamento" }, db, new TransactionContext());
        Assert.Equal(StatusOperacao.SUCESSO, a.Status);
        Assert.Equal(StatusOperacao.SUCESSO, b.Status);

        // Id.Value reads the id assigned on creation and would throw if the create had returned
        // none.
        var excluir = new DeletarFaseObra().Executar(a.Resultado.FaseObra.Id.Value, db, new TransactionContext());

        Assert.Equal(StatusOperacao.SUCESSO, excluir.Status);
        Assert.Equal(new[] { "Acabamento" }, db.FasesObras.Select(x => x.Nome).ToArray());
    }

    // Regras de entrada dos cadastros auxiliares (nome vazio, nome repetido, registro inexistente)
    [Theory]
    [InlineData("", 0, "Campo 'Nome' da Fase Obra não pode ser vazio.")]
    [InlineData("Fundação", 0, "Já existe uma fase de obra com o nome Fundação")]
    [InlineData("Outra", 999, "Fase Obra de Id [999] não encontrada ou inativa.")]
    public void FaseObra_EntradaInvalida_ValidacaoRecusa(string nome, int id, string mensagem)
    {
        // Each case first stores Fundação so the duplicate-name case has a row to collide with;
        // the other two cases fail on their own rule.
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Fundação" }, db, new TransactionContext());

        // An id of 0 is sent as Id null, meaning a new fase, while 999 makes the call an update of
        // a fase that does not exist. Only _ExecutarValidacoes runs, so nothing is written.
        var validacao = new CadastrarAtualizarFaseObra()._ExecutarValidacoes(new CadastrarAtualizarFaseObraInput { Nome = nome, Id = id == 0 ? null : id }, db);

        Assert.False(validacao.DadosValidos);
        Assert.Contains(mensagem, validacao.Mensagem);
    }

    [Fact]
    public void DeletarFaseObra_Inexistente_Recusa()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // Validation alone, on an empty database where id 42 has no row.
        var validacao = new DeletarFaseObra()._ExecutarValidacoes(42, db);

        Assert.False(validacao.DadosValidos);
        Assert.Contains("Não foi encontrado a Fase Obra de Id [42].", validacao.Mensagem);
    }

    [Fact]
    public void GerarCrmObra_ObraInexistente_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // Obra 77 does not exist in the empty database, so the use case returns ERRO with that id
        // in the message.
        var r = new GerarCrmObra().Executar(new GerarCrmObraInput { IdObra = 77, UsuarioOid = 1 }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("A Obra de ID informado (77) não foi encontrada.", r.Erro.Mensagem);
    }

    [Fact]
    public void MontagemMoveis_HistoricoSemNumeroDeOrdem_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // NumeroOrdem 0 is refused by the input check with an ERRO status.
        var r = new ObterHistorico().Executar(new ObterHistorico.Input { NumeroOrdem = 0 }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Campo \"NumeroOrdem\" deve ser maior que 7.", r.Erro.Mensagem);
    }

    // Motivos (de perda de venda da obra): o BaseCRUDController acha a chave do PUT pelo [Key]
    [Fact]
    public async Task Motivos_PutRenomeiaOMotivo()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using (var db = new ObterDBContext().Obter())
        {
            // Seeded and saved in a context of its own, which is disposed before the controller
            // gets a new one.
            db.Motivos.AddRange(new Motivo { Codigo = "01", Nome = "PRECO ALTO" }, new Motivo { Codigo = "02", Nome = "SEM ESTOQUE" });
            db.SaveChanges();
        }

        // The key comes from the route argument "01" and the controller works on its own context.
        // The check below reads through a third context, so it sees what reached the database, not
        // tracked objects.
        var resposta = await new MotivosController(new ObterDBContext().Obter()).Put(new Motivo { Codigo = "01", Nome = "PRECO ACIMA DO CONCORRENTE" }, "01");

        Assert.IsType<OkObjectResult>(resposta);
        using var depois = new ObterDBContext().Obter();
        // Ordering by Codigo puts the renamed 01 first and shows that 02 was left untouched.
        Assert.Equal(new[] { "PRECO ACIMA DO CONCORRENTE", "SEM ESTOQUE" }, depois.Motivos.OrderBy(m => m.Codigo).Select(m => m.Nome));
    }

    // PATCH de um código que não existe: responde 404, como o GET e o PUT, e não estoura no objeto nulo
    [Fact]
    public async Task Motivos_PatchDeCodigoInexistente_RespondeNotFound()
    {
        AmbienteDeTeste.NovoBancoSqlite();

        // On an empty database code 99 has no row, so PATCH answers NotFoundResult instead of
        // applying the partial Motivo.
        var resposta = await new MotivosController(new ObterDBContext().Obter()).Patch(new Motivo { Nome = "PRECO ALTO" }, "99");

        Assert.IsType<NotFoundResult>(resposta);
    }

    // ---------- obras (ObrasController: POST '', POST buscar, GET {id}) ----------

    private static readonly UsuarioLogado Usuario = new() { OidUsuario = 1, OidFilial = 10 };

    /// <summary>Cadastros auxiliares e o cliente/vendedor que uma obra referencia.</summary>
    private static (int fase, int status1, int status2, int destino, int tipo) CadastrosDaObra(EnterpriseDBContext db)
    {
        db.SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(Usuario)); // a pessoa (Item) grava os campos de auditoria do usuário logado
        // Pessoa 500 is both the owner NovaObra uses and the Pessoa behind vendedor V1.
        // SaveChanges runs before the use cases so they can find both.
        db.Pessoas.Add(new Pessoa { Oid = 500, Nome = "CLIENTE DA OBRA", Identificador = "52998224725" });
        db.Vendedores.Add(new Vendedor { Codigo = "V1", Nome = "VENDEDOR UM", PessoaOid = 500, Inativo = false });
        db.SaveChanges();
        // Each auxiliary register is created through its own use case, and only the generated id
        // is kept.
        var fase = new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Fundação" }, db, new TransactionContext()).Resultado.FaseObra.Id.Value;
        var status1 = new CadastrarAtualizarStatusObra().Executar(new CadastrarAtualizarStatusObraInput { Nome = "Em andamento" }, db, new TransactionContext()).Resultado.StatusObra.Id.Value;
        var status2 = new CadastrarAtualizarStatusObra().Executar(new CadastrarAtualizarStatusObraInput { Nome = "Parada" }, db, new TransactionContext()).Resultado.StatusObra.Id.Value;
        var destino = new CadastrarAtualizarDestinoImovel().Executar(new CadastrarAtualizarDestinoImovelInput { Nome = "Residencial" }, db, new TransactionContext()).Resultado.DestinoImovel.Id.Value;
        // The tipo de imóvel references the fase just created, so it must be created after it.
        var tipo = new CadastrarAtualizarTipoImovel().Executar(new CadastrarAtualizarTipoImovelInput { Nome = "Casa", ValorM2 = 1500m, IdFase = fase }, db, new TransactionContext()).Resultado.TipoImovel.Id.Value;
        return (fase, status1, status2, destino, tipo);
    }

    /// <summary>
    /// status 0 selects status1, and any other value is used as the status id. idObra null makes
    /// Salvar create an obra, while a value makes it update that obra.
    /// </summary>
    private static CadastrarAtualizarObraInput NovaObra((int fase, int status1, int status2, int destino, int tipo) c, int? idObra = null, string apelido = "Casa da praia", int status = 0) => new()
    {
        DadosGerais = new DadosGeraisObraInput { IdObra = idObra, Apelido = apelido, CodigoVendedor = "V1", DestinosImovel = new List<int> { c.destino } },
        DadosClienteObra = new DadosClienteObraInput { OidClienteProprietario = 500, AreaTerreno = 300m, AreaConstruida = 120m, AreaReformada = 0m },
        IdTipoImovel = c.tipo,
        FasesObra = new List<FaseObraObra> { new() { idFase = c.fase, dataReferencia = "2026-03-01" } },
        ListaStatusObra = new List<int> { status == 0 ? c.status1 : status },
        PrevisaoCusto = 250000m,
        Observacao = "obra de teste",
    };

    /// <summary>
    /// Creates an obra, updates it by the returned id, lists by vendedor and reads it by id, all
    /// through one controller and context.
    /// </summary>
    [Fact]
    public async Task Obra_CadastrarComVinculosEAtualizar_ListaEConsultaPeloController()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var c = CadastrosDaObra(db);
        var controller = new ObrasController(db, new TransactionContext(), null);

        var criada = (ObraOutput)Assert.IsType<OkObjectResult>(await controller.Salvar(NovaObra(c), null, Usuario)).Value;
        // Same id with a new apelido and status2, so this is an update; the single listed obra and
        // the single status link below confirm it.
        var atualizada = (ObraOutput)Assert.IsType<OkObjectResult>(await controller.Salvar(NovaObra(c, criada.Id, "Casa da praia II", c.status2), null, Usuario)).Value;
        // Filtering by vendedor V1 must return exactly one obra, so the update did not add a
        // second one.
        var lista = (IList<ObraOutput>)Assert.IsType<OkObjectResult>(await controller.Buscar(null, null, new BuscarObrasInput { CodigoVendedor = "V1" }, null, Usuario)).Value;
        var consultada = (ObraOutput)Assert.IsType<OkObjectResult>(await controller.Get(criada.Id, null, Usuario)).Value;

        Assert.Equal(new int?[] { c.destino }, criada.IdsDestinosImovel);
        Assert.Equal(new int?[] { c.status1 }, criada.IdsListaStatusObra);
        // Even with client, area and fase data, an obra built by NovaObra is saved as INCOMPLETO;
        // GerarCrmObra_ObraIncompleta_VoltaErro relies on this.
        Assert.Equal("INCOMPLETO", criada.StatusCadastro);
        Assert.Equal(criada.Id, atualizada.Id);
        Assert.Equal(new int?[] { c.status2 }, atualizada.IdsListaStatusObra);
        Assert.Equal("Casa da praia II", Assert.Single(lista).Apelido);
        // Owner and vendedor names are resolved from Pessoa 500 and vendedor V1, and the fase's
        // dataReferencia string comes back unchanged.
        Assert.Equal(("CLIENTE DA OBRA", "VENDEDOR UM", "2026-03-01"), (consultada.NomeProprietario, consultada.NomeVendedor, Assert.Single(consultada.FasesObra).dataReferencia));
        // Only one status link remains and it points at status2, so the update replaced status1
        // instead of adding beside it.
        Assert.Equal(c.status2, Assert.Single(db.RelacionamentosObrasStatus).StatusId);
    }

    // Obra INCOMPLETA só com os dados gerais (apelido e vendedor): grava sem cliente (Oid 7) e devolve a obra sem proprietário.
    [Fact]
    public async Task Obra_CadastrarIncompletaSemCliente_DevolveAObraSemProprietario()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var c = CadastrosDaObra(db);
        var controller = new ObrasController(db, new TransactionContext(), null);
        var input = NovaObra(c);
        // Null DadosClienteObra leaves only the general data: apelido, vendedor and destinos.
        input.DadosClienteObra = null;

        var criada = (ObraOutput)Assert.IsType<OkObjectResult>(await controller.Salvar(input, null, Usuario)).Value;

        // The (string)null cast gives the expected tuple the same element types as the actual one.
        Assert.Equal(("INCOMPLETO", "VENDEDOR UM", (string)null), (criada.StatusCadastro, criada.NomeVendedor, criada.NomeProprietario));
        // The stored row has ClienteOid 7, while the output carries no NomeProprietario.
        Assert.Equal(7, Assert.Single(db.Obras).ClienteOid);
    }

    // Regras do cadastro de obra (vendedor, vínculos inexistentes, apelido repetido para o mesmo cliente)
    [Theory]
    [InlineData("vendedor", "Vendedor não encontrado para o 'CodigoVendedor' [V9] informado.")]
    [InlineData("destino", "Destino do Imóvel de id [99] não encontrado ou inativo.")]
    [InlineData("apelido", "Apelido de obra [Casa da praia] já cadastrado para outra obra do Cliente Oid [500] informado.")]
    public async Task Obra_EntradaInvalida_ControllerRecusa(string caso, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var c = CadastrosDaObra(db);
        var controller = new ObrasController(db, new TransactionContext(), null);
        // A first valid obra is saved so the apelido case has an existing obra of client 500 to
        // repeat.
        Assert.IsType<OkObjectResult>(await controller.Salvar(NovaObra(c), null, Usuario));
        // Only the apelido case reuses "Casa da praia"; the others use a new apelido, so the only
        // broken rule is the one the case changes.
        var input = NovaObra(c, apelido: caso == "apelido" ? "Casa da praia" : "Outra obra");
        // Vendedor V9 and destino 99 have no rows in the seeded data.
        if (caso == "vendedor") input.DadosGerais.CodigoVendedor = "V9";
        if (caso == "destino") input.DadosGerais.DestinosImovel = new List<int> { 99 };

        // Every refusal must come back as BadRequestObjectResult carrying an ErroSistema whose
        // message names the broken rule.
        var resposta = Assert.IsType<BadRequestObjectResult>(await controller.Salvar(input, null, Usuario));

        Assert.Contains(mensagem, ((ErroSistema)resposta.Value).Mensagem);
    }

    // ---------- status, tipos de imóvel e destinos ----------

    [Fact]
    public void StatusObra_CadastrarDoisEExcluirUm_GravaPeloEF()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        var a = new CadastrarAtualizarStatusObra().Executar(new CadastrarAtualizarStatusObraInput { Nome = "Em andamento" }, db, new TransactionContext());
        new CadastrarAtualizarStatusObra().Executar(new CadastrarAtualizarStatusObraInput { Nome = "Concluída" }, db, new TransactionContext());
        var excluir = new DeletarStatusObra().Executar(a.Resultado.StatusObra.Id.Value, db, new TransactionContext());

        Assert.Equal(StatusOperacao.SUCESSO, excluir.Status);
        // Only the first status was deleted, so Concluída alone remains.
        Assert.Equal(new[] { "Concluída" }, db.StatusObras.Select(x => x.Nome).ToArray());
    }

    [Fact]
    public void TipoImovel_ConsultarEExcluir_PeloEF()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var fase = new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Alvenaria" }, db, new TransactionContext());
        var tipo = new CadastrarAtualizarTipoImovel().Executar(new CadastrarAtualizarTipoImovelInput { Nome = "Apartamento", ValorM2 = 2100m, IdFase = fase.Resultado.FaseObra.Id.Value }, db, new TransactionContext());
        int id = tipo.Resultado.TipoImovel.Id.Value;

        // The lookup returns the tipo together with its FaseObra, which the tuple assert reads
        // through FaseObra.Nome.
        var consulta = new BuscarTipoImovel().Executar(id, db);
        var excluir = new DeletarTipoImovel().Executar(id, db, new TransactionContext());

        Assert.Equal(("Apartamento", 2100m, "Alvenaria"), (consulta.Resultado.Nome, consulta.Resultado.ValorM2, consulta.Resultado.FaseObra.Nome));
        Assert.Equal(StatusOperacao.SUCESSO, excluir.Status);
        // The tipo is gone after the delete, and no other tipo was ever created.
        Assert.Empty(db.TiposImoveis);
    }

    // O relatório PDF usa o mesmo modelo do Word, que mostra a fase do tipo de imóvel.
    // Sem LibreOffice aqui: um soffice falso "converte" copiando o docx.
    [Fact]
    public async Task TipoImovel_RelatorioPDF_TrazAFaseDoTipo()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var fase = new CadastrarAtualizarFaseObra().Executar(new CadastrarAtualizarFaseObraInput { Nome = "Alvenaria" }, db, new TransactionContext());
        var tipo = new CadastrarAtualizarTipoImovel().Executar(new CadastrarAtualizarTipoImovelInput { Nome = "Apartamento", ValorM2 = 2100m, IdFase = fase.Resultado.FaseObra.Id.Value }, db, new TransactionContext());
        // Creates /temp up front; CreateDirectory does nothing when the directory already exists.
        Directory.CreateDirectory("/temp");
        string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"soffice-{Guid.NewGuid():N}")).FullName;
        string soffice = Path.Combine(pasta, "soffice");
        // The fake soffice copies its sixth argument to documento.pdf in the folder named by its
        // fifth, so the returned "PDF" bytes are the generated docx.
        File.WriteAllText(soffice, "#!/bin/sh\ncp \"$6\" \"$5/documento.pdf\"\n");
        File.SetUnixFileMode(soffice, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Prepending the folder places the fake soffice ahead of any installed one on PATH.
        Environment.SetEnvironmentVariable("PATH", pasta + Path.PathSeparator + path);
        try
        {
            var resposta = await new TiposImovelController(db, new TransactionContext()).GeraRelatorioTipoImovelPDF(tipo.Resultado.TipoImovel.Id.Value, Usuario);

            // Because of the copying fake, the FileContentResult bytes open as a Word document,
            // and its body text must name the tipo's fase.
            using var gerado = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(new MemoryStream(Assert.IsType<FileContentResult>(resposta).FileContents), false);
            Assert.Contains("Fase: Alvenaria", gerado.MainDocumentPart!.Document.Body!.InnerText);
        }
        finally
        {
            // PATH is restored even when an assert fails, since other tests in the collection
            // share it.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void DestinoImovel_CadastrarListarEExcluir_PeloEF()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var a = new CadastrarAtualizarDestinoImovel().Executar(new CadastrarAtualizarDestinoImovelInput { Nome = "Comercial" }, db, new TransactionContext());
        new CadastrarAtualizarDestinoImovel().Executar(new CadastrarAtualizarDestinoImovelInput { Nome = "Residencial" }, db, new TransactionContext());

        var excluir = new DeletarDestinoImovel().Executar(a.Resultado.DestinoImovel.Id.Value, db, new TransactionContext());
        // Listing after the delete returns only Residencial.
        var lista = new ListarDestinoImovel().Executar(new ListarDestinoImovelInput(), db);

        Assert.Equal(StatusOperacao.SUCESSO, excluir.Status);
        Assert.Equal(new[] { "Residencial" }, lista.Resultado.DestinosImoveis.Select(x => x.Nome).ToArray());
    }

    // Status, tipo e destino já vinculados a uma obra não podem ser excluídos
    [Theory]
    [InlineData("status", "Não é possível deletar Status Obra de Id")]
    [InlineData("tipo", "Não é possível deletar Tipo Imóvel de Id")]
    [InlineData("destino", "Não é possível deletar Destino Imóvel de Id")]
    public async Task CadastroAuxiliar_VinculadoAObra_ExclusaoRecusada(string caso, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var c = CadastrosDaObra(db);
        // Saving an obra from NovaObra links status1, the tipo and the destino, so each of the
        // three deletes below must be refused.
        Assert.IsType<OkObjectResult>(await new ObrasController(db, new TransactionContext(), null).Salvar(NovaObra(c), null, Usuario));

        var r = caso == "status" ? new DeletarStatusObra().Executar(c.status1, db, new TransactionContext())
              : caso == "tipo" ? new DeletarTipoImovel().Executar(c.tipo, db, new TransactionContext())
              : new DeletarDestinoImovel().Executar(c.destino, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    // O CRM só é gerado para obra COMPLETA (a gravação em si gera OIDs por T-SQL: só no SQL Server)
    [Fact]
    public async Task GerarCrmObra_ObraIncompleta_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var c = CadastrosDaObra(db);
        var obra = (ObraOutput)Assert.IsType<OkObjectResult>(await new ObrasController(db, new TransactionContext(), null).Salvar(NovaObra(c), null, Usuario)).Value;

        // The obra saved from NovaObra is INCOMPLETO, so the use case refuses it and quotes the
        // obra id.
        var r = new GerarCrmObra().Executar(new GerarCrmObraInput { IdObra = obra.Id, UsuarioOid = 1 }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains($"A Obra de ID informado ({obra.Id}) encontra-se INCOMPLETA.", r.Erro.Mensagem);
    }

    // ---------- montagem de móveis ----------

    private static void NotaParaMontagem(EnterpriseDBContext db)
    {
        db.SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(Usuario)); // o usuário (Item) grava auditoria
        // Usuário 20 is the valid UsuarioOid in the forecast tests; 5 has no row.
        db.Usuarios.Add(new Usuario { Oid = 20, Nome = "MARIA MONTAGENS" });
        // M1 has FazMontagem set, and its Nome is what ObterHistorico shows as NomeTransportadora.
        db.Transportadoras.Add(new Transportadora { CodigoTran = "M1", Nome = "MONTADORA SUL", FazMontagem = true });
        // Nota NumeroOrdem 3001 of pedido 900 is the one the forecast and history tests use; 3999
        // is never created.
        db.NotasFiscaisSaidas.Add(new NotaFiscalSaida
        {
            NumeroOrdem = 3001, NumeroNota = "000301", Serie = "1", NumeroPedido = 900, NumeroOrdemVenda = 3001,
            CodigoCliente = 500, DataEmissao = new DateTime(2026, 3, 10), CodigoFilial = "01", ValorContabil = 980m, EspecieDocumento = "NF",
            Atualizado = true, TPO = "501", ModeloNF = "55", CodigoRoteiro = "", CodigoTransportadora = "", CodigoVendedor = "V1",
            Cfop = "5102", IntegracaoEstoque = "", CodigoMeioTransporte = "", CodigoTransportadora2 = "", PedidoImpo = "", TipoNota = "",
            FilialTransferencia = "", NumeroNotaFiscalEcf = "", Estado = "SP",
        });
        // Item of pedido 900 with TipoEntrega "M", tied to the nota through NumeroPedido.
        db.ItensPedidos.Add(new ItemPedido { NumeroItem = 91, NumeroPedido = 900, CodigoProduto = "P1", Quantidade = 1, TipoEntrega = "M", ItemFat = "1", CodigoCarga = "" });
        db.SaveChanges();
    }

    /// <summary>
    /// A reserva do número da ordem de montagem (AlterarChaveUnica) grava a chave única numa conexão própria
    /// (ObterNovo) enquanto a transação da previsão está aberta: no SQL Server isso convive; no SQLite a segunda
    /// conexão espera o bloqueio do arquivo. Aqui a reserva responde como o banco responderia: número já usado
    /// não é reservado (Atualizou = false), os demais sim.
    /// </summary>
    private sealed class ChaveUnicaDoBanco : IAlterarChaveUnica
    {
        /// <summary>
        /// Number 1 starts out reserved. The key is the prefix ##OM## followed by the number
        /// right-aligned in 10 characters, the same form as the asserted reservation of 2.
        /// </summary>
        public HashSet<string> Usadas { get; } = new() { "##OM##" + "1".PadLeft(10) };

        /// <summary>
        /// HashSet.Add returns false for a key already present, so a used number yields Atualizou
        /// false. A new number is recorded and yields true.
        /// </summary>
        public ResultadoOperacao<AlterarChaveUnica.Output> Executar(AlterarChaveUnica.Input input, EnterpriseDBContext dbContext)
            => ResultadoOperacao<AlterarChaveUnica.Output>.Sucesso(new AlterarChaveUnica.Output { Atualizou = Usadas.Add(input.Prefixo + input.Valor) });
    }

    // Confirmar previsão: o número da ordem de montagem é o maior já usado + 1, pulando os que a chave única já reservou.
    // (A gravação do histórico que vem depois depende da coluna identidade HistEntCad.ID, que o SQLite criado
    // pelo modelo não gera: só no SQL Server.)
    [Fact]
    public void MontagemMoveis_ConfirmarPrevisao_ReservaProximoNumeroDeOrdemLivre()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        NotaParaMontagem(db);
        var chave = new ChaveUnicaDoBanco();

        // Both calls share one fake, so whatever the first call reserves is already in Usadas for
        // the second.
        var primeiro = ConfirmarPrevisaoMontagem._ObterProximoNumeroOrdemMontagem(db, chave);
        var segundo = ConfirmarPrevisaoMontagem._ObterProximoNumeroOrdemMontagem(db, chave);

        // With 1 preloaded, the first call yields 2 and the second, with 2 now taken, yields 3.
        Assert.Equal((2, 3), (primeiro, segundo));
        Assert.Contains("##OM##" + "2".PadLeft(10), chave.Usadas);
    }

    [Fact]
    public void MontagemMoveis_ObterHistorico_MostraAPrevisaoComAMontadora()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        NotaParaMontagem(db);
        // A history row of type "5" for nota 3001 with carrier M1, which the query must return
        // with its description and the carrier's name.
        db.HistoricosAtendimentosExpedicao.Add(new HistoricoAtendimentoExpedicao
        {
            Id = 1, NumeroOrdem = 3001, NumeroNota = "000301", Serie = "1", CodigoFilial = "01", DataHistorico = new DateTime(2026, 3, 15, 8, 0, 0),
            Usuario = "MARIA MO", DataPrevisaoEntrega = new DateTime(2026, 3, 20, 9, 0, 0), CodigoTransportadora = "M1",
            TextoLivre = "montar guarda-roupa", ResponsavelEntrega = "JOSE", TipoHistorico = "5", NumeroOrdemMontagem = 2,
        });
        db.SaveChanges();

        // Queried by the nota's NumeroOrdem 3001.
        var historico = new ObterHistorico().Executar(new ObterHistorico.Input { NumeroOrdem = 3001 }, db);

        var item = Assert.Single(historico.Resultado.Historico);
        // TipoHistorico "5" comes back described as "Montagem prevista", and CodigoTransportadora
        // M1 as MONTADORA SUL from Transportadoras.
        Assert.Equal(("Montagem prevista", "MARIA MO", "JOSE", "montar guarda-roupa", "MONTADORA SUL"),
            (item.TipoHistoricoDescricao, item.Usuario, item.ResponsavelEntrega, item.Historico, item.NomeTransportadora));
    }

    // Regras da previsão de montagem (montadora, usuário, notas inexistentes)
    [Theory]
    [InlineData("", 20, 3001, "Campo \"CodigoMontadora\" é obrigatório.")]
    [InlineData("M1", 5, 3001, "ID [5] do usuário é inválido.")]
    [InlineData("M1", 20, 3999, "Notas fiscais [3999] não encontradas.")]
    public void MontagemMoveis_ConfirmarPrevisao_EntradaInvalida_Recusa(string montadora, int usuario, int numeroOrdem, string mensagem)
    {
        // Each case breaks one input: an empty montadora, usuário 5 with no row, or nota 3999 that
        // was never created. Everything else matches the seeded data.
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        NotaParaMontagem(db);

        // Uses the real ObterDataHoraBD and AlterarChaveUnica rather than ChaveUnicaDoBanco.
        var r = new ConfirmarPrevisaoMontagem().Executar(new ConfirmarPrevisaoMontagem.Input
        {
            NumerosOrdem = new List<int> { numeroOrdem }, CodigoMontadora = montadora, DataPrevisaoMontagem = new DateTime(2026, 3, 20), UsuarioOid = usuario,
        }, db, new TransactionContext(), new Enterprise.UseCases.ObterDataHoraBD(), new AlterarChaveUnica());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
        // A refused input must leave no history row behind.
        Assert.Empty(db.HistoricosAtendimentosExpedicao);
    }

    // Dados da nota para o estorno da montagem (cliente Fox): nota inexistente volta erro de validação
    [Fact]
    public void MontagemMoveis_DadosNotaParaEstorno_NotaInexistente_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // Seeds through a context disposed at once. The rows stay in the SQLite file, which the
        // Fox use case reads without receiving a context from this test.
        using (var db = new ObterDBContext().Obter()) NotaParaMontagem(db);

        // Nota 3999 was never created, so the Fox use case returns a validation ERRO.
        var r = new Enterprise.Fox.UseCases.MontagemMoveis.ObterDadosNotaFiscalEstornoMontagem().Executar(3999, 20, false);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Nota fiscal [3999] não encontrada.", r.Erro.Mensagem);
    }
}
