using System.Windows;

namespace DradeLia.Wpf.Views
{
    /// <summary>
    /// Propriedade anexada <c>Marcador.Texto</c>: guarda um texto livre em qualquer elemento da tela.
    /// </summary>
    public static class Marcador
    {
        /// <summary>
        /// Elements that never had Texto set return the "" default, so GetTexto gives null only if
        /// someone sets null explicitly.
        /// </summary>
        public static readonly DependencyProperty TextoProperty =
            DependencyProperty.RegisterAttached("Texto", typeof(string), typeof(Marcador), new PropertyMetadata(""));

        public static string GetTexto(DependencyObject objeto) => (string)objeto.GetValue(TextoProperty);

        public static void SetTexto(DependencyObject objeto, string valor) => objeto.SetValue(TextoProperty, valor);
    }
}
