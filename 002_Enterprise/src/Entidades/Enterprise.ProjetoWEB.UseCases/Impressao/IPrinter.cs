/*
 * Asynchronous print contract; the timeout is optional and defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace Enterprise.PDFtoPrinter
{
    public interface IPrinter
    {
        Task Print(PrintingOptions options, TimeSpan? timeout = null);
    }
}
