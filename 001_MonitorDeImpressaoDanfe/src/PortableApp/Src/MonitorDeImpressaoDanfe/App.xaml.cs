using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DradeLia.Wpf.Bandeja;
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.Relatorios;
using DradeLia.Wpf.Servicos;
using DradeLia.Wpf.ViewModels;
using DradeLia.Wpf.Views;
using Enterprise.UseCases.Relatorios;

namespace DradeLia.Wpf
{
    /// <summary>
    /// Ponto de entrada do monitor de impressão.
    /// </summary>
    public partial class App
    {
        private Argumentos _argumentos = new Argumentos();
        private ILogDoMonitor _log = LogNulo.Instancia;
        private PastasDoAplicativo _pastas = PastasDoAplicativo.Padrao();
        private IServicosDoMonitor? _servicos;
        private ResultadoDaInicializacao? _inicializacao;
        private RenderizadorLocal? _renderizador;
        private MainWindow? _janela;
        private SessaoDoMonitor? _sessao;
        private MainViewModel? _modelo;
        private ControladorDaBandeja? _bandeja;
        private IconeDaBandeja? _icone;
        private Window? _janelaDeConfiguracao;
        private JanelaDeLogsUnica? _janelasDeLogs;
        private DispatcherTimer? _temporizadorDoGancho;
        private System.Threading.Timer? _temporizadorDaLimpeza;
        private const string MotivoInstanciaJaAberta = "instância já aberta";
        private const string MensagemDaBandeja = "O monitor continua em execução na bandeja";
        private const string MensagemDoInicioNaBandeja = "Monitor iniciado na bandeja do sistema";

        private static readonly TimeSpan LimiteDeEsperaNoFimDeSessao = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan IntervaloDaLimpeza = TimeSpan.FromDays(1);

        /// <summary>
        /// The base call runs first and the arguments are parsed before anything else, because the
        /// arguments decide which of the two roles this process takes.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _argumentos = Argumentos.Analisar(e.Args);

            // Qualquer exceção não tratada na interface deve encerrar a instância.
            DispatcherUnhandledException += AoOcorrerExcecaoNaInterface;
            // This only logs; the process still terminates after an unhandled exception on a
            // non-UI thread.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
                _log.Erro("Exceção não tratada no processo.", args.ExceptionObject as Exception);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                _log.Erro("Exceção de tarefa não observada.", args.Exception);
                // Once the exception is logged, it is marked observed so the runtime does not
                // escalate it again.
                args.SetObserved();
            };

            // Um único binário implementa os dois papéis; o papel é escolhido pelo argumento da
            // linha de comando.
            if (_argumentos.AplicarConfiguracao != null)
            {
                // The elevated role exits here with the applier's return code before the file log
                // exists, so anything logged on this path goes to LogNulo.
                Shutdown(AplicadorElevado.Executar(_argumentos.AplicarConfiguracao, @"C:\Windows\muconfignfe.ini"));
                return;
            }

            _log = new LogDoMonitor(_pastas.Logs);
            _log.Info($"Monitor {VersaoDoAplicativo.Atual} iniciado (automático: {_argumentos.Automatico}, ciclo único: {_argumentos.CicloUnico}, sem janela: {_argumentos.SemJanela}).");

