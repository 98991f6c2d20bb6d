// Stand-in for Excel as a program: starts the add-in as Excel does and shows the Excel window.
// Usage: mono ExcelHost.exe [--server HOST:PORT] [--viewer-port PORT]   (the add-in's server and viewer settings)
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
            int server = Array.IndexOf(args, "--server"), viewer = Array.IndexOf(args, "--viewer-port");
            HostSession session = HostSession.Start(server >= 0 ? args[server + 1] : null, viewer >= 0 ? args[viewer + 1] : null);
            Application.Run(new HostWindow(session));
        }
    }
}
