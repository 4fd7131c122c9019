namespace DradeLia.Wpf.Impressao;

/// <summary>Tamanho de uma página do PDF em pontos de 1/72 de polegada.</summary>
public readonly record struct TamanhoDePagina(double LarguraPt, double AlturaPt)
{
    /// <summary>A página é mais larga que alta.</summary>
    public bool Paisagem => LarguraPt > AlturaPt;
}
