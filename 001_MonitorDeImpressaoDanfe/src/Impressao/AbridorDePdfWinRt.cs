/*
 * Copies the PDF bytes into an in-memory WinRT stream, loads them with Windows.Data.Pdf, and wraps
 * the result in a private document that measures every page in points up front and renders single
 * pages on request. Each asynchronous WinRT call is waited on synchronously. The in-memory stream
 * belongs to the document and is released by its Dispose; if loading throws, the stream is
 * disposed before the exception is rethrown. A rendered page travels as a BMP through a WinRT
 * stream and a MemoryStream, and comes out as an independent GDI+ Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Data.Pdf;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using WinColor = Windows.UI.Color;

namespace DradeLia.Wpf.Impressao;

/// <summary>
/// Lê o PDF pela biblioteca do Windows, <c>Windows.Data.Pdf.PdfDocument</c>, e
/// rasteriza cada página como BMP sobre fundo branco, na resolução pedida.
/// </summary>
public sealed class AbridorDePdfWinRt : IAbridorDePdf
{
    public IDocumentoPdf Abrir(byte[] pdf)
    {
        var memoria = new InMemoryRandomAccessStream();
        try
        {
            using (var escrita = new DataWriter(memoria))
            {
                escrita.WriteBytes(pdf);
                escrita.StoreAsync().AsTask().GetAwaiter().GetResult();
                // Detaching keeps the writer's disposal from closing the memory stream, which the
                // loaded PdfDocument still reads from.
                escrita.DetachStream();
            }
            // Writing leaves the position at the end, so the stream is rewound before the loader
            // reads it.
            memoria.Seek(0);
            var documento = PdfDocument.LoadFromStreamAsync(memoria).AsTask().GetAwaiter().GetResult();
            return new Documento(documento, memoria);
        }
        catch
        {
            memoria.Dispose();
            throw;
        }
    }

    private sealed class Documento : IDocumentoPdf
    {
        private readonly PdfDocument _documento;
        private readonly InMemoryRandomAccessStream _memoria;

        public Documento(PdfDocument documento, InMemoryRandomAccessStream memoria)
        {
            _documento = documento;
            _memoria = memoria;

            // Each page's size is scaled by 72/96, so a width of 793.7 becomes 793.7 × 72 / 96 ≈
            // 595.3 pt.
            var paginas = new List<TamanhoDePagina>((int)documento.PageCount);
            for (uint i = 0; i < documento.PageCount; i++)
                using (var pagina = documento.GetPage(i))
                    paginas.Add(new TamanhoDePagina(pagina.Size.Width * 72.0 / 96.0,
                                                    pagina.Size.Height * 72.0 / 96.0));
            Paginas = paginas;
        }

        public IReadOnlyList<TamanhoDePagina> Paginas { get; }

        public Bitmap Renderizar(int pagina, int dpi)
        {
            Infra.EncerramentoDoProcesso.RegistrarUsoDoRasterizador();
            using var pdfPagina = _documento.GetPage((uint)pagina);
            // The pixel size is derived from points and the requested dpi: a 595.3 pt width at 200
            // dpi gives round(595.3 × 200 / 72) = round(1653.6) = 1654 pixels.
            var opcoes = new PdfPageRenderOptions
            {
                DestinationWidth = (uint)System.Math.Round(Paginas[pagina].LarguraPt * dpi / 72.0),
                DestinationHeight = (uint)System.Math.Round(Paginas[pagina].AlturaPt * dpi / 72.0),
                BitmapEncoderId = BitmapEncoder.BmpEncoderId,
                BackgroundColor = new WinColor { A = 255, R = 255, G = 255, B = 255 }
            };

            using var saida = new InMemoryRandomAccessStream();
            pdfPagina.RenderToStreamAsync(saida, opcoes).AsTask().GetAwaiter().GetResult();
            saida.Seek(0);
            using var origem = saida.AsStreamForRead();
            // O BMP é copiado para a memória antes de virar Bitmap.
            using var memoria = new MemoryStream();
            origem.CopyTo(memoria);
            memoria.Position = 0;
            using var lido = new Bitmap(memoria);
            // Uma cópia: o Bitmap lido depende do MemoryStream, que é descartado aqui,
            // e quem chama descarta o que recebeu.
            return new Bitmap(lido);
        }

        /// <summary>
        /// Releases the in-memory copy of the PDF that the document was loaded from.
        /// </summary>
        public void Dispose() => _memoria.Dispose();
    }
}
