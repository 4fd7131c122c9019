using System.Collections.Generic;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// A tela de configuração. Parte dos valores que vieram do .ini e
/// grava de volta no mesmo arquivo.
/// </summary>
public sealed class ConfiguracaoViewModel : ViewModelBase
{
    private readonly IGravadorDeConfiguracao _gravador;
    private readonly string _caminho;
    private readonly InicioComWindows _inicio;
    private bool _iniciarComWindows;
    private bool _estadoInicialDoInicio;
    private readonly int _indiceDoMonitor;

    private string _filial;
    private string _impressora;
    private int _numeroDeVias;
    private bool _variosMonitores;
    private string _faixa;
    private string _erro = "";

    public ConfiguracaoViewModel(string caminhoDoIni, ConfiguracaoDoMonitor atual, IGravadorDeConfiguracao gravador, IListadorDeImpressoras listador, InicioComWindows? inicio = null)
    {
        // A null here hides the start-with-Windows option, and Salvar then never touches the
        // registry.
        _inicio = inicio;
        // Both start from the registry's current state. Salvar writes the registry only when the
        // user moved away from it.
        _iniciarComWindows = _estadoInicialDoInicio = inicio?.Ativo == true;
        _caminho = caminhoDoIni;
        _indiceDoMonitor = atual.IndiceDoMonitor;
        _gravador = gravador;
        _filial = atual.Dados.Filial;
        _impressora = atual.Dados.ImpressoraDanfe;
        _impressoraPaisagem = atual.Dados.ImpressoraPaisagem;
        _numeroDeVias = atual.Dados.NumeroDeVias;
        _variosMonitores = atual.Dados.VariosMonitores;
        _faixa = atual.Dados.FaixaNumOrd;

        // Lista para escolher, SEM engolir a impressora que já está
        // no .ini (nome de fila de rede, por exemplo: não está na
        // lista e tem que continuar escolhível).
        var lista = new List<string>(listador.Listar());
        // The comparison ignores case, so "HP" in the .ini and "hp" in the list stay one entry.
        if (!string.IsNullOrWhiteSpace(_impressora) && !lista.Contains(_impressora, StringComparer.OrdinalIgnoreCase))
            lista.Insert(0, _impressora);
        Impressoras = lista;

        // A paisagem admite vazio: um item em branco no início.
        var listaPaisagem = new List<string>(lista);
        if (!string.IsNullOrWhiteSpace(_impressoraPaisagem) && !listaPaisagem.Contains(_impressoraPaisagem, StringComparer.OrdinalIgnoreCase))
            listaPaisagem.Insert(0, _impressoraPaisagem);
        // The blank entry always goes first, even when a landscape printer is set, so choosing ""
        // leaves it empty.
        listaPaisagem.Insert(0, "");
        ImpressorasParaPaisagem = listaPaisagem;

        // Disabled at 1, so the buttons never bring the copy count below 1. The NumeroDeVias
        // setter refreshes this state.
        MenosViasCommand = new Comando(
            () => NumeroDeVias--,
            () => NumeroDeVias > 1);
        // Stops at int.MaxValue so the increment cannot overflow into a negative number.
        MaisViasCommand = new Comando(
            () => { if (NumeroDeVias < int.MaxValue) NumeroDeVias++; });
        SalvarCommand = new Comando(Salvar);
        CancelarCommand = new Comando(() => AoConcluir?.Invoke(false));
    }

    public IReadOnlyList<string> Impressoras { get; }

    private string _impressoraPaisagem = "";

    /// <summary>
    /// O que aparece para escolher a impressora em PAISAGEM. Vem da mesma
    /// lista, com um ITEM EM BRANCO no início — esta tem que poder ficar
    /// sem nada, ao contrário da do DANFE.
    /// </summary>
    public IReadOnlyList<string> ImpressorasParaPaisagem { get; }

    public string Filial
    {
        get => _filial;
        // A null from the binding is stored as "", so ObterDados never carries null strings.
        set => Definir(ref _filial, value ?? "");
    }

    public string Impressora
    {
        get => _impressora;
        set => Definir(ref _impressora, value ?? "");
    }

