/*
 * Drives single cycles and the run-until-cancelled loop over scripted services, fake printers and
 * a recording observer. The tests cover printed PDFs, raw label data, rows reserved by another
 * monitor, print failures recorded in history without conclusion, fallback to the Windows default
 * printer, and the backoff schedule while the database is unreachable. Each test overrides one
 * service operation or printer behavior and leaves the rest to the three-item fake.
 */
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Servicos;
using Enterprise.UseCases.MonitorImpressaoDanfe;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// O ciclo de monitoramento: listar a fila, reservar, preparar o DANFE (PDF ou raw), imprimir,
/// gravar o histórico e concluir; a conexão perdida e a espera progressiva.
/// </summary>
public class CicloTests
{
    /// <summary>
    /// Branch 01 is fixed and the configuration is built from in-memory ini bytes, so tests vary
    /// only the printer name and copy count; an empty name is written as an empty value.
    /// </summary>
    private static ConfiguracaoDoMonitor Configuracao(string impressora = "HP-Expedicao", int vias = 1) =>
        LeitorMuConfigNfe.Interpretar(ArquivoIni.Interpretar(System.Text.Encoding.UTF8.GetBytes(
            $"[FILIALNFE]\r\nFilial=01\r\n[IMPRESSAO]\r\nDanfe={impressora}\r\nNumeroDeVias={vias}\r\n")));

    [Fact]
    public async Task CicloImprimeOPdfGravaOHistoricoEConcluiCadaLinha()
    {
        var servicos = new ServicosRoteirizados();
        var impressor = new ImpressorDeDanfeFalso();
        var observador = new ObservadorGravador();
        var ciclo = new CicloDoMonitor(servicos, impressor, Configuracao(vias: 2), observador);

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(MotivoDoFimDoCiclo.Completo, resultado.Motivo);
        Assert.Equal(3, resultado.Impressas);
        Assert.Equal(0, resultado.Falhas);
        // The configured copy count of 2 reaches every print job, together with the configured
        // printer.
        Assert.All(impressor.Impressoes, i => Assert.Equal(("HP-Expedicao", 2), (i.Impressora, i.Vias)));
        Assert.Equal(3, impressor.Impressoes.Count);
        // Rows are concluded in queue order, and the fake's queue ends empty.
        Assert.Equal(new long[] { 1001, 1002, 1003 }, servicos.Concluidas);
        Assert.Empty(servicos.Base.Fila);
        Assert.All(servicos.Base.Historico, h => Assert.Equal(EventoDoHistoricoDeImpressao.Concluida, h.Evento));
        // Observer entries take the form "order number, space, status".
        Assert.Contains("1001 Imprimindo...", observador.Eventos);
        Assert.Contains("1001 Concluído", observador.Eventos);
    }

    [Fact]
    public async Task DanfeZplVaiParaOImpressorRawComOConteudoPreparado()
    {
        var servicos = new ServicosRoteirizados();
        var zpl = System.Text.Encoding.ASCII.GetBytes("^XA^FO50,50^FDDANFE^FS^XZ");
        // Preparation returns ZPL output and an empty PDF array; the cycle must route by output
        // type to the raw printer, and the printer named in the prepared result, not the
        // configured one, receives the data.
        servicos.Preparo = p => ResultadoServico<DanfePreparado>.Ok(new DanfePreparado(
            "SimplificadoZebra", 1, "ZEBRA-GK420", Array.Empty<byte>(), "501", TipoSaidaDanfe.Zpl, zpl));
        var impressor = new ImpressorDeDanfeFalso();
        var raw = new ImpressorRawDeDanfeFalso();
        var ciclo = new CicloDoMonitor(servicos, impressor, Configuracao(), impressorRaw: raw);

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(3, resultado.Impressas);
        Assert.Empty(impressor.Impressoes);
        Assert.Equal(3, raw.Envios.Count);
        Assert.All(raw.Envios, e => Assert.Equal(("ZEBRA-GK420", TipoSaidaDanfe.Zpl), (e.Impressora, e.Tipo)));
        Assert.Equal(zpl, raw.Envios[0].Conteudo);
        // Each history entry for raw output carries the label flag.
        Assert.All(servicos.Base.Historico, h => Assert.True(h.EtiquetaZebra));
    }

    [Fact]
    public async Task LinhaReservadaPorOutroMonitorNaoEImpressaNemConcluida()
    {
        var servicos = new ServicosRoteirizados();
        // Valor false for 1002 simulates another monitor holding the row; the other numbers still
        // reserve through the fake.
        servicos.Reserva = numOrd => numOrd == 1002 ? ResultadoServico<bool>.Ok(false) : servicos.Base.ReservarLinha(numOrd);
        var impressor = new ImpressorDeDanfeFalso();
        var ciclo = new CicloDoMonitor(servicos, impressor, Configuracao());

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        // 1002 counts as not reserved, not as a failure, and is neither printed nor concluded.
        Assert.Equal(2, resultado.Impressas);
        Assert.Equal(1, resultado.NaoReservadas);
        Assert.Equal(new long[] { 1001, 1003 }, servicos.Concluidas);
    }

