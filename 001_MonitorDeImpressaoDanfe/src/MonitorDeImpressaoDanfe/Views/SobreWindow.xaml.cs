using System;
using System.Windows;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Views
{
    /// <summary>
    /// Janela "Sobre" — a versão em execução, o nome da empresa (quando informado) e a ficha técnica de
    /// suporte, visível na tela e copiável com um botão.
    /// </summary>
    public partial class SobreWindow : Window
    {
        private readonly string? _diagnostico;
        private readonly Action<string> _copiar;

        /// <param name="diagnostico">
        /// A ficha técnica; <c>null</c> ou vazia a esconde na janela (e o botão de copiar).
        /// </param>
        /// <param name="copiar">
        /// A cópia do texto para a área de transferência; por padrão usa o <c>Clipboard</c>.
        /// </param>
        public SobreWindow(string versao, string empresa, string? diagnostico = null,
            Action<string>? copiar = null)
        {
            InitializeComponent();
            lblNome.Text = "Monitor - Impressão do DANFE";
            lblVersao.Text = "Versão: " + versao;
            // A blank company leaves the label empty rather than showing "Empresa: " with nothing
            // after it.
            lblEmpresa.Text = string.IsNullOrWhiteSpace(empresa) ? "" : "Empresa: " + empresa;

            _diagnostico = diagnostico;
            // With copy: true the text stays on the clipboard after the application exits.
            _copiar = copiar ?? (texto => Clipboard.SetDataObject(texto, copy: true));

            // Only null or "" hides the box and button. A diagnostic made only of spaces still
            // counts as present and is shown.
            if (!string.IsNullOrEmpty(diagnostico))
            {
                txtDiagnostico.Text = diagnostico;
                txtDiagnostico.Visibility = Visibility.Visible;
                cmdCopiarDiagnostico.Visibility = Visibility.Visible;
            }
        }

        private void AoCopiar(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is visible only when there is a diagnostic. The ?? "" keeps the
                // copier from receiving null.
                _copiar(_diagnostico ?? "");
                lblCopiado.Text = "Diagnóstico copiado.";
            }
            catch
            {
                // Área de transferência ocupada por outro programa naquele instante: o Ctrl+C manual
                // na caixa resolve sem precisar reabrir a janela.
                lblCopiado.Text = "Não foi possível copiar; selecione o texto e use Ctrl+C.";
            }
        }
    }
}
