// Stand-in for Excel's part in loading the add-in: it makes the Excel object model with a new
// workbook, constructs ThisAddIn and runs the VSTO lifecycle in Excel's order. The window and the
// tests both start the add-in through this class.
using ExcelVEOAddIn;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostSession
    {
        public Excel.Application Application { get; private set; }
        public ThisAddIn AddIn { get; private set; }

        /// <summary>Excel starts with one workbook open, then loads the add-in (Initialize, ribbons, Startup).</summary>
        public static HostSession Start()
        {
            var session = new HostSession { Application = new Excel.Application() };
            session.Application.Workbooks.Add();
            session.AddIn = new ThisAddIn();
            session.AddIn.Start(session.Application);
            return session;
        }

        /// <summary>Excel closing: the add-in's Shutdown.</summary>
        public void Stop()
        {
            AddIn.Stop();
        }
    }
}
