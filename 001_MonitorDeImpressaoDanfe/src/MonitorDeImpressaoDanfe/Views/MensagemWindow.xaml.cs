using System;
using System.Windows;
using System.Windows.Threading;

namespace DradeLia.Wpf.Views
{
    /// <summary>
    /// Janela de mensagem com o título do aplicativo. Com <c>tempoLimite</c>, o botão mostra a contagem
    /// decrescente e a janela se fecha sozinha ao chegar a zero.
    /// </summary>
    public partial class MensagemWindow : Window
    {
        private readonly DispatcherTimer _relogio;
        private int _restante;

        public MensagemWindow(string texto, TimeSpan? tempoLimite = null)
        {
            InitializeComponent();
            lblTexto.Text = texto;

            // Null, zero or negative limits create no timer, so the window closes only through the
            // user.
            if (tempoLimite is { } limite && limite > TimeSpan.Zero)
            {
                // Partial seconds round up. For example, 2.5 s shows "OK (3)" and closes on the
                // third tick.
                _restante = (int)Math.Ceiling(limite.TotalSeconds);
                cmdOk.Content = $"OK ({_restante})";

                _relogio = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                _relogio.Tick += (_, _) =>
                {
                    _restante--;
                    if (_restante <= 0)
                    {
                        _relogio.Stop();
                        Close();
                        return;
                    }
                    cmdOk.Content = $"OK ({_restante})";
                };
                // Starting on Loaded keeps the countdown from running before the window is on
                // screen.
                Loaded += (_, _) => _relogio.Start();
            }
        }
    }
}
