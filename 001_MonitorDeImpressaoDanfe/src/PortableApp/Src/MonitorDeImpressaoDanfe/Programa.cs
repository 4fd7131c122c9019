/*
 * Builds the WPF application, runs it until it shuts down, then hands the exit code to
 * EncerramentoDoProcesso.Encerrar and returns that code.
 */
using System;

namespace DradeLia.Wpf
{
    /// <summary>Ponto de entrada do processo.</summary>
    public static class Programa
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var app = new App();
            app.InitializeComponent();
            // Run blocks until Shutdown, returning the code App passed to it.
            var codigo = app.Run();
            Infra.EncerramentoDoProcesso.Encerrar(codigo);

            return codigo;
        }
    }
}
