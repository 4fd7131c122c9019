using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace DradeLia.Wpf.Impressao;

/// <summary>
/// Impressora real, <c>PrintDocument</c> do .NET sobre o gerenciador de impressão
/// do Windows.
///
/// Cada página sai com a orientação da página do PDF, margens zero e papel A4 quando
/// o driver o oferece. A origem do dispositivo fica nas margens físicas
/// (OriginAtMargins=false), e a posição da imagem da página dentro do retângulo
/// físico é calculada por <see cref="PosicaoDaPagina"/>.
/// </summary>
public sealed class ImpressoraDePaginasGdi : IImpressoraDePaginas
{
    /// <summary>
    /// Nome do documento na fila de impressão e texto da marca desenhada em cada página.
    /// </summary>
    internal const string MarcaDeOrientacao = "DANFE";

    public void Imprimir(string impressora, IDocumentoPdf documento, int dpi)
    {
        var ajustes = new PrinterSettings { PrinterName = impressora };
        // IsValid is false when no printer with that name exists here, so the call fails before
        // anything is queued.
        if (!ajustes.IsValid)
            throw new InvalidOperationException($"Impressora '{impressora}' não encontrada.");

        // An empty document fails here with an index error, because page 0 is read.
        ajustes.DefaultPageSettings.Landscape = documento.Paginas[0].Paisagem;

        using var doc = new PrintDocument
        {
            PrinterSettings  = ajustes,
            DocumentName     = MarcaDeOrientacao
        };
        doc.OriginAtMargins = false;            // a origem do dispositivo é a das margens físicas
        doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);    // margem zero

        var sizes  = ajustes.PaperSizes.Cast<PaperSize>().ToList();
        var a4 = sizes.FirstOrDefault(p => p.Kind == PaperKind.A4);
        // When the driver lists no A4, its own default paper stays.
        if (a4 is not null) doc.DefaultPageSettings.PaperSize = a4;

        doc.DefaultPageSettings.Landscape = documento.Paginas[0].Paisagem;
        // A orientação marcada no papel padrão vale só para a primeira página: as
        // demais são definidas por página no QueryPageSettings.
        var indice   = 0;
        // An exception cannot usefully leave PrintPage. It is kept here and rethrown after Print
        // returns, with the page number.
        Exception? falha = null;
        doc.QueryPageSettings += (_, qe) =>
        {
            // QueryPageSettings runs before each PrintPage. Because indice only advances at the
            // end of PrintPage, both handlers see the same page.
            qe.PageSettings.Landscape = documento.Paginas[indice].Paisagem;
            qe.PageSettings.Margins = new Margins(0, 0, 0, 0);
        };
        doc.PrintPage += (_, e) =>
        {
            try
            {
                var pag = documento.Paginas[indice];
                using var bmp = documento.Renderizar(indice, dpi);
                var g = e.Graphics!;
                g.PageUnit = GraphicsUnit.Point;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

                // PageBounds and hard margins are in hundredths of an inch, and × 0.72 gives
                // points. For example, 827 becomes 595.44 pt.
                var paginaLargura = e.PageBounds.Width * 0.72;
                var paginaAltura = e.PageBounds.Height * 0.72;
                var margemX = e.PageSettings.HardMarginX * 0.72;
                var margemY = e.PageSettings.HardMarginY * 0.72;
                // The Max(1, …) keeps the rectangle positive even when the margins cover the whole
                // page.
                var retanguloFisico = new RetanguloPt(margemX, margemY, Math.Max(1d, paginaLargura - 2d * margemX), Math.Max(1d, paginaAltura - 2d * margemY));

                var destino = PosicaoDaPagina.Calcular(pag, paginaLargura, paginaAltura, retanguloFisico);

                // Shifting by minus the hard margin makes destino's coordinates count from the
                // paper edge, not from the device origin.
                g.TranslateTransform((float)-margemX, (float)-margemY);
                g.DrawImage(bmp, (float)destino.X, (float)destino.Y, (float)destino.Largura, (float)destino.Altura);
                MarcarOrientacao(g, destino);

                // This line is reached only after a successful draw. On failure indice still names
                // the failed page, which is why the message uses indice + 1.
                indice++;
                e.HasMorePages = indice < documento.Paginas.Count;
            }
            catch (Exception ex) { falha = ex; e.Cancel = true; }
        };
        doc.Print();
        if (falha is not null)
            throw new InvalidOperationException($"Falha ao rasterizar a página {indice + 1}: {falha.Message}", falha);
    }

    /// <summary>
    /// Desenha a marca em branco, em fonte Arial 6, junto ao canto superior esquerdo do destino.
    /// </summary>
    private static void MarcarOrientacao(System.Drawing.Graphics g, RetanguloPt destino)
    {
        using var fonte = new System.Drawing.Font("Arial", 6f);
        g.DrawString(string.Join(" ", Enumerable.Repeat(MarcaDeOrientacao, 5)), fonte, System.Drawing.Brushes.White,
                     (float)(destino.X) + 20f, (float)(destino.Y) + 5f);
    }
}
