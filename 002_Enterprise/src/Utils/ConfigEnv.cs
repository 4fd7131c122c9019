/*
 * Loads a fixed config.env file into the process environment with DotNetEnv, then reads variables
 * through Environment. Windows loads its own path when that file exists; non-Windows hosts and
 * containers load the Linux path when it exists. Both read methods load again on every call before
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using DotNetEnv;

namespace Enterprise.Utils
{
    public class ConfigEnv
    {
        public static string _ObterEnderecoConfigEnv()
        {
            string configEnvPath = "C:\\TrabalhoWeb\\Enterprise\\config.env";

            return configEnvPath;
        }
        
        public static string _ObterEnderecoConfigEnvLinux()
        {
            return "/Enterprise/config.env";
        }

        private static bool EhWindows
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            }
        }

        private static void _CarregarConfigEnv()
        {
            string caminhoWindows = _ObterEnderecoConfigEnv();
            string caminhoLinux = _ObterEnderecoConfigEnvLinux();
            
            if (EhWindows && File.Exists(caminhoWindows))
            {
                DotNetEnv.Env.Load(caminhoWindows);
            }
            
            // A Windows host inside a container loads both files, the Linux one last.
            if (!EhWindows || ObterAmbienteDeExecucao.EstaEmContainer())
            {
                if (File.Exists(caminhoLinux))
                {
                    DotNetEnv.Env.Load(caminhoLinux);
                }
            }
        }

        public static string LerVariavelDoConfigEnv(string variavel)
        {
            _CarregarConfigEnv();

            if (ObterAmbienteDeExecucao.EstaEmContainer())
            {
                // Inside a container the Linux file is loaded a second time, here without checking
                // that it exists.
                DotNetEnv.Env.Load("/Enterprise/config.env");
            }

            return Environment.GetEnvironmentVariable(variavel);
        }

        public static Dictionary<string, string> LerVariaveisDoConfigEnv(string[] variaveis)
        {
            _CarregarConfigEnv();

            // Unset names map to null; a repeated name yields one entry since its value is the
            // same.
            return variaveis
                .Aggregate(ImmutableDictionary.Create<string, string>(), (acc, cur) => acc.Add(cur, Environment.GetEnvironmentVariable(cur)))
                .ToDictionary((x) => x.Key, (x) => x.Value);
        }
    }
}
