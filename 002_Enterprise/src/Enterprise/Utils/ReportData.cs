/*
 * Holds report payload plus metadata; Info defaults to a ReportInfo whose Date is the local
 * creation time.
 */
namespace GalraRo.OpenXml
{
    public class ReportData
    {
        public object? Data { get; set; }
        public ReportInfo? Info { get; set; } = new ReportInfo();
    }

    public class ReportInfo
    {
        public object? User { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
    }
}
