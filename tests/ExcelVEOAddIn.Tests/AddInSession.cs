using System;
using System.Windows.Forms;
using ExcelHost;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelVEOAddIn.Tests
{
    /// <summary>
    /// The add-in started as the Excel stand-in's host starts it, pointed at a VEO server stand-in of its
    /// own; the test thread plays Excel's UI thread (WaitFor runs what the network hands to it).
    /// </summary>
    sealed class AddInSession : IDisposable
    {
        public readonly VeoServerProcess Server = new VeoServerProcess();
        public readonly HostSession Host;

        public AddInSession()
        {
            Host = HostSession.Start(Server.HostAndPort);
        }

        public ThisAddIn AddIn => Host.AddIn;
        internal ManageTaskPaneRibbon Ribbon => Globals.Ribbons.ManageTaskPaneRibbon;
        public Excel.Application App => Host.Application;
        public Excel.Worksheet ActiveSheet => (Excel.Worksheet)App.ActiveSheet;

        public void WaitFor(Func<bool> condition, string what, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what + "\n" + Server.Log);
                System.Windows.Threading.Dispatcher.CurrentDispatcher.DoEvents(20);
                Application.DoEvents();
            }
        }

        public static Action<Form> SelectProject(string name) => form =>
        {
            var dialog = Assert.IsType<SharedUI_CSharp.ProjectSelectionDialog>(form);
            dialog.SelectProject(name);
            dialog.DialogResult = DialogResult.OK;
        };

        /// <summary>Log In on the ribbon: the login form and the project choice answered as the admin user.</summary>
        public void LogIn(string project = VeoServerProcess.TowerName)
        {
            using (new DialogAnswers(DialogAnswers.LogIn(VeoServerProcess.Admin, VeoServerProcess.Account, VeoServerProcess.AdminPassword), SelectProject(project)))
            {
                Ribbon.buttonConnect.PerformClick();
            }
            Guid userId = m6pb_cs.Guid.Convert(AddIn.NetworkManager.User.UserId);
            WaitFor(() => AddIn.TeamManager.GetUserForUserId(userId) != null && Ribbon.menuCreateTable.Items.Count > 0, "the project's access list and tables");
        }

        /// <summary>Excel closes; what the network had still handed on runs before the next add-in starts.</summary>
        public void Dispose()
        {
            Host.Stop();
            Server.Dispose();
            for (int i = 0; i < 10; i++)
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.DoEvents(20);
                Application.DoEvents();
            }
        }
    }
}
