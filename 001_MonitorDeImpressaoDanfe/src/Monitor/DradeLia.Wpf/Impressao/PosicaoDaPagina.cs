namespace DradeLia.Wpf.Impressao;

public readonly record struct RetanguloPt(double X, double Y, double Largura, double Altura);

public static class PosicaoDaPagina
{
    /// <summary>
    /// Tolerância, em pontos, para considerar que a página "cabe" na folha sem reduzir.
    /// </summary>
    public const double TolerancaPt = 3.0;

    /// <summary>
    /// <paramref name="folhaLarguraPt" />/<paramref name="folhaAlturaPt" /> chegam já na orientação que a
    /// página vai ocupar. A página que cabe na folha sai na origem, no tamanho original; a que não cabe é
    /// reduzida para a área imprimível e centralizada nela.
    /// </summary>
    public static RetanguloPt Calcular(TamanhoDePagina pagina, double folhaLarguraPt, double folhaAlturaPt, RetanguloPt areaImprimivel)
    {
        // A page up to TolerancaPt over the sheet still fits. A 598 pt wide page on a 595 pt sheet
        // goes at the origin, unscaled.
        if (pagina.LarguraPt <= folhaLarguraPt + TolerancaPt && pagina.AlturaPt <= folhaAlturaPt + TolerancaPt)
            return new RetanguloPt(0, 0, pagina.LarguraPt, pagina.AlturaPt);

        // The page is never enlarged. A 612×1008 pt page in area (12, 12, 571, 818) gets scale =
        // min(0.933, 0.812) = 0.812, giving 496.6×818 at (49.2, 12).
        var escala = Math.Min(1, Math.Min(areaImprimivel.Largura / pagina.LarguraPt, areaImprimivel.Altura / pagina.AlturaPt));
        var largura = pagina.LarguraPt * escala;
        var altura = pagina.AlturaPt * escala;
        return new RetanguloPt(
            areaImprimivel.X + (areaImprimivel.Largura - largura) / 2,
            areaImprimivel.Y + (areaImprimivel.Altura - altura) / 2,
            largura,
            altura);
    }
}
