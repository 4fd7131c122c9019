using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DradeLia.Wpf.Bandeja;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.ViewModels;

namespace DradeLia.Wpf.Views
{
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _modelo;
        private readonly ILogDoMonitor _log;
        private bool _encerrando;

        /// <summary>
        /// Levantado quando o encerramento terminou e o <c>Close()</c> limpo foi agendado — a segunda
        /// passagem por <see cref="OnClosing"/> deixa a janela fechar.
        /// </summary>
        private bool _liberadoParaFechar;

        /// <summary>
        /// O controlador da bandeja. Pode ficar <c>null</c> quando não há bandeja (ou depois de
        /// <see cref="DesativarBandeja"/>).
        /// </summary>
        private ControladorDaBandeja? _bandeja;

        public MainWindow(MainViewModel modelo, ILogDoMonitor? log = null, ControladorDaBandeja? bandeja = null)
        {
            InitializeComponent();
            _modelo = modelo;
            _log    = log ?? LogNulo.Instancia;
            _bandeja = bandeja;
            DataContext = modelo;

            // A close requested by the view model bypasses the tray and goes through the real
            // shutdown.
            modelo.AoSolicitarFechar = EncerrarDeVerdade;
        }

        /// <summary>Chamado quando a janela se esconde na bandeja; o argumento diz se é para avisar pela primeira vez.</summary>
        public Action<bool>? AoIrParaBandeja { get; set; }

        /// <summary>Solta o controlador da bandeja para o encerramento.</summary>
        public void DesativarBandeja() => _bandeja = null;

        /// <summary>Encerra de verdade, sem minimizar para a bandeja.</summary>
        public void EncerrarDeVerdade()
        {
            // Exit is requested before Close, so OnClosing asks AoFecharJanela only after the tray
            // controller has been told.
            _bandeja?.SolicitarSaida();
            Close();
        }

        /// <summary>
        /// Traz a janela para a frente — o duplo-clique e o "Abrir" da bandeja. Não faz nada se a saída
        /// já foi pedida.
        /// </summary>
        public void Restaurar()
        {
            // Once exit is requested, the window is not brought back while shutdown is running.
            if (_bandeja?.Saindo == true) return;

            _bandeja?.AoMostrarJanela();

            if (!IsVisible) Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;

            // `Activate()` basta quase sempre; o `Topmost` cobre a ocasião em que o foco de janela trava
            // e a janela surgiria atrás de outra.
            Activate();
            Topmost = true;
            Topmost = false;

            Focus();
        }

        /// <summary>
        /// Recebe os bytes da imagem e mostra no topo. <c>null</c> não muda nada; bytes inválidos deixam
        /// o logotipo em branco — nunca trava o monitor.
        /// </summary>
        public void DefinirLogotipo(byte[]? bytes)
        {
            if (bytes is null) return;

            try
            {
                var imagem = new BitmapImage();
                imagem.BeginInit();
                // OnLoad decodes everything during EndInit, so the MemoryStream can be disposed
                // when the try block ends. Freeze makes the image read-only and usable from other
                // threads.
                imagem.CacheOption = BitmapCacheOption.OnLoad;
                using var ms = new System.IO.MemoryStream(bytes);
                imagem.StreamSource = ms;
                imagem.EndInit();
                imagem.Freeze();
                ImgLogotipo.Source = imagem;
            }
            catch (Exception)
            {
                // Undecodable bytes clear any previous logo instead of keeping the old one.
                ImgLogotipo.Source = null;
            }
        }

        /// <summary>Executado depois do encerramento do monitor, antes de a janela fechar de fato.</summary>
        public Func<Task>? AoEncerrar { get; set; }

        private void AoTeclar(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _modelo.PareCommand.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fechamento escalonado: com bandeja, a decisão pode ser só esconder a janela; senão o fechamento
        /// é cancelado, o monitor é encerrado e um <c>Close()</c> limpo é agendado.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (_liberadoParaFechar) return; // 2ª passagem, a que o `Dispatcher.BeginInvoke` reagendou.

            if (_bandeja is not null)
            {
                var decisao = _bandeja.AoFecharJanela();

                if (decisao.Acao == AcaoDeFechamento.Ocultar)
                {
                    // Hiding cancels the close and keeps the window alive, so Restaurar can show
                    // it again.
                    e.Cancel = true;
                    Hide();
                    AoIrParaBandeja?.Invoke(decisao.AvisarPrimeiraVez);
                    return;
                }
            }

            // OnClosing is async void, and WPF reads e.Cancel when the method first yields. Cancel
            // must be set before any await, or the window would close mid-shutdown.
            e.Cancel = true;          // a janela só fecha de fato depois do encerramento

            // A second close attempt during shutdown is cancelled above and otherwise ignored.
            if (_encerrando) return;
            _encerrando = true;

            IsEnabled = false;        // bloqueia cliques duplos durante o fechamento

            try
            {
                await _modelo.EncerrarAsync();
                if (AoEncerrar is not null) await AoEncerrar();
            }
            catch (Exception ex)
            {
                _log.Erro("Falha ao encerrar o monitor ao fechar a janela.", ex);
            }
            finally
            {
                // The flag is set in finally, so the window still closes even when shutdown
                // failed. Otherwise every close would be cancelled forever.
                _liberadoParaFechar = true;
                // Calling Close inside Closing throws. The deferred call runs after this handler
                // returns, and that second pass exits early without cancelling.
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }
    }
}
