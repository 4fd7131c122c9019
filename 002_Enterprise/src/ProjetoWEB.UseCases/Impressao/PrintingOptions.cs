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

        /// <summary>Número de cópias; <c>null</c> imprime uma.</summary>
        public int? Copies { get; set; }

        /// <summary>Argumentos do PDFtoPrinter.exe: <c>"arquivo" "impressora" [copies=N]</c>.</summary>
        public string ObterArgumentos()
        {
            var argumentos = $"\"{FilePath}\" \"{PrinterName}\"";
            if (Copies is > 1)
                argumentos += $" copies={Copies}";
            return argumentos;
        }
    }
}
