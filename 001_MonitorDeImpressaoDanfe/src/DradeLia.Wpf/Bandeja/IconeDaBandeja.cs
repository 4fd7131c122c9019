/*
 * Builds the Windows Forms tray icon and its context menu, wiring each item to a callback passed
 * in by the caller, while which items are enabled comes from a ControladorDaBandeja plus the
 * monitorando probe. One closure recomputes Enabled for all six items. It runs each time the menu
 * opens and again inside Acionar before that method clicks an item, so the test hook sees the same
 * enablement a user would. A left double-click runs the same abrir callback as the menu, and the
 * tooltip text is cut to its first 63 characters. Dispose hides the icon, then releases it, the
 * menu and the loaded image.
 */
using System.Drawing;
using System.Reflection;
using Forms = System.Windows.Forms;

namespace DradeLia.Wpf.Bandeja
{
    /// <summary>
    /// O NotifyIcon e o menu de contexto da bandeja.
    /// </summary>
    /// <remarks>
    /// A habilitação dos itens é reavaliada a cada abertura do menu.
    /// </remarks>
    internal sealed class IconeDaBandeja : IDisposable
    {
        /// <summary>
        /// Name looked up in the executing assembly's manifest. When no resource has this name,
        /// CarregarIcone returns null and the tray shows SystemIcons.Application instead.
        /// </summary>
        public const string NomeDoRecurso = "MonitorDanfe.ico";

        private readonly Forms.NotifyIcon _icone;
        private readonly Forms.ContextMenuStrip _menu;
        private readonly Forms.ToolStripMenuItem _abrir;
        private readonly Forms.ToolStripMenuItem _configuracoes;
        private readonly Forms.ToolStripMenuItem _abrirLogs;
        private readonly Forms.ToolStripMenuItem _pare;
        private readonly Forms.ToolStripMenuItem _monitorar;
        private readonly Forms.ToolStripMenuItem _sair;
        /// <summary>
        /// Null when the resource is missing or loading it throws. Otherwise this class owns it and
        /// disposes it in Dispose.
        /// </summary>
        private readonly Icon? _imagem;
        /// <summary>
        /// Shared by the menu's Opening event and by Acionar, so both paths apply the same
        /// enablement rules.
        /// </summary>
        private readonly Action _atualizarHabilitacao;

        public IconeDaBandeja(
            ControladorDaBandeja controlador,
            string dica,
            Func<bool> monitorando,
            Action abrir,
            Action configuracoes,
            Action abrirLogs,
            Action pare,
            Action monitorar,
            Action sair)
        {
            _imagem = CarregarIcone();

            _abrir = new Forms.ToolStripMenuItem("Abrir", null, (_, _) => abrir());
            // Abrir is shown in bold. It runs the same callback as a left double-click on the
            // icon.
            _abrir.Font = new Font(_abrir.Font, FontStyle.Bold);
            _configuracoes = new Forms.ToolStripMenuItem("Configurações", null, (_, _) => configuracoes());
            _abrirLogs = new Forms.ToolStripMenuItem("Abrir pasta de logs", null, (_, _) => abrirLogs());
            _pare = new Forms.ToolStripMenuItem("Pausar", null, (_, _) => pare());
            _monitorar = new Forms.ToolStripMenuItem("Monitorar", null, (_, _) => monitorar());
            _sair = new Forms.ToolStripMenuItem("Sair", null, (_, _) => sair());

            _menu = new Forms.ContextMenuStrip();
            // Items appear in the AcaoDoMenu order, with separators around the Pausar/Monitorar
            // pair.
            _menu.Items.AddRange(new Forms.ToolStripItem[]
            {
                _abrir,
                _configuracoes,
                _abrirLogs,
                new Forms.ToolStripSeparator(),
                _pare,
                _monitorar,
                new Forms.ToolStripSeparator(),
                _sair,
            });

            _atualizarHabilitacao = () =>
            {
                // monitorando is read once so that Pare and Monitorar are judged from the same
                // value. For example, with rodando true and Saindo false, Pausar is enabled and
                // Monitorar is not; once Saindo is true, both are disabled.
                var rodando = monitorando();
                _abrir.Enabled = controlador.PodeAbrir;
                _configuracoes.Enabled = controlador.PodeConfigurar;
                _abrirLogs.Enabled = controlador.PodeAbrirLogs;
                _pare.Enabled = controlador.PodePare(rodando);
                _monitorar.Enabled = controlador.PodeMonitorar(rodando);
                _sair.Enabled = controlador.PodeSair;
            };
            // Enablement is recomputed on every opening rather than kept in sync, so the menu
            // reflects the controller state at the moment it is shown.
            _menu.Opening += (_, _) => _atualizarHabilitacao();

            // O WPF não expõe o NotifyIcon.
            _icone = new Forms.NotifyIcon
            {
                Icon = _imagem ?? SystemIcons.Application,
                Text = dica.Length > 63 ? dica[..63] : dica,
                ContextMenuStrip = _menu,
                Visible = true,
            };
            _icone.MouseDoubleClick += (_, e) =>
            {
                // Only a left double-click opens the window.
                if (e.Button == Forms.MouseButtons.Left)
                {
                    abrir();
                }
            };
        }

        /// <summary>O gancho de teste: dispara o item como o menu faria, pelo mesmo caminho.</summary>
        public bool Acionar(AcaoDoMenu acao)
        {
            // Recomputed here because the menu may never have been opened, and Enabled would
            // otherwise hold stale values.
            _atualizarHabilitacao();
            // The default arm maps Sair, and any value not listed, to the Sair item.
            var item = acao switch
            {
                AcaoDoMenu.Abrir => _abrir,
                AcaoDoMenu.Configuracoes => _configuracoes,
                AcaoDoMenu.AbrirLogs => _abrirLogs,
                AcaoDoMenu.Pare => _pare,
                AcaoDoMenu.Monitorar => _monitorar,
                _ => _sair,
            };
            // A disabled item is not clicked and the hook reports false. For example,
            // Configuracoes returns false while ConfiguracaoAberta is true.
            if (!item.Enabled)
            {
                return false;
            }

            // PerformClick raises the item's Click event, so the same lambda as a user click runs.
            item.PerformClick();
            return true;
        }

        public void MostrarBalao(string titulo, string texto, bool erro = false)
        {
            _icone.BalloonTipTitle = titulo;
            _icone.BalloonTipText = texto;
            // erro selects the Warning icon; otherwise the Info icon is used.
            _icone.BalloonTipIcon = erro ? Forms.ToolTipIcon.Warning : Forms.ToolTipIcon.Info;
            _icone.ShowBalloonTip(5000);
        }

        /// <summary>
        /// O ícone embutido como recurso do próprio assembly, lido direto do manifesto.
        /// </summary>
        private static Icon? CarregarIcone()
        {
            try
            {
                using var fluxo = Assembly.GetExecutingAssembly().GetManifestResourceStream(NomeDoRecurso);
                // Asks for the system small-icon size so the tray gets the matching image from the
                // .ico. A null stream means no resource has that name.
                return fluxo is null ? null : new Icon(fluxo, Forms.SystemInformation.SmallIconSize);
            }
            catch (Exception)
            {
                return null; // ícone ausente não derruba a bandeja
            }
        }

        public void Dispose()
        {
            // The icon is hidden before being disposed, so it leaves the notification area first.
            _icone.Visible = false;
            _icone.Dispose();
            _menu.Dispose();
            _imagem?.Dispose();
        }
    }
}