    public string ImpressoraPaisagem
    {
        get => _impressoraPaisagem;
        set => Definir(ref _impressoraPaisagem, value ?? "");
    }

    public int NumeroDeVias
    {
        get => _numeroDeVias;
        set
        {
            if (Definir(ref _numeroDeVias, value))
            {
                // Only the minus button depends on the count. The plus button has no predicate to
                // refresh.
                MenosViasCommand.AtualizarPodeExecutar();
            }
        }
    }

    public Comando MenosViasCommand { get; }
    public Comando MaisViasCommand { get; }

    public bool VariosMonitores
    {
        get => _variosMonitores;
        set
        {
            if (Definir(ref _variosMonitores, value))
            {
                // FaixaHabilitada has no field of its own, so it has to be announced here.
                Notificar(nameof(FaixaHabilitada));
            }
        }
    }

    public bool FaixaHabilitada => VariosMonitores;

    // A opção de iniciar com o Windows só existe quando há quem a grave.
    public bool InicioComWindowsDisponivel => _inicio is not null;

    public bool IniciarComWindows
    {
        get => _iniciarComWindows;
        set => Definir(ref _iniciarComWindows, value);
    }

    public string Faixa
    {
        get => _faixa;
        set => Definir(ref _faixa, value ?? "");
    }

    /// <summary>
    /// O rótulo diz de qual monitor é a faixa.
    /// </summary>
    public string RotuloDaFaixa => $"Faixa de NumOrd (monitor {_indiceDoMonitor:00}):";

    public string Erro
    {
        get => _erro;
        private set
        {
            if (Definir(ref _erro, value))
            {
                // TemErro is derived from Erro and is announced only when the text really changes.
                Notificar(nameof(TemErro));
            }
        }
    }

    public bool TemErro => Erro.Length > 0;

    public string Caminho => _caminho;

    public Comando SalvarCommand { get; }
    public Comando CancelarCommand { get; }

    /// <summary>A View fecha a janela com este resultado.</summary>
    public Action<bool>? AoConcluir { get; set; }

    /// <summary>
    /// O resultado do último Salvar. Nulo antes de qualquer gravação.
    /// </summary>
    public ResultadoGravacao? UltimoResultado { get; private set; }

    /// <summary>
    /// Os dados como estão na tela, mesmo inválidos.
    /// </summary>
    public DadosDeConfiguracao ObterDados() => new()
    {
        Filial = Filial,
        ImpressoraDanfe = Impressora,
        ImpressoraPaisagem = ImpressoraPaisagem,
        NumeroDeVias = NumeroDeVias,
        VariosMonitores = VariosMonitores,
        FaixaNumOrd = Faixa,
    };

    public void Salvar()
    {
        // Nada é gravado enquanto a validação encontrar problemas.
        var dados = ObterDados();
        var problemas = ValidadorDeConfiguracao.Validar(dados);
        if (problemas.Count > 0)
        {
            // One validation problem per line.
            Erro = string.Join(Environment.NewLine, problemas);
            return;
        }

        // O registro antes do .ini: se o início com o Windows não pode
        // ser gravado, o .ini também não é.
        if (_inicio is not null && IniciarComWindows != _estadoInicialDoInicio)
        {
            var registro = _inicio.Definir(IniciarComWindows);
            if (!registro.Sucesso)
            {
                Erro = registro.Mensagem;
                return;
            }
            // Moving the baseline means that a retry after a failed .ini write does not write the
            // registry again.
            _estadoInicialDoInicio = IniciarComWindows;
        }

        // Reached only after validation passed and any registry change succeeded.
        var resultado = _gravador.Gravar(_caminho, dados, _indiceDoMonitor);
        UltimoResultado = resultado;
        if (!resultado.Sucesso)
        {
            // A janela NÃO fecha: fechar aqui atropelaria o erro.
            Erro = resultado.Mensagem;
            return;
        }
        // Cleared before closing, so a reused instance does not show an old error.
        Erro = "";
        AoConcluir?.Invoke(true);
    }
}
