/*
 * Stands in for raw DANFE printing. It records printer, copies, type and content under a lock
 * instead of sending, unless FalhaPara returns a failure message for that printer.
 */
using Enterprise.UseCases.MonitorImpressaoDanfe;

namespace DradeLia.Wpf.Impressao;

public sealed class ImpressorRawDeDanfeFalso : IImpressorRawDeDanfe
{
    readonly object _trava = new();
    readonly List<(string Impressora, int Vias, TipoSaidaDanfe Tipo, byte[] Conteudo)> _envios = new();

    /// <summary>Simula uma impressora indisponível: a string é a mensagem de falha devolvida.</summary>
    public Func<string, string?>? FalhaPara { get; set; }

    public IReadOnlyList<(string Impressora, int Vias, TipoSaidaDanfe Tipo, byte[] Conteudo)> Envios
    {
        // Returns a copy of the list; the byte arrays inside it are the same arrays that were
        // passed in.
        get { lock (_trava) return _envios.ToList(); }
    }

    public ResultadoDaImpressao ImprimirRaw(byte[] conteudo, string impressora, int vias, TipoSaidaDanfe tipo)
    {
        var falha = FalhaPara?.Invoke(impressora);
        if (falha is not null) return ResultadoDaImpressao.Falha(falha);

        lock (_trava)
            _envios.Add((impressora, vias, tipo, conteudo));
        return ResultadoDaImpressao.Ok();
    }
}
