using System;
using System.Diagnostics;
using System.IO;
using Enterprise.Web;

namespace Enterprise.Fox
{
    /// <summary>
    /// Dados da sessão do programa FoxPro que carrega o Enterprise como DLL (COM): programa, usuário, sessão do
    /// aplicativo e diretório base. O hospedeiro os informa pelas propriedades estáticas; o que ele não informar
    /// é obtido do próprio processo.
    /// </summary>
    public class ControleDadosFox
    {
        public static string NomePrograma { get; set; }
        public static string SessaoAplicativo { get; set; }
        public static string DiretorioBase { get; set; }
        public static int? OidUsuario { get; set; }
        public static string NomeUsuario { get; set; }
        public static int? OidEmpresa { get; set; }
        public static int? OidFilial { get; set; }

        public string ObterNomePrograma()
        {
            if (!string.IsNullOrEmpty(NomePrograma))
                return NomePrograma;

            try
            {
                return Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int ObterPId() => Environment.ProcessId;

        public string ObterSessaoAplicativo() => SessaoAplicativo ?? "";

        /// <summary>
        /// Diretório do programa FoxPro (onde ficam o Renretra.ini e a pasta LOG).
        /// </summary>
        public string ObterDiretorioBase()
        {
            if (!string.IsNullOrEmpty(DiretorioBase))
                return DiretorioBase;

            try
            {
                var executavel = Process.GetCurrentProcess().MainModule?.FileName;
                return string.IsNullOrEmpty(executavel) ? null : Path.GetDirectoryName(executavel);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sessão de área de trabalho remota (Terminal Server): SESSIONNAME começa com RDP.
        /// </summary>
        public bool EhSessaoRemota() =>
            (Environment.GetEnvironmentVariable("SESSIONNAME") ?? "").StartsWith("RDP", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Nome da estação: em sessão remota, a máquina do cliente (CLIENTNAME); senão, a própria máquina.
        /// </summary>
        public string ObterNomeDaEstacao()
        {
            var nomeCliente = Environment.GetEnvironmentVariable("CLIENTNAME");
            return EhSessaoRemota() && !string.IsNullOrEmpty(nomeCliente) ? nomeCliente : Environment.MachineName;
        }

        public UsuarioLogado ObterUsuarioLogado()
        {
            return new UsuarioLogado
            {
                OidUsuario = OidUsuario,
                Nome = NomeUsuario,
                Logado = OidUsuario.HasValue,
                OidEmpresa = OidEmpresa,
                OidFilial = OidFilial
            };
        }
    }
}
