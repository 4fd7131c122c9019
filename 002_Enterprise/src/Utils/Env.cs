using System;

namespace Enterprise.Utils
{
    /// <summary>
    /// Leitura das variáveis de ambiente do processo (no container elas vêm do docker/compose).
    /// Para ler também o config.env, use <see cref="ConfigEnv.LerVariavelDoConfigEnv"/>.
    /// </summary>
    public static class Env
    {
        /// <summary>
        /// Nomes de variáveis de ambiente usadas em mais de um lugar.
        /// </summary>
        public static class Variaveis
        {
            public const string MICROKAFKA_HOST = "MICROKAFKA_HOST";
            public const string MICROKAFKA_PORT = "MICROKAFKA_PORT";
            public const string FILIAL = "FILIAL";
        }

        /// <summary>
        /// Valor da variável de ambiente <paramref name="nome"/>, ou null se não definida.
        /// </summary>
        public static string _(string nome) => Environment.GetEnvironmentVariable(nome);

        /// <inheritdoc cref="_(string)"/>
        public static string Obter(string nome) => _(nome);

        /// <inheritdoc cref="_(string)"/>
        public static string Get(string nome) => _(nome);

        /// <summary>
        /// Oid da empresa/filial definido na variável FILIAL (0 quando não definida ou inválida: sem filtro).
        /// </summary>
        public static int _FILIAL() => int.TryParse(_(Variaveis.FILIAL), out var oid) ? oid : 0;
    }
}
