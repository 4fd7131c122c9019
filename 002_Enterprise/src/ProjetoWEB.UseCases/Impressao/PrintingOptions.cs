namespace Enterprise.PDFtoPrinter
{
    /// <summary>
    /// O que imprimir com o PDFtoPrinter.exe: a impressora e o arquivo PDF.
    /// </summary>
    public class PrintingOptions
    {
        public PrintingOptions(string printerName, string filePath)
        {
            PrinterName = printerName;
            FilePath = filePath;
        }

        public string PrinterName { get; }

        public string FilePath { get; }

        /// <summary>Argumentos do PDFtoPrinter.exe: <c>"arquivo" "impressora"</c>.</summary>
        public string ObterArgumentos() => $"\"{FilePath}\" \"{PrinterName}\"";
    }
}
