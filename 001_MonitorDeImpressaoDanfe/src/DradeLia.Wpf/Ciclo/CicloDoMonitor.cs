/*
 * Runs the DANFE print queue. Each ExecutarCicloAsync call lists the queue through a
 * ConsultaDaFila built from the configuration, then groups the items by NumOrd. For each group it
 * reserves the row, prepares and prints each DANFE as PDF or raw, writes the print history and
 * concludes the row. A one-slot semaphore lets only one cycle run at a time, and the cycle itself
 * runs on the thread pool. Three things count as a connection failure: a failed listing, a
 * connection lost mid-group, or an unexpected exception in the loop. Each one advances a doubling
 * wait capped at EsperaMaxima, which ExecutarAteCancelarAsync awaits before trying again; the next
 * successful listing resets it. The observer and the log are told of loads, status changes,
 * printer problems and connection changes.
 */
using System.Diagnostics;
using Enterprise.UseCases.MonitorImpressaoDanfe;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.Servicos;

namespace DradeLia.Wpf.Ciclo
{
    /// <summary>
    /// Como o ciclo terminou — usado para decidir o retentar e para o <see cref="ResultadoDoCiclo"/>.
    /// </summary>
    public enum MotivoDoFimDoCiclo
    {
        /// <summary>Todos os itens da fila foram tratados.</summary>
        Completo,
        /// <summary>O monitor foi finalizado no meio do ciclo.</summary>
        Cancelado,
        /// <summary>A listagem da fila falhou; a conexão está caída.</summary>
        FalhaNaListagem,
        /// <summary>A conexão caiu no meio do processamento de uma linha.</summary>
        ConexaoPerdidaNoItem,
    }

    /// <summary>
    /// O ciclo de monitoramento, um único passo por chamada de
    /// <see cref="ExecutarCicloAsync"/> — o monitor monta o próprio laço com ele e o
    /// cancelamento.
    /// </summary>
    /// <remarks>
    /// O histórico da impressão só é gravado depois de a impressão ter sido tentada, e a conexão
    /// caída encerra o ciclo com uma espera progressiva antes da próxima tentativa.
    /// </remarks>
    public sealed class CicloDoMonitor
    {
        /// <summary>Intervalo entre ciclos normais.</summary>
        public static readonly TimeSpan IntervaloEntreCiclos = TimeSpan.FromSeconds(1);

        /// <summary>Teto das esperas de reconexão progressivas.</summary>
        public static readonly TimeSpan EsperaMaxima = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Shown to the observer when a failed listing carries a blank message.
        /// </summary>
        private const string MensagemFalhaAoConsultarAFila = "Falha ao consultar a fila.";
        /// <summary>
        /// Detail reported when a group ends with a lost connection.
        /// </summary>
        private const string MensagemConexaoPerdidaNaLinha = "Conexão perdida durante o processamento da linha.";

        private readonly IServicosDoMonitor _servicos;
        private readonly IImpressorDeDanfe _impressor;
        private readonly IImpressorRawDeDanfe _impressorRaw;
        private readonly ConfiguracaoDoMonitor _configuracao;
        private readonly IObservadorDoCiclo _observador;
        private readonly ILogDoMonitor _log;
        /// <summary>
        /// Both waits of the loop go through this delegate: the interval between cycles and the
        /// reconnection wait. It defaults to Task.Delay.
        /// </summary>
        private readonly Func<TimeSpan, CancellationToken, Task> _aguardar;
        /// <summary>
        /// One slot: a second caller waits for the running cycle to finish. EmAndamento reads
        /// CurrentCount 0 as busy.
        /// </summary>
        private readonly SemaphoreSlim _umCicloPorVez = new(1, 1);

        /// <summary>
        /// Set by AvancarEspera and cleared by the next successful listing, which also raises
        /// ConexaoRestabelecida exactly once per failure streak.
        /// </summary>
        private bool _emFalha;
        /// <summary>
        /// Starts at the one-second interval and doubles per failure up to 30 s. The waits returned
        /// run 1, 2, 4, 8, 16, 30, 30 seconds.
        /// </summary>
        private TimeSpan _proximaEspera = IntervaloEntreCiclos;

