using System;
using System.Threading.Tasks;
using System.Windows;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Views
{
    /// <summary>
    /// O log do componente na tela, atualizando sozinho enquanto o monitor imprime
    /// (<see cref="IntervaloDeAtualizacao"/>).
    /// </summary>
    /// <remarks>
    /// A leitura do arquivo acontece fora da thread da tela (<see cref="LeitorDeLog.UltimasLinhas"/> num
    /// <c>Task.Run</c>): o log pode ter milhares de linhas e ler na thread do dispatcher engasgaria a
    /// janela. O conteúdo só é regravado na tela quando efetivamente mudou, e o scroll só desce sozinho
    /// se o usuário já estava no fim — para não brigar com quem está lendo trecho antigo.
    /// </remarks>
    public partial class LogsWindow : Window
    {
        public static readonly TimeSpan IntervaloDeAtualizacao = TimeSpan.FromSeconds(2);

        private readonly Func<string>            _caminhoDoLog;
        private readonly Action                  _abrirPasta;
        private readonly Action<string>          _copiar;
        private readonly System.Windows.Threading.DispatcherTimer _relogio;
        private string _textoAtual = "";
        private bool   _primeiraLeitura = true;
        private bool   _lendo;

        /// <param name="caminhoDoLog">Devolve o log vigente *no momento da leitura*.</param>
        public LogsWindow(Func<string> caminhoDoLog, Action abrirPasta, Action<string>? copiar = null)
        {
            InitializeComponent();
            _caminhoDoLog = caminhoDoLog;
            _abrirPasta   = abrirPasta;
            // With copy: true the text stays on the clipboard after the application exits.
            _copiar       = copiar ?? (texto => Clipboard.SetDataObject(texto, copy: true));

            // O relógio começa no Loaded e para no Closed: uma janela fechada não continua relendo o
            // arquivo em segundo plano.
            _relogio = new System.Windows.Threading.DispatcherTimer { Interval = IntervaloDeAtualizacao };
            // The tick handler is async void, so AtualizarAsync catches its own failures. Nothing
            // escapes to the dispatcher.
            _relogio.Tick += async (_, _) => await AtualizarAsync();

            Loaded += async (_, _) =>
            {
                // The first read runs before the timer starts, so the first tick comes one
                // interval after that read finishes.
                await AtualizarAsync();
                _relogio.Start();
            };
            Closed += (_, _) => _relogio.Stop();

            // The subtitle is filled from the current path right away and refreshed on every read,
            // because the delegate may return a different file later.
            AtualizarSubtitulo();
        }

        /// <summary>O texto que ficou na caixa.</summary>
        public string TextoExibido => txtLog.Text;

        /// <summary>
        /// Relê o log e atualiza a caixa. Público para permitir forçar uma leitura sem esperar o relógio.
        /// </summary>
        public async Task AtualizarAsync()
        {
            // A tick that arrives while a read is still awaiting is skipped. Two reads never
            // overlap, and an older result cannot overwrite a newer one.
            if (_lendo) return;
            _lendo = true;
            try
            {
                // The path is taken on the UI thread before Task.Run, so only a string goes to the
                // worker thread.
                var caminho = _caminhoDoLog();
                var linhas = await Task.Run(() => LeitorDeLog.UltimasLinhas(caminho, LeitorDeLog.LimiteDeLinhas));
                AtualizarSubtitulo();

                var texto = string.Join(Environment.NewLine, linhas);
                // On the first read an empty log still gets written. It gives "" == "", but
                // _primeiraLeitura forces the assignment and the initial scroll.
                if (texto == _textoAtual && !_primeiraLeitura) return;

                // Só desce sozinho se o usuário já estava no fim — senão arrastar o scroll para ler um
                // trecho antigo seria impossível com um log crescendo a cada linha do monitor.
                var noFim = _primeiraLeitura || txtLog.VerticalOffset + txtLog.ViewportHeight >= txtLog.ExtentHeight - 2;

                // noFim must be measured before the new text is assigned, because ExtentHeight
                // grows afterwards. The 2 px margin absorbs layout rounding.
                _textoAtual = texto;
                _primeiraLeitura = false;
                txtLog.Text = texto;

                if (noFim) txtLog.ScrollToEnd();
            }
            catch
            {
                // Uma leitura que falha (arquivo travado naquele instante, etc.) não pode derrubar a
                // janela; a próxima batida tenta de novo.
            }
            finally
            {
                _lendo = false;
            }
        }

        private void AtualizarSubtitulo()
        {
            var caminho = _caminhoDoLog();

            // An empty or whitespace path shows a placeholder instead of "Arquivo: " with nothing
            // after it.
            lblArquivoLog.Text = string.IsNullOrWhiteSpace(caminho)
                ? "Arquivo: (sem arquivo de log)"
                : "Arquivo: " + caminho;
        }

        private void AoCopiar(object sender, RoutedEventArgs e)
        {
            try
            {
                _copiar(txtLog.Text);
                lblCopiadoLog.Text = "Log copiado.";
            }
            catch
            {
                lblCopiadoLog.Text = "Não foi possível copiar; selecione o texto e use Ctrl+C.";
            }
        }

        private void AoAbrirPasta(object sender, RoutedEventArgs e) => _abrirPasta();

        private void AoFechar(object sender, RoutedEventArgs e) => Close();
    }
}
