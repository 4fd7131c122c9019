namespace DradeLia.Wpf.Impressao
{
    /// <summary>
    /// Imprime, página a página, o PDF já aberto, cada página na sua orientação e na resolução
    /// pedida.
    /// </summary>
    public interface IImpressoraDePaginas
    {
        void Imprimir(string impressora, IDocumentoPdf documento, int dpi);
    }
}
