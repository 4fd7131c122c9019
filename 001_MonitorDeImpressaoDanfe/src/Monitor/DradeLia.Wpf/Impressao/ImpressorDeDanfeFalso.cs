/*
 * Stands in for the DANFE printer without sending anything. Each accepted call is recorded under a
 * lock as printer, copies and PDF size, so the list can be read from other threads. Settable
 * delegates choose which printers count as missing and which fail, and a missing printer can fall
 * back to a default.
 */
namespace DradeLia.Wpf.Impressao;

public sealed class ImpressorDeDanfeFalso : IImpressorDeDanfe
{
    readonly object _trava = new();
    readonly List<(string Impressora, int Vias, int Tamanho)> _impressoes = new();

    public Func<string, string?>? FalhaPara { get; set; }

    /// <summary>
    /// Quais impressoras a simulação dá por inexistentes. <c>null</c> (omissão) = nenhuma — todas "existem".
    /// </summary>
    public Func<string, bool>? SemImpressoraPara { get; set; }

    /// <summary>Padrão simulado; <c>null</c> = o Windows não soube dizer qual é.</summary>
    public string? ImpressoraPadrao { get; set; }

    public IReadOnlyList<(string Impressora, int Vias, int Tamanho)> Impressoes
    {
        // Returns a copy taken under the lock, so prints made later do not change a list that was
        // already read.
        get { lock (_trava) return _impressoes.ToList(); }
    }

    public Action? AoImprimir { get; set; }

    public ResultadoDaImpressao Imprimir(byte[] pdf, string impressora, int vias, bool aceitaImpressoraPadrao = true)
    {
        // Runs before any check, so it fires even for calls that end in failure or with a missing
        // printer.
        AoImprimir?.Invoke();
        if (SemImpressoraPara?.Invoke(impressora) == true)
        {
            // The fallback happens only when it is allowed, a default is set and the name is
            // simple. The record then holds the default's name, while the result also names the
            // requested printer. FalhaPara is not consulted on this path.
            if (!aceitaImpressoraPadrao || ImpressoraPadrao is null || !NomeDeImpressora.Simples(impressora))
                return ResultadoDaImpressao.ImpressoraNaoEncontrada(impressora, null);
            lock (_trava) _impressoes.Add((ImpressoraPadrao, vias, pdf.Length));
            return ResultadoDaImpressao.OkNaImpressoraPadrao(impressora, ImpressoraPadrao);
        }
        var falha = FalhaPara?.Invoke(impressora);
        if (falha is not null) return ResultadoDaImpressao.Falha(falha);
        lock (_trava) _impressoes.Add((impressora, vias, pdf.Length));
        return ResultadoDaImpressao.Ok();
    }
}