        /// <param name="aguardar">A espera entre ciclos e durante o retentar; substituível para o teste.</param>
        public CicloDoMonitor(
            IServicosDoMonitor servicos,
            IImpressorDeDanfe impressor,
            ConfiguracaoDoMonitor configuracao,
            IObservadorDoCiclo? observador = null,
            ILogDoMonitor? log = null,
            Func<TimeSpan, CancellationToken, Task>? aguardar = null,
            IImpressorRawDeDanfe? impressorRaw = null)
        {
            _servicos = servicos;
            _impressor = impressor;
            // Optional collaborators are replaced by a fake raw printer and null observer/log
            // instances, so the methods below never check for null.
            _impressorRaw = impressorRaw ?? new ImpressorRawDeDanfeFalso();
            _configuracao = configuracao;
            _observador = observador ?? ObservadorNulo.Instancia;
            _log = log ?? LogNulo.Instancia;
            _aguardar = aguardar ?? ((tempo, ct) => Task.Delay(tempo, ct));
        }

        /// <summary>
        /// <c>true</c> enquanto um ciclo está em execução.
        /// </summary>
        public bool EmAndamento => _umCicloPorVez.CurrentCount == 0;

        /// <summary>A espera atual, sob falha de conexão; volta a <see cref="IntervaloEntreCiclos"/> assim que a conexão volta.</summary>
        public TimeSpan ProximaEsperaDeFalha => _proximaEspera;

