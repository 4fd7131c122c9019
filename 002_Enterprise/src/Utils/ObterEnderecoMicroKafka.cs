namespace Enterprise.Utils
{
    /// <summary>
    /// Endereço (host:porta) do broker Kafka da mensageria, das variáveis MICROKAFKA_HOST e MICROKAFKA_PORT.
    /// </summary>
    public static class ObterEnderecoMicroKafka
    {
        public static string _() =>
            $"{Env._(Env.Variaveis.MICROKAFKA_HOST)}:{Env._(Env.Variaveis.MICROKAFKA_PORT)}";
    }
}
