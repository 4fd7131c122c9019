using System;
using System.Reflection;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// A versão do monitor, lida do próprio assembly.
    /// </summary>
    public static class VersaoDoAplicativo
    {
        private static string Obter()
        {
            var assembly = typeof(VersaoDoAplicativo).Assembly;

            // A versão informativa pode trazer metadados depois de '+', que ficam de fora.
            var informativa = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(informativa))
            {
                var origem = informativa.IndexOf('+');
                // Everything from the '+' onward is dropped. For example, "1.4.2+abc123" becomes
                // "1.4.2".
                return origem < 0 ? informativa : informativa[..origem];
            }

            // Sem versão informativa, usa a do assembly com três casas.
            return assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        }

        /// <summary>Versão deste processo.</summary>
        public static string Atual { get; } = Obter();
    }
}
