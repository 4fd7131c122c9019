using System.Collections.ObjectModel;
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.Servicos;

namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// A tela principal: a grade de etiquetas, o botão Monitorar/Pare e
/// os avisos de conexão e de impressora.
/// </summary>
public sealed class MainViewModel : ViewModelBase, IObservadorDoCiclo
{
    private readonly Func<IObservadorDoCiclo, CicloDoMonitor> _criarCiclo;
    private readonly Action<Action> _naInterface;
    /// <summary>
    /// When true, a single pass runs and then the window is asked to close.
    /// </summary>
    private readonly bool _apenasUmCiclo;
    private readonly ILogDoMonitor _log;

    private CicloDoMonitor? _ciclo;
    private CancellationTokenSource? _cancelamento;
    private bool _monitorando;
    private bool _encerrando;
    private bool _configuracoesAbertas;
    private bool _conexaoPerdidaAvisada;
    private string _titulo;
    // A tarefa do laço nasce CONCLUÍDA: Pare e Encerrar podem ser
    // chamados antes dela ser criada e NUNCA podem travar à espera.
    private Task _tarefa = Task.CompletedTask;

    public MainViewModel(
        Func<IObservadorDoCiclo, CicloDoMonitor> criarCiclo,
        ConfiguracaoDoMonitor configuracao,
        string titulo,
        Action<Action>? naInterface = null,
        bool apenasUmCiclo = false,
        ILogDoMonitor? log = null)
    {
        _criarCiclo = criarCiclo;
        // Sem quem despache para a interface, a ação roda onde foi chamada.
        _naInterface = naInterface ?? (acao => acao());
        _apenasUmCiclo = apenasUmCiclo;
        // With no log given, the loop's errors go to LogNulo.
        _log = log ?? LogNulo.Instancia;
        _titulo = titulo;
        Configuracao = configuracao;

        // Monitorar is disabled while running. Pare is always enabled; while stopped it only
        // clears the flag.
        MonitorarCommand = new Comando(Monitorar, () => !Monitorando);
        PareCommand = new Comando(Pare);
        SairCommand = new Comando(() => AoSolicitarFechar?.Invoke());
        SobreCommand = new Comando(() => AoSolicitarSobre?.Invoke());
        ConfiguracoesCommand = new Comando(() => AbrirConfiguracoesAsync());
        AbrirLogsCommand = new Comando(() => AoSolicitarAbrirLogs?.Invoke());
    }

    public ObservableCollection<LinhaDaGrade> Linhas { get; } = new();

    public ConfiguracaoDoMonitor Configuracao { get; }

    public Comando MonitorarCommand { get; }
    public Comando PareCommand { get; }
    public Comando SairCommand { get; }
    public Comando SobreCommand { get; }
    public Comando ConfiguracoesCommand { get; }
    public Comando AbrirLogsCommand { get; }

    public Action? AoSolicitarFechar { get; set; }
    public Action? AoSolicitarSobre { get; set; }
    public Action? AoSolicitarAbrirLogs { get; set; }

    /// <summary>Abre a tela de configuração e espera a resposta da janela.</summary>
    public Func<Task>? AoSolicitarConfiguracoes { get; set; }

    /// <summary>Quem sobe a bandeja: o aviso vai ao ícone, sem caixa bloqueando.</summary>
    public Action<string>? AoAvisoCritico { get; set; }

    public string Titulo
    {
        get => _titulo;
        set => Definir(ref _titulo, value);
    }

    public bool Monitorando
    {
        get => _monitorando;
        private set
        {
            if (Definir(ref _monitorando, value))
            {
                Notificar(nameof(PodeMonitorar));
                Notificar(nameof(TextoDoEstado));
                MonitorarCommand.AtualizarPodeExecutar();
            }
        }
    }

    public string TextoDoEstado => Monitorando ? "Monitorando" : "Monitor pausado";

    public bool PodeMonitorar => !Monitorando;

    private string _avisoDeConexao = "";

    /// <summary>
    /// A mensagem quando o banco não conecta. Vazia quando o
    /// ciclo conversa com o banco.
    /// </summary>
    public string AvisoDeConexao
    {
        get => _avisoDeConexao;
        private set
        {
            if (Definir(ref _avisoDeConexao, value))
            {
                Notificar(nameof(TemAvisoDeConexao));
            }
        }
    }

    public bool TemAvisoDeConexao => AvisoDeConexao.Length > 0;

    private string _avisoDeImpressora = "";

    /// <summary>
    /// A impressora configurada não existe nesta estação: a etiqueta
    /// não sairia, e isso NÃO é uma falha na impressão da nota.
    /// </summary>
    public string AvisoDeImpressora
    {
        get => _avisoDeImpressora;
        private set
        {
            if (Definir(ref _avisoDeImpressora, value))
            {
                Notificar(nameof(TemAvisoDeImpressora));
            }
        }
    }

