// Stand-in for Excel as a program: starts the add-in as Excel does and shows the Excel window.
// Usage: mono ExcelHost.exe [--server HOST:PORT] [--viewer-port PORT] [--bacnet-db-host HOST]
//   (the add-in's server, viewer and BACnet database settings)
using System;
using System.Windows.Forms;

namespace ExcelHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // As in Excel, an exception that an add-in's event handler lets out ends that handler, not Excel.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
            int server = Array.IndexOf(args, "--server"), viewer = Array.IndexOf(args, "--viewer-port"), bacnetDb = Array.IndexOf(args, "--bacnet-db-host");
            if (bacnetDb >= 0) ExcelVEOAddIn.Properties.Settings.Default.BACNET_DB_HOST = args[bacnetDb + 1];
            HostSession session = HostSession.Start(server >= 0 ? args[server + 1] : null, viewer >= 0 ? args[viewer + 1] : null);
            Application.Run(new HostWindow(session));
        }
    }
}
