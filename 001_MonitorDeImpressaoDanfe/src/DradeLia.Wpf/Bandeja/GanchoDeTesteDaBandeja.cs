namespace DradeLia.Wpf.Bandeja
{
    /// <summary>
    /// O gancho de teste da bandeja: o teste escreve o nome do item num arquivo e o
    /// gatilho dispara a ação do menu no processo que é dono dele.
    /// </summary>
    public static class GanchoDeTesteDaBandeja
    {
        /// <summary>bandeja-{NN}.acao</summary>
        public static string NomeDoArquivo(string indiceNN) => "bandeja-" + indiceNN + ".acao";

        /// <summary>O item do menu que o gatilho pediu; null é texto que não é item.</summary>
        public static AcaoDoMenu? Interpretar(string? texto)
        {
            // The text is trimmed and lowercased with the invariant culture, so " SAIR " maps to
            // Sair. Null text and unknown words both give null.
            return texto?.Trim().ToLowerInvariant() switch
            {
                "abrir" => AcaoDoMenu.Abrir,
                "configuracoes" or "configurações" => AcaoDoMenu.Configuracoes,
                "pare" or "pausar" => AcaoDoMenu.Pare,
                "logs" or "abrirlogs" or "abrir-logs" => AcaoDoMenu.AbrirLogs,
                "monitorar" => AcaoDoMenu.Monitorar,
                "sair" => AcaoDoMenu.Sair,
                _ => null,
            };
        }
    }
}
