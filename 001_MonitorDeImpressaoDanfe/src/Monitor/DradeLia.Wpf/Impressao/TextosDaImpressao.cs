/*
 * Shared message texts for printing failures.
 */
namespace DradeLia.Wpf.Impressao;

internal static class TextosDaImpressao
{
    public const string ImpressoraNaoInformada = "Impressora não informada.";

    public static string FalhaAoEnviar(string detalhe) => "Falha ao enviar para a impressora: " + detalhe;
}
