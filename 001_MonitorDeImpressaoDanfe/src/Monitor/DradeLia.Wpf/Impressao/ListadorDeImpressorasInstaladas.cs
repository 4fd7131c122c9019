/*
 * Lists the installed Windows printer queues and reads the default one through
 * System.Drawing.Printing.
 */
using System.Drawing.Printing;
using DradeLia.Wpf.ViewModels;

namespace DradeLia.Wpf.Impressao;

public sealed class ListadorDeImpressorasInstaladas : IListadorDeImpressoras
{
    public IReadOnlyList<string> Listar()
    {
        var nomes = new List<string>();
        foreach (string nome in PrinterSettings.InstalledPrinters) nomes.Add(nome);
        // Names are sorted ignoring case under the current culture.
        return nomes.OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    public string? ObterPadrao()
    {
        // A new PrinterSettings refers to the default printer; when it is invalid or blank, there
        // is none and null is returned.
        var configuracao = new PrinterSettings();
        return configuracao.IsValid && !string.IsNullOrWhiteSpace(configuracao.PrinterName)
            ? configuracao.PrinterName
            : null;
    }
}
