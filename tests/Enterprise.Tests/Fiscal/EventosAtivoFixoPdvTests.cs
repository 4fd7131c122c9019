/*
 * Exercises the tax, CBS/IBS rate, NF-e event, point-of-sale and fixed-asset/CIAP use cases
 * against a freshly reset SQLite database. Most tests stop at the validation step and check its
 * message, and a few run a full path. Each test calls NovoBanco, seeds rows through the returned
 * context, then calls the use case with concrete collaborators or with the small local classes
 * here: an always-accepting NF-e configuration, a fixed database clock, and a SEFAZ reply built
 * from the arguments. GravarNotaEntradaComEvento builds the entry note and event that the NF-e
 * tests share. The Fox wrappers take no context, so they open the database the reset has just
 * prepared.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.UseCases.EventoNFe;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.OperadorCaixa;
using Enterprise.UseCases.TaxaseImpostos;
using Enterprise.UseCases.Tributacao;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Tests.Fiscal;

/// <summary>
/// Parte 9: tributos das notas de entrada/saída, alíquotas CBS/IBS, eventos NF-e (detalhes e cancelamento),
/// PDV (operador de caixa, PAF-NFC-e), ativo fixo/CIAP e os empacotadores Fox de ativo fixo e evento NF-e,
/// pelos casos de uso como o programa os liga, sobre o SQLite. O componente NF-e da TecnoSpeed é o substituto
/// (stubs/TecnoSpeed), com o retorno da SEFAZ dado pelo teste.
/// </summary>
[Collection("ambiente")]
public class EventosAtivoFixoPdvTests
{
    /// <summary>
    /// Resets the shared SQLite database before opening the context, so each test starts from an
    /// empty store; the caller owns and disposes the returned context.
    /// </summary>
    private static EnterpriseDBContext NovoBanco()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        return new ObterDBContext().Obter();
    }

    // ---- Tributos das notas de entrada e de saída ----

    [Theory]
    [InlineData(0, 0, false, "Informe o Número de Ordem da nota.")]
    [InlineData(5, -1, false, "Número do Item da nota é inválido.")]
    [InlineData(5, 2, true, "Número do Item da nota não pode ser informado quando está gerando para emissão de NF-e.")]
    [InlineData(77, 0, false, "Número de Ordem [77] não foi encontrado nas notas de entrada.")]
    public void GerarDadosTributosNotaFiscalEntrada_DadosInvalidos_VoltaErro(int numeroOrdem, int item, bool comEmissao, string mensagem)
    {
        using var db = NovoBanco();

        // Each row breaks one rule: order number zero, a negative item, an item given while
        // ComEmissao is set, or order 77, which the empty database does not hold. Contains is
        // used, so the returned message may carry more text around the expected one.
        var r = new GerarDadosTributosNotaFiscalEntrada().Executar(
            new GerarDadosTributosNotaFiscalEntradaInput { NumeroDeOrdem = numeroOrdem, NumeroItem = item, ComEmissao = comEmissao },
            db, new SalvarDadosNotaTributos());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    [Theory]
    [InlineData(0, "E", "Número da ordem obrigatório")]
    [InlineData(5, "X", "Operação inválida")]
    [InlineData(12345, "E", "Nota fiscal de saída não encontrada")]
    public void GerarDadosTributosNotaFiscalSaida_Validacoes(int numeroOrdem, string operacao, string mensagem)
    {
        using var db = NovoBanco();

        // Only _ExecutarValidacoes runs, so nothing is written and the message must match exactly.
        // Operation "X" is rejected while "E" passes that check, which is why order 12345 with "E"
        // fails only on the missing exit note.
        var v = new GerarDadosTributosNotaFiscalSaida()._ExecutarValidacoes(
            new GerarDadosTributosNotaFiscalSaidaInput { NumeroOrdem = numeroOrdem, Operacao = operacao }, db);

        Assert.False(v.DadosValidos);
        Assert.Equal(mensagem, v.Mensagem);
    }

    // ---- Tabela de alíquotas CBS/IBS nacionais ----

    // A gravação passa pelo log de operação (T-SQL); sobre o SQLite testam-se as regras que a precedem.
    [Theory]
    [InlineData("2026-01-01", "2026-12-31", 0.9, 0.1, 1, "")]
    [InlineData("2026-12-31", "2026-01-01", 0.9, 0.1, 1, "Data de fim da vigência deve ser maior ou igual a data de início")]
    [InlineData("2026-01-01", "2026-12-31", 0, 0.1, 1, "Informe um valor maior que zero para a alíquota CBS")]
    [InlineData("2026-01-01", "2026-12-31", 0.9, 0.1, 0, "Informe o usuário da alteração")]
    [InlineData("2025-06-01", "2026-05-31", 0.9, 0.1, 1, "Existe registro com vigência conflitante com a vigência informada")]
    public void SalvarCBSIBS_Nacional_RegrasDaVigenciaEAliquotas(string inicio, string fim, double cbs, double ibsEstadual, int usuarioOid, string mensagem)
    {
        using var db = NovoBanco();
        // The seeded record covers a full year that ends the day before the first row starts, so
        // the first row passes, while the last row starts in the middle of that year and overlaps
        // it.
        db.CBSIBS_Nacionais.Add(new CBSIBS_Nacional
        {
            PercentualCBS = 0.9m, PercentualIBSEstadual = 0.1m, DataInicioVigencia = new DateTime(2025, 1, 1), DataFimVigencia = new DateTime(2025, 12, 31), AtualizadoPor = 1
        });
        db.SaveChanges();

        // Only the validation runs; the ObterCBSIBS_Nacional instance and the context are what it
        // has for reading the stored record.
        var v = new SalvarCBSIBS_Nacional()._ExecutarValidacoes(new SalvarCBSIBS_NacionalInput
        {
            DataInicioVigencia = DateTime.Parse(inicio), DataFimVigencia = DateTime.Parse(fim),
            PercentualCBS = (decimal)cbs, PercentualIBSEstadual = (decimal)ibsEstadual, PercentualIBSMunicipal = 0, AtualizadoPorOid = usuarioOid
        }, new ObterCBSIBS_Nacional(), db);

        // An empty expected message means the row must pass; every other row must fail with
        // exactly that text. The rows check, in turn: end before start, a zero CBS rate, user 0,
        // and an overlapping range.
        Assert.Equal(mensagem == "", v.DadosValidos);
        if (mensagem != "")
            Assert.Equal(mensagem, v.Mensagem);
    }

    // A exclusão grava o log de operação na mesma transação; no SQLite o log volta em erro (o OID vem por T-SQL),
    // como quando a gravação do log falha: a exclusão é desfeita junto e o registro continua lá.
    [Fact]
    public void ExcluirCBSIBS_Nacional_LogDeOperacaoEmErro_DesfazAExclusao()
    {
        using var db = NovoBanco();
        var registro = new CBSIBS_Nacional
        {
            PercentualCBS = 0.9m, PercentualIBSEstadual = 0.1m, DataInicioVigencia = new DateTime(2025, 1, 1), DataFimVigencia = new DateTime(2025, 12, 31), AtualizadoPor = 1
        };
        db.CBSIBS_Nacionais.Add(registro);
        db.SaveChanges();

        // The delete and its operation log share one TransactionContext, so the failing log turns
        // the whole call into ERRO.
        var r = new ExcluirCBSIBS_Nacional().Executar(new ExcluirCBSIBS_NacionalInput { Id = registro.Id, AtualizadoPor = 1 }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        // A second context is opened so that the check reads what the database holds, not an
        // entity the first context may still be tracking.
        using var depois = new ObterDBContext().Obter();
        Assert.True(depois.CBSIBS_Nacionais.Any(x => x.Id == registro.Id));
    }

    // ---- Tabela de classificação tributária ----

    [Fact]
    public void ObterClassificacaoTributaria_DevolveReducoesDaVigenciaAtual()
    {
        using var db = NovoBanco();
        // Header and detail are linked only through Codigo. The detail's window runs from a year
        // before today to a year after, so it counts as current on whatever day the test runs.
        db.ClassificacoesTributarias.Add(new Models.ClassificacaoTributaria { Codigo = "200001", CodigoSituacaoTributaria = "200", Descricao = "Redução de 60%" });
        db.ClassificacaoTributariaDetalhes.Add(new ClassificacaoTributariaDetalhe
        {
            Codigo = "200001", PercentualReducaoCBS = 60, PercentualReducaoIBS = 60, DataInicioVigencia = DateTime.Today.AddYears(-1), DataFimVigencia = DateTime.Today.AddYears(1)
        });
        db.SaveChanges();

        // The result must merge both rows: the situation code comes from the header, and the 60
        // reduction and the single detail come from the detail row.
        var r = new Enterprise.UseCases.ClassificacaoTributaria.ObterClassificacaoTributaria().Executar(
            new Enterprise.UseCases.ClassificacaoTributaria.ObterClassificacaoTributariaInput { Codigo = "200001" }, db);

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.Equal("200", r.Resultado.CodigoSituacaoTributaria);
        Assert.Equal(60m, r.Resultado.PercentualReducaoCBS);
        Assert.Single(r.Resultado.ClassificacaoTributariaDetalhes);
    }

    // Sem data de fim a vigência fica aberta (gravada até 2400): início sem fim passa na validação
    [Fact]
    public void SalvarClassificacaoTributariaDetalhe_InicioSemFimDaVigencia_PassaNasValidacoes()
    {
        using var db = NovoBanco();
        // The header is seeded so that the detail has a classification code that exists.
        db.ClassificacoesTributarias.Add(new Models.ClassificacaoTributaria { Codigo = "200001", CodigoSituacaoTributaria = "200", Descricao = "Redução de 60%" });
        db.SaveChanges();

        var v = new Enterprise.UseCases.ClassificacaoTributaria.SalvarClassificacaoTributariaDetalhe()._ExecutarValidacoes(
            new Enterprise.UseCases.ClassificacaoTributaria.SalvarClassificacaoTributariaDetalheInput
            {
                Codigo = "200001", PercentualReducaoCBS = 60, PercentualReducaoIBS = 60, DataInicioVigencia = new DateTime(2026, 1, 1), UsuarioOid = 10
            }, db);

        // Passing v.Mensagem as the failure text shows which rule rejected the input when the
        // assertion fails.
        Assert.True(v.DadosValidos, v.Mensagem);
    }

    [Theory]
    [InlineData("2000", "Informe o código da classificação tributária com todos os caracteres")]
    [InlineData("999999", "Classificação Tributária não cadastrada")]
    public void ObterClassificacaoTributaria_CodigoInvalido_VoltaErro(string codigo, string mensagem)
    {
        using var db = NovoBanco();

        // Four characters fail the length rule. A six-character code that is not seeded passes
        // that rule and fails the lookup instead.
        var r = new Enterprise.UseCases.ClassificacaoTributaria.ObterClassificacaoTributaria().Executar(
            new Enterprise.UseCases.ClassificacaoTributaria.ObterClassificacaoTributariaInput { Codigo = codigo }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    // ---- Eventos NF-e ----

    private static (int numeroOrdem, int eventoId) GravarNotaEntradaComEvento(EnterpriseDBContext db, TipoEventoNotaFiscalEletronica tipo)
    {
        // Seeds entry note 501 with item 00001 (10 UN) and item 00002 (3 CX), and one event of the
        // requested type. Only item 00002 gets a detail (1 CX, CBS 1.5, IBS 0.2), so callers can
        // tell matched items from unmatched ones.
        db.NotasFiscaisEntradas.Add(new NotaFiscalEntrada
        {
            NumeroOrdem = 501, NumeroNota = "000123", Serie = "1", CodigoFilial = "01", OidFornecedor = 900,
            DataEmissao = new DateTime(2026, 3, 2), DataChegada = new DateTime(2026, 3, 5), ModeloNF = "55", TPO = "1"
        });
        db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 501, NumeroNota = "000123", Serie = "1", Item = "00001", CodigoProduto = "P1", DigitoVerificador = "0", Quantidade = 10, Unidade = "UN", CodigoFilial = "01" });
        db.ItensNotasFiscaisEntradas.Add(new ItemNotaFiscalEntrada { NumeroOrdem = 501, NumeroNota = "000123", Serie = "1", Item = "00002", CodigoProduto = "P2", DigitoVerificador = "0", Quantidade = 3, Unidade = "CX", CodigoFilial = "01" });
        var evento = new EventoNotaFiscalEletronica { NumeroOrdem = 501, EventoOid = tipo, UsuarioOid = 1, DataHoraEvento = new DateTime(2026, 3, 6) };
        db.EventosNotaFiscalEletronica.Add(evento);
        // This save must come before the detail is added, because it assigns evento.Id, which the
        // detail uses as its foreign key.
        db.SaveChanges();
        db.DetalhesEventoNotaFiscalEletronica.Add(new EventoNotaFiscalEletronicaDetalhe
        {
            IdEventoNotaFiscalEletronica = evento.Id, NumeroOrdem = 501, Item = "00002", Quantidade = 1, Unidade = "CX", ValorCBS = 1.5m, ValorIBS = 0.2m
        });
        db.SaveChanges();
        // Clearing the tracker makes later reads and updates load rows from the database instead
        // of reusing the entities added here.
        db.ChangeTracker.Clear();
        return (501, evento.Id);
    }

    [Fact]
    public void ObterDetalhesEventoNFe_ItensDaNotaComODetalheGravado()
    {
        using var db = NovoBanco();
        var (numeroOrdem, eventoId) = GravarNotaEntradaComEvento(db, TipoEventoNotaFiscalEletronica.ItemConsumoPessoal);

        // The expected result lists every item of the note in item order, not just those with a
        // detail.
        var r = new ObterDetalhesEventoNFe().Executar(new ObterDetalhesEventoNFe.Input
        {
            EventoOid = TipoEventoNotaFiscalEletronica.ItemConsumoPessoal, Id = eventoId, NumeroOrdem = numeroOrdem, UsuarioOid = 1
        }, db, new ObterDadosUsuario());

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.Equal(2, r.Resultado.Itens.Count);
        // Item 00001 has no detail, so DetalheId is null, yet it still gets a temporary
        // identifier. Item 00002 carries the note quantity (3) and the detail quantity (1) side by
        // side.
        var semDetalhe = r.Resultado.Itens[0];
        var comDetalhe = r.Resultado.Itens[1];
        Assert.Equal("00001", semDetalhe.Item);
        Assert.Null(semDetalhe.DetalheId);
        Assert.False(string.IsNullOrEmpty(semDetalhe.IdentificadorTemporario));
        Assert.Equal("00002", comDetalhe.Item);
        Assert.NotNull(comDetalhe.DetalheId);
        Assert.Equal(3m, comDetalhe.QuantidadeNotaFiscal);
        Assert.Equal(1m, comDetalhe.QuantidadeDetalhe);
        Assert.Equal(1.5m, comDetalhe.ValorCBSDetalhe);
        Assert.Equal("000123", comDetalhe.NumeroNotaFiscal);
        Assert.Equal(eventoId, comDetalhe.EventoId);
    }

    /// <summary>
    /// Reports the NF-e component as configured without reading any settings, so the cancel path
    /// continues past configuration.
    /// </summary>
    private class ConfigurarComponenteNFeAceito : IConfigurarComponenteNFe
    {
        public ResultadoOperacao<ConfigurarComponenteNFe.Output> Executar(ConfigurarComponenteNFe.Input input, EnterpriseDBContext dbContext, IObterFusoHorarioUTC obterFusoHorarioUTC)
            => ResultadoOperacao<ConfigurarComponenteNFe.Output>.Sucesso(new ConfigurarComponenteNFe.Output { Configurou = true });
    }

    /// <summary>
    /// Fixes the database clock, so the time recorded by the cancel does not depend on when the
    /// test runs.
    /// </summary>
    private class DataHoraFixa : IObterDataHoraBD
    {
        public DateTime Executar(EnterpriseDBContext dbContext) => new DateTime(2026, 3, 10, 14, 30, 0);
    }

    /// <summary>
    /// Builds a SEFAZ event reply in which the lot-level status is fixed and the inner infEvento
    /// status, reason and protocol come from the arguments. The rejection test shows that the
    /// cancel reads the inner values. An empty protocol leaves nProt empty.
    /// </summary>
    private static string RetornoSefaz(string cStat, string motivo, string protocolo) =>
        "<nfeResultMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4\"><retEnvEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\">" +
        "<cStat>128</cStat><xMotivo>Lote de Evento Processado</xMotivo><retEvento><infEvento>" +
        $"<cStat>{cStat}</cStat><xMotivo>{motivo}</xMotivo><tpEvento>110001</tpEvento><dhRegEvento>2026-03-10T14:31:00-03:00</dhRegEvento><nProt>{protocolo}</nProt>" +
        "</infEvento></retEvento></retEnvEvento></nfeResultMsg>";

    [Fact]
    public void CancelarEventoNFe_EventoAutorizado_GravaCancelamentoEHistorico()
    {
        using var db = NovoBanco();
        var (_, eventoId) = GravarNotaEntradaComEvento(db, TipoEventoNotaFiscalEletronica.ItemConsumoPessoal);
        var evento = db.EventosNotaFiscalEletronica.Single(p => p.Id == eventoId);
        // These two fields mark the event as authorized. Without them the cancel validation
        // returns "Evento não consta como autorizado.", and the protocol set here must be quoted
        // back in the TX2.
        evento.DataHoraAutorizacao = new DateTime(2026, 3, 7);
        evento.NumeroProtocoloRetorno = "135260000000001";
        db.SaveChanges();
        db.ChangeTracker.Clear();
        // The component keeps each TX2 it is given in Tx2Enviados, and it answers with the reply
        // built from the status, reason and protocol passed here.
        var componente = new ComponenteNFeSubstituto { CNPJ = "12345678000199", RetornoSefaz = _ => RetornoSefaz("135", "Evento registrado e vinculado a NF-e", "135260000000099") };

        var r = new CancelarEventoNFe().Executar(new CancelarEventoNFe.Input { EventoId = eventoId, UsuarioOid = 1 }, db, new TransactionContext(),
            componente, new ConfigurarComponenteNFeAceito(), new GravarHistoricoEventoNFe(), new DataHoraFixa(), new ObterFusoHorarioUTC());

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.True(r.Resultado.Sucesso);
        // Exactly one TX2 must be sent, and it must carry the event types and the original
        // protocol set above.
        var tx2 = Assert.Single(componente.Tx2Enviados);
        Assert.Contains("tpEvento=110001", tx2);
        Assert.Contains("tpEventoAut=211120", tx2);
        Assert.Contains("nProtEvento=135260000000001", tx2);
        // AsNoTracking forces a fresh read, because the use case wrote through this same context.
        var cancelado = db.EventosNotaFiscalEletronica.AsNoTracking().Single(p => p.Id == eventoId);
        Assert.Equal("135260000000099", cancelado.NumeroProtocoloCancelamento);
        Assert.NotNull(cancelado.DataHoraCancelamento);
        // A successful cancel writes exactly one history row for the event.
        Assert.Single(db.HistoricosEventoNotaFiscalEletronica.AsNoTracking().Where(p => p.IdEventoNotaFiscalEletronica == eventoId));
    }

    [Fact]
    public void CancelarEventoNFe_RejeitadoPelaSefaz_DevolveMotivoSemCancelar()
    {
        using var db = NovoBanco();
        var (_, eventoId) = GravarNotaEntradaComEvento(db, TipoEventoNotaFiscalEletronica.ItemImobilizado);
        var evento = db.EventosNotaFiscalEletronica.Single(p => p.Id == eventoId);
        evento.DataHoraAutorizacao = new DateTime(2026, 3, 7);
        evento.NumeroProtocoloRetorno = "135260000000001";
        db.SaveChanges();
        db.ChangeTracker.Clear();
        var componente = new ComponenteNFeSubstituto { RetornoSefaz = _ => RetornoSefaz("573", "Rejeicao: Duplicidade de Evento", "") };

        var r = new CancelarEventoNFe().Executar(new CancelarEventoNFe.Input { EventoId = eventoId, UsuarioOid = 1 }, db, new TransactionContext(),
            componente, new ConfigurarComponenteNFeAceito(), new GravarHistoricoEventoNFe(), new DataHoraFixa(), new ObterFusoHorarioUTC());

        // A SEFAZ rejection is not an operation error: Status stays SUCESSO, Resultado.Sucesso is
        // false, and the reason is built as status, " - ", then the reply text (here "573 -
        // Rejeicao: ..."). No cancellation time is stored.
        Assert.Equal(StatusOperacao.SUCESSO, r.Status);
        Assert.False(r.Resultado.Sucesso);
        Assert.Equal("573 - Rejeicao: Duplicidade de Evento", r.Resultado.MotivoRejeicaoSefaz);
        Assert.Null(db.EventosNotaFiscalEletronica.AsNoTracking().Single(p => p.Id == eventoId).DataHoraCancelamento);
    }

    /// <summary>
    /// User 5 is rejected even when the event does not exist, so the user error comes first. After
    /// it come a missing event, an event never authorized, and an event already cancelled.
    /// </summary>
    [Theory]
    [InlineData(5, false, false, "ID [5] do usuário é inválido.")]
    [InlineData(1, false, false, "ID do evento [99] não localizado.")]
    [InlineData(1, true, false, "Evento não consta como autorizado.")]
    [InlineData(1, true, true, "Evento já consta como cancelado.")]
    public void CancelarEventoNFe_Validacoes(int usuarioOid, bool eventoExiste, bool jaCancelado, string mensagem)
    {
        using var db = NovoBanco();
        // Id 99 is never seeded, so it is the missing event whenever eventoExiste is false.
        var eventoId = 99;
        if (eventoExiste)
        {
            eventoId = GravarNotaEntradaComEvento(db, TipoEventoNotaFiscalEletronica.ItemConsumoPessoal).eventoId;
            if (jaCancelado)
            {
                var evento = db.EventosNotaFiscalEletronica.Single(p => p.Id == eventoId);
                evento.DataHoraAutorizacao = new DateTime(2026, 3, 7);
                evento.NumeroProtocoloRetorno = "1";
                evento.DataHoraCancelamento = new DateTime(2026, 3, 8);
                evento.NumeroProtocoloCancelamento = "2";
                db.SaveChanges();
            }
        }

        // An empty component is enough, because every row fails validation before anything is
        // sent.
        var r = new CancelarEventoNFe().Executar(new CancelarEventoNFe.Input { EventoId = eventoId, UsuarioOid = usuarioOid }, db, new TransactionContext(),
            new ComponenteNFeSubstituto(), new ConfigurarComponenteNFeAceito(), new GravarHistoricoEventoNFe(), new DataHoraFixa(), new ObterFusoHorarioUTC());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    // ---- PDV: operador de caixa e arquivos PAF-NFC-e ----

    [Theory]
    [InlineData(0, "001", "ECF", "Oid do caixa deve ser maior que zero.")]
    [InlineData(10, "", "ECF", "Deve ser informado o código do operador.")]
    [InlineData(10, "001", "XYZ", "Deve ser informado o módulo (ECF ou CKO).")]
    [InlineData(10, "001", "CKO", "Caixa não encontrado 10")]
    public void ObterStatusOperadorCaixa_Validacoes(int oidCaixa, string operador, string modulo, string mensagem)
    {
        using var db = NovoBanco();

        // The rows check, in order: a caixa OID of zero, a blank operator, a module other than ECF
        // or CKO, and finally a well-formed request for caixa 10, which the empty database does
        // not hold.
        var r = new ObterStatusOperadorCaixa().Executar(new ObterStatusOperadorCaixaInput { OidCaixa = oidCaixa, Operador = operador, Modulo = modulo }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    [Fact]
    public void GerarArquivosPAFNFCe_FilialInexistente_VoltaErro()
    {
        using var db = NovoBanco();

        // Filial 999 does not exist in the fresh database. Only the ERRO status is checked, not
        // the message.
        var r = new GerarArquivosPAFNFCe().Executar("RegPAFNFCe", 999, new DateTime(2026, 1, 1), new DateTime(2026, 1, 31),
            "", "PAF.EXE", "", "", db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
    }

    // ---- Ativo fixo / CIAP ----

    [Theory]
    [InlineData(5, "01", 3, 2026, "ID [5] do usuário é inválido.")]
    [InlineData(1, null, 3, 2026, "Informe ao menos uma filial.")]
    [InlineData(1, "01", 3, 226, "Informe o ano com 4 dígitos.")]
    [InlineData(1, "01", 13, 2026, "Mês inválido.")]
    public void CadastrarPatrimonioPendente_Validacoes(int usuarioOid, string filial, int mes, int ano, string mensagem)
    {
        using var db = NovoBanco();

        // A null filial becomes an empty list, which triggers the "at least one filial" rule. Year
        // 226 fails the four-digit rule and month 13 fails the month rule, while user 5 is refused
        // before any of those.
        var r = ExecutarCadastroPatrimonio(db, new CadastrarPatrimonioPendente.Input
        {
            UsuarioOid = usuarioOid, CodigosFiliais = filial == null ? new List<string>() : new List<string> { filial }, Mes = mes, Ano = ano
        });

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains(mensagem, r.Erro.Mensagem);
    }

    [Fact]
    public void CadastrarPatrimonioPendente_SemItensPendentes_Processa()
    {
        using var db = NovoBanco();

        // With nothing pending for the period the run succeeds, reports Processado, and writes no
        // fixed-asset rows.
        var r = ExecutarCadastroPatrimonio(db, new CadastrarPatrimonioPendente.Input { UsuarioOid = 1, CodigosFiliais = new List<string> { "01" }, Mes = 3, Ano = 2026 });

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.True(r.Resultado.Processado);
        Assert.Empty(db.CadastroItensAtivoFixo.AsNoTracking());
    }

    // Como VerificarInconsistenciasCadastroAutomaticoPatrimonio busca as inconsistências: só pelos Ids, sem mês e ano
    [Fact]
    public void BuscarInconsistenciasCiap_SoPelosIdsSemPeriodo_Busca()
    {
        using var db = NovoBanco();

        // Ids 1 and 2 are not seeded, so the expected answer is an empty list rather than an
        // error.
        var r = new BuscarInconsistenciasCiap().Executar(new BuscarInconsistenciasCiap.Input { Ids = new List<int> { 1, 2 } }, db);

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.Empty(r.Resultado.Inconsistencias);
    }

    /// <summary>
    /// Builds CadastrarPatrimonioPendente with concrete definers for the accounting and managerial
    /// charts and for the CIAP credit and debit accounts, plus the fixed clock and the
    /// inconsistency checker. The third argument is passed as null.
    /// </summary>
    private static ResultadoOperacao<CadastrarPatrimonioPendente.Output> ExecutarCadastroPatrimonio(EnterpriseDBContext db, CadastrarPatrimonioPendente.Input input)
        => new CadastrarPatrimonioPendente().Executar(input, db, null, new DataHoraFixa(), new DefinirPlanoContaContabil(), new DefinirContaPlanoContaContabil(),
            new DefinirPlanoContaGerencial(), new DefinirContaPlanoContaGerencial(), new DefinirContaCreditoCiap(), new DefinirContaDebitoCiap(),
            new VerificarInconsistenciasCadastroAutomaticoPatrimonio());

    // ---- Empacotadores Fox de ativo fixo e evento NF-e ----

    [Fact]
    public void Fox_CadastrarPatrimonioPendente_MesInvalido_MonitorTerminaComErro()
    {
        // No context is opened here: the Fox wrapper opens its own context on the database that
        // was just reset.
        AmbienteDeTeste.NovoBancoSqlite();
        // vetor do Fox: base 1
        var vetorFox = Array.CreateInstance(typeof(object), new[] { 1 }, new[] { 1 });
        // Index 1 is the first slot of the one-based array, so it holds the single filial code.
        vetorFox.SetValue("01", 1);
        object filiais = vetorFox;

        // Month 13 is invalid, yet the wrapper still returns SUCESSO, because it hands back a
        // progress monitor and the validation error shows up only in the monitor's result.
        var r = new Enterprise.Fox.UseCases.AtivoFixo.CadastrarPatrimonioPendente().Executar(1, ref filiais, 13, 2026, false);

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        var monitor = Assert.IsType<Enterprise.Fox.Base.MonitorProgresso>(r.Resultado);
        // SpinUntil polls Finalizado for up to 60 seconds, and the assertion fails if the run
        // never finishes.
        Assert.True(SpinWait.SpinUntil(() => monitor.Finalizado, TimeSpan.FromSeconds(60)));
        Assert.Equal(StatusOperacao.ERRO, monitor.Resultado.Status);
        Assert.Contains("Mês inválido.", monitor.Resultado.Erro.Mensagem);
    }

    [Fact]
    public void Fox_ObterDetalhesEventoNFe_DevolveCursorDosItens()
    {
        // The seeding context is disposed before the Fox call, so the wrapper reads saved rows
        // through its own context.
        using (var db = NovoBanco())
        {
            GravarNotaEntradaComEvento(db, TipoEventoNotaFiscalEletronica.ItemConsumoPessoal);
        }

        // Order 501 and user 1 match the rows the helper seeded. Only a non-null result is
        // checked, not the cursor contents.
        var r = new Enterprise.Fox.UseCases.EventoNFe.ObterDetalhesEventoNFe().Executar(TipoEventoNotaFiscalEletronica.ItemConsumoPessoal, DBNull.Value, 501, 1, false);

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.NotNull(r.Resultado);
    }

    [Fact]
    public void Fox_CancelarEventoNFe_SemComponenteTecnoSpeed_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();

#pragma warning disable CA1416 // empacotador marcado para Windows: aqui o componente COM não existe
        var r = new Enterprise.Fox.UseCases.EventoNFe.CancelarEventoNFe().Executar(1, 1, false);
#pragma warning restore CA1416

        // Only the status is asserted.
        Assert.Equal(StatusOperacao.ERRO, r.Status);
    }
}
