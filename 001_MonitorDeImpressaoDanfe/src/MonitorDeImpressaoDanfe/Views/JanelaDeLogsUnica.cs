using System;
using System.Windows;

namespace DradeLia.Wpf.Views
{
    /// <summary>
    /// Garante que a janela de logs seja *uma janela por vez*: repetir o comando do "Logs" não abre uma
    /// segunda janela, traz a que já está aberta para a frente (e restaura, se foi minimizada).
    /// </summary>
    public sealed class JanelaDeLogsUnica
    {
        private readonly Func<LogsWindow> _criar;
        private LogsWindow? _aberta;

        public JanelaDeLogsUnica(Func<LogsWindow> criar) => _criar = criar;

        /// <summary>A janela aberta — ou <c>null</c> se nenhuma está (nunca abriu ou já fechou).</summary>
        public LogsWindow? Aberta => _aberta;

        /// <summary>
        /// Abre a janela de logs, ou, se já estiver aberta, traz a que existe para a frente.
        /// </summary>
        /// <param name="dono">
        /// Janela dona — normalmente a principal. Pode ser <c>null</c> (ou invisível), caso em que a janela
        /// se posiciona no centro da tela.
        /// </param>
        /// <returns><c>true</c> se uma janela nova foi aberta; <c>false</c> se só trouxe a existente.</returns>
        public bool Abrir(Window? dono)
        {
            if (_aberta is { } existente)
            {
                // Activate does not restore a minimized window, so the state is reset to Normal
                // first.
                if (existente.WindowState == WindowState.Minimized)
                    existente.WindowState = WindowState.Normal;

                existente.Activate();

                // `Activate()` atende a maioria das ocasiões; a volta do Topmost cobre as raras em que o
                // foco bloqueia a mudança de ordem, sem prender a janela no topo.
                existente.Topmost = true;
                existente.Topmost = false;

                return false;
            }

            // Each open builds a new window from the factory, because a closed WPF window cannot
            // be shown again.
            var janela = _criar();

            // Só encaixa numa janela dona que está visível.
            if (dono is { IsVisible: true })
                janela.Owner = dono;
            else
                janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // A referência volta para null no fechamento — só se ainda for a janela que abrimos.
            janela.Closed += (_, _) =>
            {
                // Clears only when the closing window is still the tracked one, so a late Closed
                // from an older window never drops a newer one.
                if (ReferenceEquals(_aberta, janela)) _aberta = null;
            };

            // The reference is stored before Show, so a call to Abrir made during Show finds this
            // window and brings it forward instead of creating a second one.
            _aberta = janela;
            janela.Show();

            return true;
        }

        /// <summary>
        /// Fecha a que está aberta, para a janela de logs não sobreviver ao fim do monitor.
        /// </summary>
        public void Fechar()
        {
            if (_aberta is { } janela)
            {
                // Close throws InvalidOperationException if the window is already in its own
                // closing. That exception is swallowed so shutdown carries on.
                try { janela.Close(); }
                catch (InvalidOperationException) { }
            }
        }
    }
}
