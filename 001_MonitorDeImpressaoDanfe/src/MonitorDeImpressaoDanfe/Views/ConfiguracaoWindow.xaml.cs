using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DradeLia.Wpf.ViewModels;

namespace DradeLia.Wpf.Views
{
    public partial class ConfiguracaoWindow : Window
    {
        public ConfiguracaoWindow(ConfiguracaoViewModel modelo)
        {
            InitializeComponent();
            DataContext = modelo;

            // A dica do ícone "i" abre abaixo dele, alinhada pela direita do ícone e deslocada 22 px.
            if (IconeDeAjudaFiliais.ToolTip is ToolTip tip)
                tip.CustomPopupPlacementCallback = (popup, alvo, _) =>
                    new[] { new CustomPopupPlacement(new Point(alvo.Width - popup.Width + 22, alvo.Height + 4), PopupPrimaryAxis.Horizontal) };

            // Setting DialogResult closes a window opened with ShowDialog, and the bool passed to
            // AoConcluir becomes its result. On a window opened with Show, setting it throws.
            modelo.AoConcluir = gravou => DialogResult = gravou;
        }
    }
}
