namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// O cabeçalho da janela.
/// </summary>
public static class TituloDaJanela
{
    /// <param name="variosMonitores">[VARIOS_MONITORES] do .ini.</param>
    /// <param name="versao">a versão do monitor.</param>
    /// <param name="indiceNN">N de [300N].</param>
    /// <param name="data">a data do sistema.</param>
    /// <param name="empresa">[EMPRESA].</param>
    public static string Montar(bool variosMonitores, string versao, string indiceNN, DateTime data, string empresa)
    {
        // With a single monitor the title carries no index, date or company.
        if (!variosMonitores)
        {
            return $"Monitor - Impressão do DANFE [{versao}]";
        }

        // In the date format, "/" becomes the current culture's date separator.
        var titulo = $"GalraRo - {"Monitor - Impressão do DANFE"} [{indiceNN}/{versao}] - {data:dd/MM/yyyy}";
        // A blank company adds no trailing " - ".
        return string.IsNullOrWhiteSpace(empresa) ? titulo : $"{titulo} - {empresa}";
    }
}