    [Theory]
    [InlineData("falha da impressora", "Falha")]
    [InlineData("impressora inexistente", "FilaInacessivel")]
    public async Task FalhaNaImpressaoGravaOHistoricoDaFalhaENaoConcluiALinha(string caso, string evento)
    {
        var servicos = new ServicosRoteirizados();
        var impressor = new ImpressorDeDanfeFalso();
        // Out of paper leads to the Falha event; a missing printer leads to FilaInacessivel.
        if (caso == "falha da impressora")
            impressor.FalhaPara = _ => "Sem papel";
        else
            impressor.SemImpressoraPara = _ => true;
        var observador = new ObservadorGravador();
        // Nome com '\' não cai na impressora padrão do Windows.
        var ciclo = new CicloDoMonitor(servicos, impressor, Configuracao(@"\\servidor\HP"), observador);

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        // With no fallback, all three rows fail, none is concluded and every history entry carries
        // this case's event.
        Assert.Equal(0, resultado.Impressas);
        Assert.Equal(3, resultado.Falhas);
        Assert.Empty(servicos.Concluidas);
        Assert.All(servicos.Base.Historico, h => Assert.Equal(Enum.Parse<EventoDoHistoricoDeImpressao>(evento), h.Evento));
        Assert.Contains("1001 Falha na impressão do Danfe", observador.Eventos);
    }

    [Fact]
    public async Task ImpressoraComNomeSimplesInexistenteSaiNaPadraoDoWindows()
    {
        var servicos = new ServicosRoteirizados();
        // The fake reports only the configured name as missing and names a default; because the
        // name has no backslash, every job goes to that default and the observer records the
        // substitution once.
        var impressor = new ImpressorDeDanfeFalso { SemImpressoraPara = i => i == "HP-Sumiu", ImpressoraPadrao = "PDF24" };
        var observador = new ObservadorGravador();
        var ciclo = new CicloDoMonitor(servicos, impressor, Configuracao("HP-Sumiu"), observador);

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(3, resultado.Impressas);
        Assert.All(impressor.Impressoes, i => Assert.Equal("PDF24", i.Impressora));
        Assert.Contains("padrão HP-Sumiu->PDF24", observador.Eventos);
    }

    [Fact]
    public async Task PreparoSemImpressoraE0021AvisaEFalhaALinha()
    {
        var servicos = new ServicosRoteirizados();
        // E0021 from preparation is reported as an unavailable printer with the configured name,
        // empty here, hence the trailing space in the expected event.
        servicos.Preparo = _ => ResultadoServico<DanfePreparado>.Erro("E0021", "Nenhuma impressora definida.");
        var observador = new ObservadorGravador();
        var ciclo = new CicloDoMonitor(servicos, new ImpressorDeDanfeFalso(), Configuracao(""), observador);

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(3, resultado.Falhas);
        Assert.Contains("impressora indisponível ", observador.Eventos);
        Assert.Empty(servicos.Concluidas);
    }

    [Fact]
    public async Task ConexaoPerdidaEsperaCadaVezMaisAte30sEVoltaAoNormalQuandoOBancoResponde()
    {
        var servicos = new ServicosRoteirizados();
        int listagens = 0;
        // The first seven listings report a lost connection and the eighth and later ones succeed.
        servicos.Fila = c => ++listagens <= 7
            ? ResultadoServico<IReadOnlyList<ItemDaFila>>.SemConexao("A conexão com o servidor caiu.")
            : servicos.Base.ListarFila(c);
        var observador = new ObservadorGravador();
        var esperas = new List<TimeSpan>();
        using var cancelamento = new CancellationTokenSource();
        var ciclo = new CicloDoMonitor(servicos, new ImpressorDeDanfeFalso(), Configuracao(), observador,
            aguardar: (tempo, ct) =>
            {
                esperas.Add(tempo);
                // The ninth wait cancels the token, which ends ExecutarAteCancelarAsync; the waits
                // themselves return at once.
                if (esperas.Count == 9) cancelamento.Cancel();
                return Task.CompletedTask;
            });

        await ciclo.ExecutarAteCancelarAsync(cancelamento.Token);

        // Seven failures give waits doubling from 1 second and capped at 30 (16 doubled would be
        // 32); after the listing succeeds the waits drop back to 1 second and the failure wait
        // resets to the normal interval.
        Assert.Equal(new double[] { 1, 2, 4, 8, 16, 30, 30, 1, 1 }, esperas.Select(e => e.TotalSeconds));
        Assert.Contains("conexão restabelecida", observador.Eventos);
        // The loop ran two successful cycles but the second found the queue empty, so there are
        // only three conclusions.
        Assert.Equal(3, servicos.Concluidas.Count);
        Assert.Equal(CicloDoMonitor.IntervaloEntreCiclos, ciclo.ProximaEsperaDeFalha);
    }

    [Fact]
    public async Task ConexaoPerdidaNoMeioDaLinhaEncerraOCicloSemConcluir()
    {
        var servicos = new ServicosRoteirizados();
        // A lost connection while preparing the first row stops the cycle there: one failure, no
        // conclusion, and the first backoff of 1 second.
        servicos.Preparo = _ => ResultadoServico<DanfePreparado>.SemConexao("timeout");
        var ciclo = new CicloDoMonitor(servicos, new ImpressorDeDanfeFalso(), Configuracao());

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(MotivoDoFimDoCiclo.ConexaoPerdidaNoItem, resultado.Motivo);
        Assert.Equal(TimeSpan.FromSeconds(1), resultado.EsperaAntesDeTentarDeNovo);
        Assert.Equal(1, resultado.Falhas);
        Assert.Empty(servicos.Concluidas);
    }
}
