namespace DradeLia.Wpf.Impressao
{
    /// <summary>
    /// Abre o PDF — em produção sobre a implementação nativa, no teste sobre a implementação
    /// falsa.
    /// </summary>
    public interface IAbridorDePdf
    {
        /// <summary>
        /// The caller owns the returned document and must dispose it to release its resources.
        /// </summary>
        IDocumentoPdf Abrir(byte[] pdf);
    }

    /// <summary>
    /// O PDF aberto, com as páginas renderizáveis. Dispor libera os recursos do documento.
    /// </summary>
    public interface IDocumentoPdf : IDisposable
    {
        /// <summary>As páginas, na ordem do documento.</summary>
        IReadOnlyList<TamanhoDePagina> Paginas { get; }

        /// <summary>Renderiza a página no <paramref name="dpi"/> e devolve o bitmap.</summary>
        System.Drawing.Bitmap Renderizar(int pagina, int dpi);
    }
}