            try
            {
                Iniciar();
            }
            catch (Exception ex)
            {
                _log.Erro("Falha ao iniciar o monitor.", ex);
                // Any field may still be null at this point; Encerrar only touches them through
                // null checks.
                Encerrar(1);
            }
        }

        private void Iniciar()
        {
            var (servicos, impressor) = CriarDependencias();
            _servicos = servicos;

            _inicializacao = new InicializadorDoMonitor(_argumentos, servicos, _log).Executar();
            var recusa = _inicializacao.Recusa;
            if (recusa != null)
            {
                // Já existir outra instância é o caso comum: alguém procurando o monitor no menu
                // de programas espera que a instância existente apareça na frente. Um início
                // automático ou sem janela não tem a quem mostrar nada.
                if (recusa.Motivo == MotivoInstanciaJaAberta && !_argumentos.Automatico && !_argumentos.SemJanela)
                {
                    InstanciaUnica.PedirParaAbrir(1);
                }
                // The exit code comes from the refusal handler rather than a fixed value.
                Encerrar(TratadorDeRecusa.Tratar(recusa, _argumentos, new ExibidorWpf(), _log));
                return;
            }

            var configuracao = _inicializacao.Configuracao;
            IniciarLimpezaDeTemporarios(configuracao);
            var logotipoPadrao = LeitorDeLogotipo.Ler(@"C:\Windows\renretra.ini");

            // Os parâmetros dependem da configuração já lida (logotipo e casas decimais).
            (_servicos as ServicosDoMonitorEnterprise)?.DefinirParametros(new ParametrosDoDanfe(
                logotipoPadrao,
                configuracao.CasasDecimaisQuantidade,
                configuracao.UsuarioOid,
                configuracao.CasasDecimaisValorUnitario,
                configuracao.TipoLogotipo,
                filial => ResolvedorDeLogotipoDoDanfe.Resolver(
                    configuracao.CaminhoDaLogoDoDanfe, filial, configuracao.TipoLogotipo, logotipoPadrao)));

            _sessao = new SessaoDoMonitor(servicos, _log);
            // The session is registered before any cycle can run; every exit path below ends it
            // through EncerrarSessao.
            _sessao.Registrar(_inicializacao.SessaoOid, configuracao.Filiais, configuracao.VariosMonitores);

            var impressorRaw = InicializadorDoMonitor.CriarImpressorRaw(_argumentos.ServicosFalsos, _log);

            if (_argumentos.SemJanela)
            {
                // The stop file name carries the instance index, so each instance watches only its
                // own file.
                var arquivoDeParada = Path.Combine(_pastas.RaizGravavel, ExecutorSemJanela.NomeDoArquivoDeParada(_inicializacao.Instancia.IndiceNN));
                var executor = new ExecutorSemJanela(CriarCiclo(null, configuracao, servicos, impressor, impressorRaw), _argumentos.CicloUnico, arquivoDeParada, _log);
                // The headless loop runs off the UI thread and is not awaited; its result reaches
                // Shutdown only through the dispatcher below.
                _ = Task.Run(async () =>
                {
                    int codigo;
                    try
                    {
                        codigo = await executor.ExecutarAsync();
                    }
                    catch (Exception ex)
                    {
                        _log.Erro("Falha no modo sem janela.", ex);
                        codigo = 1;
                    }
                    // The session is closed on the worker thread first, so the UI thread is not
                    // blocked by it.
                    EncerrarSessao();
                    // Shutdown has to run on the UI thread, and Invoke waits until it has been
                    // queued there.
                    Dispatcher.Invoke(() => Encerrar(codigo));
                });
                // Headless mode has no window, no tray and no SessionEnding handler.
                return;
            }

            // A new cycle is built for each start, wired to the observer the view model supplies.
            _modelo = new MainViewModel(
                observador => CriarCiclo(observador, configuracao, servicos, impressor, impressorRaw),
                configuracao,
                TituloDaJanela.Montar(configuracao.VariosMonitores, VersaoDoAplicativo.Atual, _inicializacao.Instancia.IndiceNN, DateTime.Today, configuracao.Empresa),
                acao => Dispatcher.BeginInvoke(acao),
                _argumentos.CicloUnico,
                _log);

            // No início automático o monitor não usa a bandeja.
            _bandeja = _argumentos.Automatico
                ? null
                : new ControladorDaBandeja();

            // Closing the session can block, so it runs on the thread pool instead of the UI
            // thread.
            var janela = new MainWindow(_modelo, _log, _bandeja) { AoEncerrar = () => Task.Run(EncerrarSessao) };

            _modelo.AoSolicitarSobre = () => AbrirSobre(janela, configuracao);
            _modelo.AoSolicitarAbrirLogs = () => AbrirLogs(janela);
            _modelo.AoSolicitarConfiguracoes = () => AbrirConfiguracoes(janela, configuracao);
            janela.Closed += (_, _) => Encerrar(0);
            janela.DefinirLogotipo(logotipoPadrao);
            _janela = janela;

            // CriarBandeja may reset _bandeja to null when the icon fails, so the field is read
            // again below.
            if (_bandeja != null)
            {
                CriarBandeja(janela, _modelo, _bandeja, _inicializacao.Instancia);
            }

            SessionEnding += AoFimDeSessao;

            // If the icon could not be created, the window is shown instead of starting hidden
            // with no way back to it.
            if (_argumentos.IniciarNaBandeja && _bandeja != null)
            {
                _bandeja.IniciarOculta();
                _log.Info("Iniciado na bandeja (--iniciar-na-bandeja); janela oculta, o monitor está em execução.");
                _icone?.MostrarBalao("Monitor - Impressão do DANFE", MensagemDoInicioNaBandeja, false);
            }
            else
            {
                janela.Show();
            }

            // Monitoring starts only after the window and tray are set up.
            _modelo.Iniciar();
        }

        private CicloDoMonitor CriarCiclo(
            IObservadorDoCiclo? observador,
            ConfiguracaoDoMonitor configuracao,
            IServicosDoMonitor servicos,
            IImpressorDeDanfe impressor,
            IImpressorRawDeDanfe? impressorRaw)
        {
            return new CicloDoMonitor(servicos, impressor, configuracao, observador, _log, null, impressorRaw);
        }

        private (IServicosDoMonitor, IImpressorDeDanfe) CriarDependencias()
        {
            if (_argumentos.ServicosFalsos)
            {
                // Modo de teste: serviços e impressor falsos, com três itens na fila.
                return (ServicosDoMonitorFalso.ComTresItensNaFila(), new ImpressorDeDanfeFalso());
            }

            var opcoesDoRenderizador = OpcoesDoRenderizadorLocal.Descobrir(_pastas);
            if (opcoesDoRenderizador == null)
            {
                _log.Aviso("JRE/jar do renderizador não encontrados em 'Embarcados'; o PDF do DANFE não poderá ser gerado.");
            }
            // _renderizador is set only for the local renderer, so only that one is disposed on
            // exit.
            IRenderizadorDeRelatorio renderizador = opcoesDoRenderizador != null
                ? _renderizador = new RenderizadorLocal(opcoesDoRenderizador, _log)
                : new RenderizadorIndisponivel(_pastas);

            var servicos = new ServicosDoMonitorEnterprise(renderizador);
            var impressor = new ImpressorDeDanfe(
                _pastas.PdfsTemporarios,
                _log,
                listador: new ListadorDeImpressorasInstaladas());
            return (servicos, impressor);
        }

        private void CriarBandeja(MainWindow janela, MainViewModel modelo, ControladorDaBandeja controlador, InstanciaUnica instancia)
        {
            try
            {
                _icone = new IconeDaBandeja(
                    controlador,
                    $"Monitor - Impressão do DANFE ({instancia.IndiceNN})",
                    () => modelo.Monitorando,
                    janela.Restaurar,
                    () => modelo.ConfiguracoesCommand.Execute(null),
                    AbrirPastaDeLogs,
                    modelo.Pare,
                    modelo.Monitorar,
                    SairDaBandeja);
            }
            catch (Exception ex)
            {
                // Sem ícone não há como sair pelo menu da bandeja; o X da janela volta a encerrar o monitor.
                _log.Erro("Falha ao criar o ícone da bandeja; o X da janela volta a encerrar o monitor.", ex);
                // Later code treats a null _bandeja as "no tray", including the start-hidden check
                // in Iniciar.
                _bandeja = null;
                janela.DesativarBandeja();
                return;
            }

            // O X da janela leva o monitor para a bandeja. A primeira vez mostra um aviso de que
            // ele continua rodando.
            janela.AoIrParaBandeja = primeiraVez =>
            {
                _log.Info("Janela enviada para a bandeja; o monitor continua em execução.");
                if (primeiraVez)
                {
                    _icone?.MostrarBalao("Monitor - Impressão do DANFE", MensagemDaBandeja, false);
                }
            };

            // Um aviso crítico só vira balão quando o controlador da bandeja permite.
            modelo.AoAvisoCritico = texto =>
            {
                if (!controlador.DeveMostrarBalaoCritico())
                {
                    return;
                }
                _log.Info("Balão na bandeja: " + texto);
                _icone?.MostrarBalao("Monitor - Impressão do DANFE", texto, true);
            };

            // Uma segunda instância pede a esta que traga sua janela para a frente.
            instancia.OuvirPedidoDeAbertura(() =>
                Dispatcher.BeginInvoke(new Action(janela.Restaurar)));

            if (_argumentos.GanchoDaBandeja)
            {
                LigarGanchoDeTeste(instancia);
            }
        }

        /// <summary>Gancho de teste: lê comandos de um arquivo e aciona o menu real da bandeja.</summary>
        private void LigarGanchoDeTeste(InstanciaUnica instancia)
        {
            var arquivo = Path.Combine(_pastas.RaizGravavel, GanchoDeTesteDaBandeja.NomeDoArquivo(instancia.IndiceNN));
            _log.Aviso($"Gancho de teste da bandeja LIGADO (--gancho-bandeja): comandos em {arquivo}.");
            // DispatcherTimer ticks run on the UI thread, every 300 ms.
            _temporizadorDoGancho = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _temporizadorDoGancho.Tick += (_, _) =>
            {
                try
                {
                    if (!File.Exists(arquivo))
                    {
                        return;
                    }
                    var conteudo = File.ReadAllText(arquivo);
                    // The file is deleted right after it is read, so each command runs once. If
                    // the delete throws, the command is not run and is read again on the next
                    // tick.
                    File.Delete(arquivo);
                    var acao = GanchoDeTesteDaBandeja.Interpretar(conteudo);
                    if (acao == null)
                    {
                        _log.Aviso($"Gancho da bandeja: comando desconhecido '{conteudo.Trim()}'.");
                        return;
                    }
                    var comando = acao.Value;
                    // The action is queued rather than run inside the tick, which lets the tick
                    // handler return first.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // A missing icon counts as "ignored", the same as a disabled item.
                        var executou = _icone?.Acionar(comando) ?? false;
                        _log.Info($"Gancho da bandeja: {comando} {(executou ? "acionado" : "ignorado (item desabilitado)")}.");
                    }));
                }
                catch (IOException)
                {
                    // A outra instância pode estar gravando o comando agora; tenta de novo no próximo tique.
                }
            };
            _temporizadorDoGancho.Start();
        }

        /// <summary>Remove, em segundo plano, temporários e logs antigos, e agenda a execução diária.</summary>
        private void IniciarLimpezaDeTemporarios(Configuracao.ConfiguracaoDoMonitor configuracao)
        {
            var limpador = new LimpadorDeTemporarios(_pastas, _log);
            // The flag is true only for the run at startup and false for the daily runs.
            void Agendada(bool partida) => limpador.Executar(
                configuracao.DiasDeRetencaoDosTemporarios,
                configuracao.DiasDeRetencaoDosLogs,
                partida);

            // The first cleanup runs at once on the thread pool. The timer fires first after one
            // day, then once a day.
            _ = Task.Run(() => Agendada(true));
            // The timer is kept in a field so it is not collected and can be disposed in Encerrar.
            _temporizadorDaLimpeza = new System.Threading.Timer(_ => Agendada(false), null, IntervaloDaLimpeza, IntervaloDaLimpeza);
        }

        private void AbrirPastaDeLogs() => new AbridorDePastaNoExplorer(_log).Abrir(_pastas.Logs);

        /// <summary>
        /// Abre o visualizador dos logs do monitor. A janela é criada uma única vez e reaproveitada
        /// nas aberturas seguintes.
        /// </summary>
        private void AbrirLogs(Window dono)
        {
            _janelasDeLogs ??= new JanelaDeLogsUnica(() => new LogsWindow(() => _log.CaminhoDoArquivoAtual, AbrirPastaDeLogs));
            _janelasDeLogs.Abrir(dono);
        }

        /// <summary>
        /// Abre o painel "Sobre" com a versão do monitor e, quando puder ser montado, o diagnóstico.
        /// </summary>
        private bool? AbrirSobre(Window dono, ConfiguracaoDoMonitor configuracao)
        {
            string? diagnostico = null;
            try
            {
                // A diagnostic failure is only logged; the About window still opens, without the
                // diagnostic.
                diagnostico = DiagnosticoDoMonitor.Montar(DiagnosticoDoMonitor.Coletar(_argumentos.CaminhoDoIni, configuracao, _pastas));
            }
            catch (Exception ex)
            {
                _log.Aviso("Não foi possível montar o diagnóstico: " + ex.Message);
            }

            var janela = new SobreWindow(VersaoDoAplicativo.Atual, configuracao.Empresa, diagnostico: diagnostico);
            // A hidden owner would place the dialog where the hidden window is, so it is centred
            // on the screen instead.
            if (dono.IsVisible)
            {
                janela.Owner = dono;
            }
            else
            {
                janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return janela.ShowDialog();
        }

        /// <summary>
        /// Item de saída da bandeja: fecha as janelas abertas e encerra a janela principal de verdade.
        /// </summary>
        private void SairDaBandeja()
        {
            // Open dialogs are closed first so their ShowDialog calls return before the main
            // window really closes.
            FecharConfiguracaoAberta();
            _janela?.EncerrarDeVerdade();
        }

        /// <summary>Encerra o monitor em desligamento, logoff ou reinício do Windows.</summary>
        private void AoFimDeSessao(object sender, SessionEndingCancelEventArgs e)
        {
            _log.Info($"Fim de sessão do Windows ({e.ReasonSessionEnding}); encerrando o monitor.");
            // Marca a saída na bandeja, fecha as janelas abertas, para o ciclo em andamento dando a
            // ele um curto tempo para terminar e encerra o processo com código 0.
            _bandeja?.SolicitarSaida();
            FecharConfiguracaoAberta();

            var modelo = _modelo;
            if (modelo != null)
            {
                modelo.Pare();
                try
                {
                    // This blocks the UI thread for at most 3 seconds. A timeout returns false and
                    // the shutdown goes on anyway. A failed cycle surfaces here as an
                    // AggregateException.
                    modelo.AguardarTerminoAsync().Wait(LimiteDeEsperaNoFimDeSessao);
                }
                catch (Exception ex)
                {
                    _log.Erro("Falha ao aguardar o ciclo no fim de sessão.", ex);
                }
            }

            // The exit code is 0 even if the wait timed out or failed.
            Encerrar(0);
        }

        /// <summary>
        /// Fecha a janela de logs e a tela de configuração, se estiverem abertas.
        /// </summary>
        private void FecharConfiguracaoAberta()
        {
            _janelasDeLogs?.Fechar();

            var janela = _janelaDeConfiguracao;
            if (janela != null)
            {
                try
                {
                    janela.Close();
                }
                catch (InvalidOperationException)
                {
                    // Fechada entre a leitura da referência e o Close: nada a fazer.
                }
            }
        }

        private Task AbrirConfiguracoes(Window dono, ConfiguracaoDoMonitor atual)
        {
            // The owner is checked once; the confirmation message below uses the same owner, which
            // is null when the window is hidden.
            var donoVisivel = dono.IsVisible ? dono : null;
            var janela = new ConfiguracaoWindow(new ConfiguracaoViewModel(
                _argumentos.CaminhoDoIni,
                atual,
                new GravadorDeConfiguracao(),
                new ListadorDeImpressorasInstaladas(),
                new InicioComWindows(new RepositorioDeInicializacaoNoRegistro(), Environment.ProcessPath ?? "", _argumentos.CaminhoDoIni)));
            if (donoVisivel != null)
            {
                janela.Owner = donoVisivel;
            }
            else
            {
                // Dono escondido na bandeja: a janela com Owner se posicionaria no seu lugar, oculto;
                // um lançamento pelo item do menu precisa aparecer e pegar o foco na frente.
                janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                janela.ShowInTaskbar = true;
                janela.Topmost = true;
            }

            // This is paired with AoFecharConfiguracao in the finally block, so the tray state is
            // restored even if the dialog throws.
            _bandeja?.TentarAbrirConfiguracao();
            // The reference lets session end and tray exit close this dialog; it is cleared when
            // the dialog returns.
            _janelaDeConfiguracao = janela;
            try
            {
                if (janela.ShowDialog() == true)
                {
                    _log.Info("Configuração gravada pela tela de configuração.");
                    var mensagem = new MensagemWindow("Configuração gravada. Use Sair e abra o monitor novamente para que as alterações tenham efeito.")
                    {
                        Owner = donoVisivel
                    };
                    mensagem.ShowDialog();
                }
            }
            finally
            {
                _janelaDeConfiguracao = null;
                _bandeja?.AoFecharConfiguracao();
            }
            // ShowDialog has already blocked until the dialog closed, so the returned task is
            // always complete.
            return Task.CompletedTask;
        }

        private void EncerrarSessao() => _sessao?.EncerrarUmaVez();

        private void Encerrar(int codigo)
        {
            // The session is ended before anything is released, while the log and services are
            // still alive.
            EncerrarSessao();
            _log.Info($"Encerrando com código {codigo}.");
            _temporizadorDoGancho?.Stop();
            _temporizadorDaLimpeza?.Dispose();
            _icone?.Dispose();
            // The field is cleared so OnExit does not dispose the icon a second time.
            _icone = null;
            _inicializacao?.Dispose();
            _renderizador?.Dispose();
            Shutdown(codigo);
        }

        private void AoOcorrerExcecaoNaInterface(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _log.Erro("Exceção não tratada na interface.", e.Exception);
            // The exception is marked handled so WPF does not tear the process down before
            // Encerrar has cleaned up. The exit code is 1.
            e.Handled = true;
            Encerrar(1);
        }

        // Na saída da aplicação, libera o ícone da bandeja e o renderizador.
        protected override void OnExit(ExitEventArgs e)
        {
            _icone?.Dispose();
            _renderizador?.Dispose();
            base.OnExit(e);
        }
    }
}
