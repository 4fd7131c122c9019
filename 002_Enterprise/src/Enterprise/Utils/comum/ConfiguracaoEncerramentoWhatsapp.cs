/*
 * Describes the shape of the closing configuration. It holds an idle-session block, a general
 * closing block with staggered reopening, and audit fields. Padrao supplies the defaults that
 * AlterarConfiguracaoEncerramentoWhatsapp uses to fill any missing parts.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ConfiguracaoEncerramentoWhatsapp
    {
        public BlocoOciosidadeWhatsapp ociosidade { get; set; } = new BlocoOciosidadeWhatsapp();
        public BlocoEncerramentoGeralWhatsapp encerramentoGeral { get; set; } = new BlocoEncerramentoGeralWhatsapp();
        public System.DateTime? atualizadoEm { get; set; }
        public int? atualizadoPor { get; set; }

        /// <summary>
        /// Each call builds a new instance with new lists, so callers can change the result without
        /// affecting later calls. Both blocks start inactive and preserve sessions. The defaults
        /// are 120 minutes, "23:00", days 1 to 5, and reopening enabled every 30 seconds.
        /// </summary>
        public static ConfiguracaoEncerramentoWhatsapp Padrao()
        {
            return new ConfiguracaoEncerramentoWhatsapp
            {
                ociosidade = new BlocoOciosidadeWhatsapp
                {
                    ativo = false,
                    minutosSemEnvio = 120,
                    tipos = new List<string>(),
                    preservarSessao = true,
                    sessoesPreservadas = new List<string>()
                },
                encerramentoGeral = new BlocoEncerramentoGeralWhatsapp
                {
                    ativo = false,
                    horario = "23:00",
                    diasSemana = new List<int>() { 1, 2, 3, 4, 5 },
                    tipos = new List<string>(),
                    preservarSessao = true,
                    sessoesPreservadas = new List<string>(),
                    reaberturaEscalonada = new ReaberturaEscalonadaWhatsapp
                    {
                        ativo = true,
                        intervaloSegundos = 30
                    }
                }
            };
        }
    }

    public class BlocoOciosidadeWhatsapp
    {
        public bool ativo { get; set; }
        /// <summary>
        /// The normalizer treats 0 as unset and replaces it with the default.
        /// </summary>
        public int minutosSemEnvio { get; set; }
        public List<string> tipos { get; set; } = new List<string>();
        /// <summary>
        /// The flag is nullable so a missing value can be told apart from false; an explicit null
        /// is replaced by the default true.
        /// </summary>
        public bool? preservarSessao { get; set; } = true;
        public List<string> sessoesPreservadas { get; set; } = new List<string>();
    }

    public class BlocoEncerramentoGeralWhatsapp
    {
        public bool ativo { get; set; }
        /// <summary>
        /// This property has no initializer; a null or blank value is replaced by "23:00", and its
        /// format is not checked here.
        /// </summary>
        public string horario { get; set; }
        public List<int> diasSemana { get; set; } = new List<int>();
        public List<string> tipos { get; set; } = new List<string>();
        public bool? preservarSessao { get; set; } = true;
        public List<string> sessoesPreservadas { get; set; } = new List<string>();
        public ReaberturaEscalonadaWhatsapp reaberturaEscalonada { get; set; } = new ReaberturaEscalonadaWhatsapp();
    }

    public class ReaberturaEscalonadaWhatsapp
    {
        public bool ativo { get; set; }
        /// <summary>
        /// Zero is treated as unset and replaced by the default of 30.
        /// </summary>
        public int intervaloSegundos { get; set; }
    }
}
