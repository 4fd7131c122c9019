using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Enterprise.Utils
{
    /// <summary>
    /// Identifica onde o Enterprise está rodando: em container (API/event handlers) ou como DLL dentro do
    /// programa FoxPro (COM), caso em que o banco vem do Renretra.ini.
    /// </summary>
    public static class ObterAmbienteDeExecucao
    {
        private static readonly Lazy<Ambiente> _ambiente = new Lazy<Ambiente>(_Identificar);

        public static Ambiente _() => _ambiente.Value;

        public static bool EstaEmContainer()
        {
            var ambiente = _();

            return ambiente == Ambiente.CONTAINER_LINUX ||
                   ambiente == Ambiente.CONTAINER_WINDOWS_10_2019 ||
                   ambiente == Ambiente.CONTAINER_WINDOWS_2016;
        }

        public static bool EstaComoDll() => _() == Ambiente.DLL;

        private static Ambiente _Identificar()
        {
            // Carregado por um processo não .NET (o programa FoxPro via COM): não há assembly de entrada
            if (Assembly.GetEntryAssembly() == null)
            {
                return Ambiente.DLL;
            }

            // No Linux o Enterprise só roda como serviço em container
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return Ambiente.CONTAINER_LINUX;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                string.Equals(Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER"), "true", StringComparison.OrdinalIgnoreCase))
            {
                // Windows Server 2016 = build 14393; 2019 (e Windows 10 1809) = build 17763
                return Environment.OSVersion.Version.Build <= 14393
                    ? Ambiente.CONTAINER_WINDOWS_2016
                    : Ambiente.CONTAINER_WINDOWS_10_2019;
            }

            return Ambiente.INDETERMINADO;
        }
    }
}