        /// <summary>
        /// Um ciclo em segundo plano, com o cancelamento do monitor — é o laço real: o ciclo roda,
        /// respeita a espera do resultado e, se sai pela conexão, faz o retentar acontecer aqui,
        /// onde só <paramref name="cancelamento"/> pode interromper a espera.
        /// </summary>
        public async Task ExecutarAteCancelarAsync(CancellationToken cancelamento)
        {
            // Cancellation is checked before each cycle as well as during the cycle and the wait.
            while (!cancelamento.IsCancellationRequested)
            {
                ResultadoDoCiclo resultado;
                try
                {
                    // Cancellation ends the loop; any other exception is handled below like a
                    // listing failure.
                    resultado = await ExecutarCicloAsync(cancelamento).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception erro)
                {
                    _log.Erro("Exceção inesperada no ciclo do monitor.", erro);
                    // An unexpected exception also advances the backoff, so repeated exceptions
                    // slow the loop down instead of retrying every second.
                    var espera = AvancarEspera();
                    resultado = new ResultadoDoCiclo(
                        MotivoDoFimDoCiclo.FalhaNaListagem, 0, 0, 0, erro.Message, espera);
                    _observador.ConexaoPerdida(erro.Message, espera);
                }

                // A cancelled cycle exits at once, without waiting.
                if (resultado.Motivo == MotivoDoFimDoCiclo.Cancelado)
                {
                    break;
                }

                // Completed cycles carry no wait and use the 1 s interval. Connection failures
                // carry the backoff value.
                var esperaAteOProximoCiclo = resultado.EsperaAntesDeTentarDeNovo ?? IntervaloEntreCiclos;
                try
                {
                    await _aguardar(esperaAteOProximoCiclo, cancelamento).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Um passo do ciclo: lista a fila, reserva e imprime os grupos, avisa o observador a cada
        /// mudança e devolve o resultado. A espera entre ciclos fica por conta de quem chama.
        /// </summary>
        public async Task<ResultadoDoCiclo> ExecutarCicloAsync(CancellationToken cancelamento)
        {
            // Acquiring with CancellationToken.None cannot throw a cancellation, so the finally
            // below always releases a slot that was actually taken. Cancellation is checked only
            // once the slot is held.
            await _umCicloPorVez.WaitAsync(CancellationToken.None).ConfigureAwait(false);
            try
            {
                if (cancelamento.IsCancellationRequested)
                {
                    return new ResultadoDoCiclo(MotivoDoFimDoCiclo.Cancelado, 0, 0, 0, "", default);
                }

                // The service and printer calls are synchronous, so they run on the thread pool.
                // The semaphore is released only after the work finishes.
                return await Task.Run(() => ExecutarCiclo(cancelamento)).ConfigureAwait(false);
            }
            finally
            {
                _umCicloPorVez.Release();
            }
        }

        private ResultadoDoCiclo ExecutarCiclo(CancellationToken cancelamento)
        {
            var cronometro = Stopwatch.StartNew();
            var filtro = new ConsultaDaFila(_configuracao.Filiais, _configuracao.DigitosNumOrd);
            ResultadoServico<IReadOnlyList<ItemDaFila>> consulta;
            try
            {
                // An exception from the listing becomes a SemConexao result, so it takes the same
                // backoff path as a failed result.
                consulta = _servicos.ListarFila(filtro);
            }
            catch (Exception erro)
            {
                consulta = ResultadoServico<IReadOnlyList<ItemDaFila>>.SemConexao(erro.Message);
                _log.Erro("Exceção ao listar a fila.", erro);
            }

            // A successful result with a null list is also treated as a listing failure.
            if (!consulta.Sucesso || consulta.Valor is null)
            {
                _log.Aviso($"Listagem da fila falhou ({consulta.CodigoErro}): {consulta.Mensagem}");
                var espera = AvancarEspera();

                // Only the observer gets the fallback text; the log and the returned result keep
                // the original message, even when it is blank.
                _observador.ConexaoPerdida(
                    string.IsNullOrWhiteSpace(consulta.Mensagem) ? MensagemFalhaAoConsultarAFila : consulta.Mensagem,
                    espera);
                return new ResultadoDoCiclo(MotivoDoFimDoCiclo.FalhaNaListagem, 0, 0, 0, consulta.Mensagem, espera);
            }

            // Runs only on the first good listing after a failure: it resets the wait to 1 s and
            // reports the recovery once.
            if (_emFalha)
            {
                _emFalha = false;
                _proximaEspera = IntervaloEntreCiclos;
                _observador.ConexaoRestabelecida();
                _log.Info("Conexão restabelecida.");
            }

            var itens = consulta.Valor;
            _observador.FilaCarregada(itens);

            var impressos = 0;
            var falhos = 0;
            var naoReservados = 0;
            var motivo = MotivoDoFimDoCiclo.Completo;
            var detalheDaConexao = "";
            TimeSpan? esperaDeReconexao = null;

            // One group per NumOrd, so each row is reserved and concluded once, however many
            // DANFEs it holds. GroupBy keeps the order in which each NumOrd first appears.
            foreach (var grupo in itens.GroupBy(i => i.NumOrd).Select(g => g.ToList()))
            {
                // Cancellation is checked only between groups; a group already started runs to its
                // end.
                if (cancelamento.IsCancellationRequested)
                {
                    motivo = MotivoDoFimDoCiclo.Cancelado;
                    break;
                }

                // Prints made before a later failure in the same group still count. For example,
                // if the second of three DANFEs fails, impressos gains 1 and falhos gains 1.
                var resultado = ProcessarGrupo(grupo, out var imp);
                impressos += imp;
                switch (resultado)
                {
                    case ResultadoDoItem.Falhou:
                        falhos++;
                        break;
                    // A group not reserved adds all its items, whereas a failed group adds one to
                    // falhos.
                    case ResultadoDoItem.NaoReservado:
                        naoReservados += grupo.Count;
                        break;
                    // A lost connection counts as a failure, advances the backoff and stops the
                    // cycle after this group.
                    case ResultadoDoItem.ConexaoPerdida:
                        falhos++;
                        motivo = MotivoDoFimDoCiclo.ConexaoPerdidaNoItem;
                        detalheDaConexao = MensagemConexaoPerdidaNaLinha;
                        esperaDeReconexao = AvancarEspera();
                        _observador.ConexaoPerdida(detalheDaConexao, esperaDeReconexao.Value);
                        break;
                }

                // The remaining groups are left for the next cycle, after the reconnection wait.
                if (motivo == MotivoDoFimDoCiclo.ConexaoPerdidaNoItem)
                {
                    break;
                }
            }

            // Reached for Completo, Cancelado and ConexaoPerdidaNoItem. A failed listing returns
            // earlier and never raises CicloTerminado.
            _observador.CicloTerminado(motivo);
            _log.Info($"Ciclo {motivo}: {itens.Count} itens, {impressos} impressos, {falhos} falhas, {naoReservados} não reservados, {cronometro.ElapsedMilliseconds} ms.");
            // esperaDeReconexao stays null unless the connection was lost, so the loop then falls
            // back to the 1 s interval.
            return new ResultadoDoCiclo(motivo, impressos, falhos, naoReservados, detalheDaConexao, esperaDeReconexao);
        }

        private void MarcarGrupo(List<ItemDaFila> grupo, string situacao)
        {
            foreach (var item in grupo)
            {
                _observador.SituacaoAlterada(item, situacao);
            }
        }

        /// <summary>
        /// Reserva a linha e imprime cada uma das suas DANFE. Outro processo na frente devolve
        /// "não reservado" sem erro. A conexão caída devolve conexão perdida, e o ciclo para
        /// até a próxima tentativa.
        /// </summary>
        private ResultadoDoItem ProcessarGrupo(List<ItemDaFila> grupo, out int impressos)
        {
            impressos = 0;
            // Groups come from GroupBy and are never empty, so the first item gives the row's
            // NumOrd.
            var numOrd = grupo[0].NumOrd;

            try
            {
                // The reservation comes before any printing. A successful call with Valor false
                // means another monitor holds the row.
                var reserva = _servicos.ReservarLinha(numOrd);
                if (!reserva.Sucesso)
                {
                    _log.Erro($"NumOrd {numOrd}: reserva falhou ({reserva.CodigoErro}): {reserva.Mensagem}");
                    MarcarGrupo(grupo, "Falha na impressão do Danfe");
                    // The reservation result's connection flag decides whether the cycle stops or
                    // just records a failure.
                    return reserva.ConexaoPerdida ? ResultadoDoItem.ConexaoPerdida : ResultadoDoItem.Falhou;
                }

                if (!reserva.Valor)
                {
                    _log.Info($"NumOrd {numOrd}: já reservado por outro monitor, ignorado.");
                    // Groups held by another monitor are not marked, so their status is left
                    // alone.
                    return ResultadoDoItem.NaoReservado;
                }

                // Marked as printing only after the reservation is confirmed.
                MarcarGrupo(grupo, "Imprimindo...");

                foreach (var item in grupo)
                {
                    // Each DANFE is prepared from the item's own fields plus the configured
                    // default printer, copy count and landscape printer.
                    var preparo = _servicos.PrepararDanfe(new PedidoDePreparo(
                        item.NumOrd,
                        item.Formato,
                        item.Origem,
                        item.ImpressoraDestino,
                        _configuracao.ImpressoraPadrao,
                        _configuracao.NumeroDeVias,
                        item.Filial,
                        _configuracao.ImpressoraPadraoPaisagem));
                    if (!preparo.Sucesso || preparo.Valor is null)
                    {
                        // A preparation error with code E0021 also raises ImpressoraIndisponivel,
                        // with an empty printer name.
                        if (preparo.CodigoErro == "E0021")
                        {
                            _observador.ImpressoraIndisponivel("");
                        }

                        // The first failing item stops the rest of the group, and the row is not
                        // concluded.
                        return FalharGrupo(grupo, "preparo falhou (" + preparo.CodigoErro + "): " + preparo.Mensagem, preparo.ConexaoPerdida);
                    }

                    var danfe = preparo.Valor;
                    if (!string.IsNullOrWhiteSpace(danfe.MensagemDoLeiaute))
                    {
                        _log.Info(danfe.MensagemDoLeiaute);
                    }

                    // PDF output goes to the PDF printer, which gets true unless the model is
                    // "Simplificado". Other output types go to the raw printer, with an empty
                    // array when ConteudoRaw is null.
                    var impressao = danfe.TipoSaida == TipoSaidaDanfe.Pdf
                        ? _impressor.Imprimir(danfe.Pdf, danfe.Impressora, danfe.Vias, danfe.Modelo != "Simplificado")
                        : _impressorRaw.ImprimirRaw(danfe.ConteudoRaw ?? Array.Empty<byte>(), danfe.Impressora, danfe.Vias, danfe.TipoSaida);
                    if (!impressao.Sucesso)
                    {
                        if (impressao.ImpressoraIndisponivel)
                        {
                            _observador.ImpressoraIndisponivel(danfe.Impressora);
                        }

                        // The history is written for the failed attempt too, before the group is
                        // failed.
                        RegistrarHistorico(item, danfe, impressao);
                        return FalharGrupo(grupo, $"impressão falhou: {impressao.Mensagem}", false);
                    }

                    impressos++;
                    RegistrarHistorico(item, danfe, impressao);
                    // A fallback to the default printer raises ImpressoraSubstituidaPelaPadrao in
                    // place of ImpressaoConcluida.
                    if (impressao.UsouImpressoraPadrao)
                    {
                        _observador.ImpressoraSubstituidaPelaPadrao(impressao.ImpressoraConfigurada ?? danfe.Impressora, impressao.ImpressoraPadraoUsada);
                    }
                    else
                    {
                        _observador.ImpressaoConcluida();
                    }
                }

                // The row is concluded only after every DANFE in the group has printed.
                var conclusao = _servicos.ConcluirLinha(numOrd);
                if (!conclusao.Sucesso)
                {
                    return FalharGrupo(grupo, "conclusão falhou (" + conclusao.CodigoErro + "): " + conclusao.Mensagem, conclusao.ConexaoPerdida);
                }

                MarcarGrupo(grupo, "Concluído");
                _log.Info($"NumOrd {numOrd} ({grupo.Count} DANFE(s), nota {grupo[0].NumNota}): impresso e concluído.");
                return ResultadoDoItem.Impresso;
            }
            catch (Exception erro)
            {
                // Exceptions here always count as Falhou, never as a lost connection, so they
                // neither stop the cycle nor advance the backoff.
                _log.Erro($"NumOrd {numOrd}: exceção no processamento.", erro);
                MarcarGrupo(grupo, "Falha na impressão do Danfe");
                return ResultadoDoItem.Falhou;
            }
        }

        private void RegistrarHistorico(ItemDaFila item, DanfePreparado danfe, Impressao.ResultadoDaImpressao impressao)
        {
            try
            {
                // Only Zpl output is marked raw in the history; other raw types are not.
                var raw = danfe.TipoSaida == TipoSaidaDanfe.Zpl;
                var simplificado = danfe.Modelo == "Simplificado";
                // The event is chosen as follows. Success gives Concluida. A failure with the
                // printer unavailable gives FilaInacessivel, but only for non-Zpl output, a model
                // other than "Simplificado" and a printer that NomeDeImpressora.Simples rejects.
                // Any other failure gives Falha.
                var evento = impressao.Sucesso
                    ? EventoDoHistoricoDeImpressao.Concluida
                    : impressao.ImpressoraIndisponivel && !raw && !simplificado && !NomeDeImpressora.Simples(danfe.Impressora ?? "")
                        ? EventoDoHistoricoDeImpressao.FilaInacessivel
                        : EventoDoHistoricoDeImpressao.Falha;

                var pedido = new PedidoDeHistoricoDeImpressao(item.NumOrd, evento, danfe.Impressora ?? "", raw, danfe.Vias);
                var resultado = _servicos.RegistrarHistoricoDeImpressao(pedido);
                // A failed history write is only logged; it never changes the group's result.
                if (!resultado.Sucesso)
                {
                    _log.Aviso($"NumOrd {item.NumOrd}: não foi possível gravar o histórico da impressão ({resultado.CodigoErro}): {resultado.Mensagem}");
                }
            }
            catch (Exception erro)
            {
                _log.Aviso($"NumOrd {item.NumOrd}: exceção ao gravar o histórico da impressão: {erro.Message}");
            }
        }

        private ResultadoDoItem FalharGrupo(List<ItemDaFila> grupo, string detalhe, bool conexaoPerdida)
        {
            _log.Erro($"NumOrd {grupo[0].NumOrd}: {detalhe}");
            MarcarGrupo(grupo, "Falha na impressão do Danfe");
            // The caller's flag decides whether the failure also stops the cycle.
            return conexaoPerdida ? ResultadoDoItem.ConexaoPerdida : ResultadoDoItem.Falhou;
        }

        private TimeSpan AvancarEspera()
        {
            // Marks the failure streak, so the next good listing resets the wait.
            _emFalha = true;
            var espera = _proximaEspera;
            // The current wait is returned and the next one doubles, capped at 30 s. For example,
            // 16 s is returned and the next becomes min(30, 32) = 30 s.
            _proximaEspera = TimeSpan.FromSeconds(Math.Min(EsperaMaxima.TotalSeconds, espera.TotalSeconds * 2));
            return espera;
        }

        /// <summary>
        /// The outcome of one NumOrd group, which ExecutarCiclo adds into its counters.
        /// </summary>
        private enum ResultadoDoItem
        {
            Impresso,
            Falhou,
            NaoReservado,
            ConexaoPerdida,
        }
    }
}
