// Stand-in for Excel as a program: starts the add-in as Excel does and shows the Excel window.
// Usage: mono ExcelHost.exe   (the add-in's server and viewer settings come from ExcelHost.exe.config)
using System;
using System.Windows.Forms;

namespace ExcelHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            HostSession session = HostSession.Start();
            Application.Run(new HostWindow(session));
        }
    }
}
