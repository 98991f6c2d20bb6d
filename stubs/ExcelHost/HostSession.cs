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

        /// <summary>
        /// Excel starts with one workbook open, then loads the add-in (Initialize, ribbons, Startup). A server
        /// address or viewer port given here is put into the add-in's settings first, as if the user had saved them.
        /// </summary>
        public static HostSession Start(string serverUrl = null, string viewerPort = null)
        {
            if (serverUrl != null) ExcelVEOAddIn.Properties.Settings.Default.M6_LAST_SELECTED_SERVER_URL = serverUrl;
            if (viewerPort != null) ExcelVEOAddIn.Properties.Settings.Default.VIEWER_PORT = viewerPort;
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