    public bool TemAvisoDeImpressora => AvisoDeImpressora.Length > 0;

    private string _avisoDeImpressoraPadrao = "";

    /// <summary>
    /// A configurada não existe e o monitor usou a impressora padrão do
    /// Windows.
    /// </summary>
    public string AvisoDeImpressoraPadrao
    {
        get => _avisoDeImpressoraPadrao;
        private set
        {
            if (Definir(ref _avisoDeImpressoraPadrao, value))
            {
                Notificar(nameof(TemAvisoDeImpressoraPadrao));
            }
        }
    }

    public bool TemAvisoDeImpressoraPadrao => AvisoDeImpressoraPadrao.Length > 0;

    /// <summary>
    /// O texto visível do aviso de substituição pela impressora padrão.
    /// </summary>
    public static string TextoDoAvisoDeImpressoraPadrao(string configurada, string padrao)
        => $"Impressora '{configurada.Trim()}' não encontrada nesta estação; foi usada a impressora padrão ({padrao.Trim()}).";

    public static string TextoDoAvisoDeImpressora(string impressora)
        => string.IsNullOrWhiteSpace(impressora)
            ? "Nenhuma impressora configurada para o DANFE. Informe a impressora em Configurações."
            : "Impressora '" + impressora.Trim() + "' não encontrada nesta estação. Confira o nome em Configurações.";

    public bool MostrarCamposDeVariosMonitores => Configuracao.VariosMonitores;
    public string Filiais => string.Join(",", Configuracao.Filiais);
    public string FaixaNumOrd => Configuracao.Dados.FaixaNumOrd;

    /// <summary>Começa a vigiar o banco no próprio momento em que a tela aparece.</summary>
    public void Iniciar()
    {
        Monitorar();
    }

    public void Monitorar()
    {
        // _encerrando blocks any restart after EncerrarAsync, including the one in the finally of
        // AbrirConfiguracoesAsync.
        if (Monitorando || _encerrando)
        {
            return;
        }

        // Set before the task starts, so a second call returns at the guard above instead of
        // starting a second loop.
        Monitorando = true;

        // Each run gets a fresh token, and Pare cancels only the most recent one.
        var cancelamento = new CancellationTokenSource();
        _cancelamento = cancelamento;
        // The cycle is created once and reused by every Pare/Monitorar pair.
        _ciclo ??= _criarCiclo(this);
        var ciclo = _ciclo;

        // O laço NÃO é async void: uma exceção escapando dele fecharia
        // o processo inteiro, em silêncio. Aqui o resultado da Task
        // existe e tem dono.
        var anterior = _tarefa;
        _tarefa = Task.Run(async () =>
        {
            try
            {
                // Um laço anterior (Pare seguido de Monitorar) termina
                // antes deste começar.
                try
                {
                    await anterior.ConfigureAwait(false);
                }
                catch
                {
                    // A falha do laço anterior já foi registrada onde ela
                    // aconteceu.
                }

                // O modo de um só ciclo faz uma passada e fecha a janela.
                if (_apenasUmCiclo)
                {
                    await ciclo.ExecutarCicloAsync(cancelamento.Token)
                        .ConfigureAwait(false);
                    // Closing goes through the UI dispatcher because this runs on a pool thread.
                    _naInterface(() => AoSolicitarFechar?.Invoke());
                    return;
                }
                await ciclo.ExecutarAteCancelarAsync(cancelamento.Token)
                    .ConfigureAwait(false);
            }
            catch (Exception excecao)
            {
                // Every exception is caught here, cancellation included, so _tarefa never faults
                // and awaiting it never throws.
                _log.Erro("O laço do monitor terminou com exceção.", excecao);
            }
        });
    }

    public void Pare()
    {
        // Does not wait. The loop stops later, when the cycle notices the token.
        _cancelamento?.Cancel();
        Monitorando = false;
    }

    /// <summary>
    /// A View espera aqui no Closing: um ciclo no meio do SQL ou da
    /// impressão termina (falha ou conclui) antes do processo morrer.
    /// </summary>
    public Task AguardarTerminoAsync() => _tarefa;

    public async Task EncerrarAsync()
    {
        // Set before Pare so nothing can restart the loop while it is being awaited.
        _encerrando = true;
        Pare();
        await AguardarTerminoAsync().ConfigureAwait(false);
    }

