using Enterprise.UseCases.MonitorImpressaoDanfe;

namespace DradeLia.Wpf.Impressao;

/// <summary>Imprime o PDF do DANFE na fila do Windows.</summary>
public interface IImpressorDeDanfe
{
    /// <param name="aceitaImpressoraPadrao">
    /// Impressora da nota ausente na estação: permite cair na impressora padrão do Windows.
    /// </param>
    ResultadoDaImpressao Imprimir(byte[] pdf, string impressora, int vias, bool aceitaImpressoraPadrao = true);
}

/// <summary>Envia à impressora o conteúdo já pronto (ZPL ou texto matricial), sem PDF.</summary>
public interface IImpressorRawDeDanfe
{
    ResultadoDaImpressao ImprimirRaw(byte[] conteudo, string impressora, int vias, TipoSaidaDanfe tipo);
}

/// <summary>Um envio RAW para a impressora: um trabalho com <paramref name="conteudo"/> inteiro.</summary>
public interface IImpressoraRaw
{
    ResultadoDaImpressao Enviar(byte[] conteudo, string impressora, string nomeDoDocumento);
}

/// <summary>Regras de nome de impressora que valem sem acesso ao Windows.</summary>
public static class NomeDeImpressora
{
    /// <summary>Nome sem barra invertida nem ponto, ou seja, que não é caminho nem compartilhamento.</summary>
    public static bool Simples(string impressora) => impressora.IndexOfAny(new[] { '\\', '.' }) < 0;
}
