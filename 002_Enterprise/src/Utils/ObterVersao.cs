using System;
using System.Reflection;

namespace Enterprise.Utils
{
    /// <summary>
    /// Versão do Enterprise: variável VERSAO_ENTERPRISE (definida na imagem) ou, sem ela, a versão do assembly.
    /// </summary>
    public static class ObterVersao
    {
        private static readonly Lazy<string> _versaoAssembly = new Lazy<string>(() =>
        {
            var assembly = typeof(ObterVersao).Assembly;
            var versaoInformativa = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            if (!string.IsNullOrWhiteSpace(versaoInformativa))
            {
                // Remove o sufixo "+hash do commit" que o SDK acrescenta
                var indiceMais = versaoInformativa.IndexOf('+');
                return indiceMais > 0 ? versaoInformativa.Substring(0, indiceMais) : versaoInformativa;
            }

            return assembly.GetName().Version?.ToString() ?? "0.0.0";
        });

        public static string _()
        {
            var versaoAmbiente = Env._("VERSAO_ENTERPRISE");

            return string.IsNullOrWhiteSpace(versaoAmbiente) ? _versaoAssembly.Value : versaoAmbiente.Trim();
        }
    }
}