    private async Task AbrirConfiguracoesAsync()
    {
        // Only one configuration window at a time, and none during shutdown.
        if (AoSolicitarConfiguracoes is null || _configuracoesAbertas || _encerrando)
        {
            return;
        }

        _configuracoesAbertas = true;
        var estavaMonitorando = Monitorando;
        try
        {
            // Config e monitoramento não podem correr juntos: trocar a
            // impressora no meio de uma passada tem resultado imprevisível.
            if (estavaMonitorando)
            {
                Pare();
            }
            // Waits even when it was not monitoring, in case a loop stopped earlier is still
            // finishing. ConfigureAwait(true) keeps the window and the restart on the UI thread.
            await AguardarTerminoAsync().ConfigureAwait(true);
            await AoSolicitarConfiguracoes().ConfigureAwait(true);
        }
        catch (Exception excecao)
        {
            // Uma falha na janela modal não pode derrubar o monitor.
            _log.Erro("Falha na tela de configuração.", excecao);
        }
        finally
        {
            _configuracoesAbertas = false;
            if (estavaMonitorando)
            {
                // Restarts only if it was running before, even when the window failed.
                Monitorar();
            }
        }
    }

    // Tudo que mexe na grade volta para a interface: quem chama é a
    // tarefa do laço, e ObservableCollection não aceita escrita fora
    // da thread dona.

    public void FilaCarregada(IReadOnlyList<ItemDaFila> itens)
    {
        _naInterface(() =>
        {
            // Each load replaces the grid entirely, so situations and pause marks from before are
            // lost.
            Linhas.Clear();
            foreach (var item in itens)
            {
                Linhas.Add(new LinhaDaGrade(item));
            }
        });
    }

    public void SituacaoAlterada(ItemDaFila item, string situacao)
    {
        _naInterface(() =>
        {
            // Matches by reference first, then by NumOrd for an item reloaded as a different
            // instance. With a repeated NumOrd, the first row wins.
            var linha = Linhas.FirstOrDefault(l => ReferenceEquals(l.Item, item))
                        ?? Linhas.FirstOrDefault(l => l.NumOrd == item.NumOrd);
            if (linha is not null)
            {
                linha.Situacao = situacao;
            }

            // A falha na impressão vai também como aviso crítico.
            if (situacao == "Falha na impressão do Danfe")
            {
                // Falls back to NumOrd when no row matched.
                AoAvisoCritico?.Invoke("Falha na impressão do Danfe (nota "
                    + (linha?.NotaFiscal ?? item.NumOrd.ToString()) + ").");
            }
        });
    }

    public void CicloTerminado(MotivoDoFimDoCiclo motivo)
    {
        _naInterface(() =>
        {
            // Any end other than a cancellation clears the whole grid.
            if (motivo != MotivoDoFimDoCiclo.Cancelado)
            {
                Linhas.Clear();
                return;
            }

            // Pare: sai da grade só o que já foi concluído. O que ainda
            // não tem situação fica PAUSADO, e não é apagado.
            for (var i = Linhas.Count - 1; i >= 0; i--)
            {
                var linha = Linhas[i];
                if (linha.Situacao == "Concluído")
                {
                    Linhas.RemoveAt(i);
                    continue;
                }
                // Rows with another situation, such as "Imprimindo..." or a failure, stay as they
                // are.
                if (linha.Situacao.Length == 0)
                {
                    linha.Pausada = true;
                }
            }
        });
    }

    public void ConexaoPerdida(string mensagem, TimeSpan proximaTentativa)
    {
        _naInterface(() =>
        {
            // Rewritten on every retry. Seconds are rounded, so 29.6 shows as "30 s".
            AvisoDeConexao = $"Sem conexão com o banco ({mensagem}). "
                + $"Nova tentativa em {proximaTentativa.TotalSeconds:0} s.";

            // Only one critical alert per outage, until ConexaoRestabelecida resets the flag.
            if (_conexaoPerdidaAvisada)
            {
                return;
            }
            _conexaoPerdidaAvisada = true;
            AoAvisoCritico?.Invoke("Sem conexão com o banco. O monitor tenta novamente sozinho.");
        });
    }

    public void ImpressoraIndisponivel(string impressora)
    {
        _naInterface(() =>
        {
            var aviso = TextoDoAvisoDeImpressora(impressora);

            // O aviso crítico vai só quando o texto muda, e não uma
            // vez por nota.
            var primeiroAviso = AvisoDeImpressora != aviso;
            AvisoDeImpressora = aviso;
            // The two printer notices never show at the same time. Setting one clears the other.
            AvisoDeImpressoraPadrao = "";
            if (primeiroAviso)
            {
                AoAvisoCritico?.Invoke(aviso);
            }
        });
    }

    public void ImpressoraSubstituidaPelaPadrao(string configurada, string padrao)
    {
        _naInterface(() =>
        {
            AvisoDeImpressora = "";
            AvisoDeImpressoraPadrao = TextoDoAvisoDeImpressoraPadrao(configurada, padrao);
        });
    }

    public void ImpressaoConcluida()
    {
        _naInterface(() =>
        {
            AvisoDeImpressora = "";
            AvisoDeImpressoraPadrao = "";
        });
    }

    public void ConexaoRestabelecida()
    {
        _naInterface(() =>
        {
            AvisoDeConexao = "";
            _conexaoPerdidaAvisada = false;
        });
    }
}
