/*
 * Factory contract building a System.Diagnostics.Process from an executable path and
 * PrintingOptions.
 */
namespace Enterprise.PDFtoPrinter
{
    public interface IProcessFactory
    {
        System.Diagnostics.Process Create(string executablePath, PrintingOptions options);
    }
}
