using System;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Views
{
    /// <summary>Mostra a recusa do início numa <see cref="MensagemWindow"/> modal, no centro da tela.</summary>
    public sealed class ExibidorWpf : IExibidorDeRecusa
    {
        public void Exibir(string texto, TimeSpan? tempoLimite)
        {
            var janela = new MensagemWindow(texto, tempoLimite)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                Topmost = true,
            };
            janela.ShowDialog();
        }
    }
}
