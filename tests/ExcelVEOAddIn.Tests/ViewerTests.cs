/*
 * Tests the add-in's Viewer ribbon commands end to end against a separate viewer process.
 * ViewerProcess launches Viewer.exe under mono with a three-object scene and port 0, reads its
 * first stdout line to learn the bound port, and keeps all stdout and stderr in a shared log that
 * tests poll. Each test starts an AddInSession with that port in the VIEWER_PORT setting, fills
 * and selects cells, and clicks a ribbon or pane button. It then checks the viewer's selection or
 * log, the status bar, cell colours or the dialog text captured by DialogAnswers. The last test
 * points the add-in at a port nobody listens on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using m6pb_cs;
using M6Geometry.Utility;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Guid = System.Guid;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>
    /// Runs the viewer stand-in (Viewer.exe, built beside the tests) with mono on a free loopback port, on a
    /// scene written for the test; Input types a line on its standard input (a click in the viewer).
    /// </summary>
    sealed class ViewerProcess : IDisposable
    {
        /// <summary>
        /// The ids of the three scene objects; tests compare the viewer's selection and the pane's
        /// output against these.
        /// </summary>
        public const string Ahu1 = "7c1d2a40-0e55-4f1b-9a6e-1d2f3a4b5c01", Ahu2 = "7c1d2a40-0e55-4f1b-9a6e-1d2f3a4b5c02", Pump = "7c1d2a40-0e55-4f1b-9a6e-1d2f3a4b5c03";
        /// <summary>
        /// One line per object: the id, then tab-separated Name=Value tags. Only the first object
        /// carries Item Name, and only the pump carries Level.
        /// </summary>
        const string Scene = Ahu1 + "\tAsset Tag=AHU-01\tItem Name=AHU-01\n" + Ahu2 + "\tAsset Tag=AHU-02\n" + Pump + "\tAsset Tag=P-01\tLevel=L1\n";

        readonly Process process;
        /// <summary>
        /// GetTempFileName already creates an empty file; the constructor overwrites it and Dispose
        /// deletes it.
        /// </summary>
        readonly string scenePath = Path.GetTempFileName();
        /// <summary>
        /// Appended from the process's output and error event threads and read from the test
        /// thread, so every access takes the lock.
        /// </summary>
        readonly StringBuilder log = new StringBuilder();
        public string Port { get; }

        public ViewerProcess()
        {
            File.WriteAllText(scenePath, Scene);
            // CodeBase is a file URI; LocalPath turns it into a plain path so Viewer.exe is found
            // beside the test assembly.
            string dir = Path.GetDirectoryName(new Uri(typeof(ViewerProcess).Assembly.CodeBase).LocalPath);
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Viewer.exe") + "\" --port 0 --scene \"" + scenePath + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            var listening = new TaskCompletionSource<string>();
            // Only the first stdout line completes the task, because later TrySetResult calls are
            // ignored. A null line at end of stream becomes "", so the regex fails instead of
            // throwing.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); listening.TrySetResult(e.Data ?? ""); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            // Handlers are attached before reading begins so the listening line is not missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Match m = listening.Task.Wait(30000) ? Regex.Match(listening.Task.Result, @"listening on http://127\.0\.0\.1:(\d+)/") : Match.Empty;
            // A throwing constructor is never disposed by the caller's using, so the process and
            // temp file are released here first.
            if (!m.Success) { Dispose(); throw new InvalidOperationException("Viewer did not start:\n" + Log); }
            Port = m.Groups[1].Value;
        }

        public string Log { get { lock (log) return log.ToString(); } }
        /// <summary>
        /// Flushing pushes the line to the viewer at once rather than leaving it buffered.
        /// </summary>
        public void Input(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); }

        public void Dispose()
        {
            try
            {
                // Closing stdin gives the viewer end of input; it then gets 10 s before being
                // killed. If the process has already ended these calls can throw
                // InvalidOperationException, which is swallowed so the temp file is still deleted.
                process.StandardInput.Close();
                if (!process.WaitForExit(10000)) process.Kill();
            }
            catch (InvalidOperationException) { }
            File.Delete(scenePath);
        }
    }

    /// <summary>The Viewer group's commands against the viewer stand-in, the add-in started with the viewer port setting.</summary>
    public class ViewerTests
    {
        static AddInSession Start(string viewerPort)
        {
            // The setting is read while the session starts, then reset in finally even if startup
            // throws, so later tests never inherit this port.
            Properties.Settings.Default.VIEWER_PORT = viewerPort;
            try { return new AddInSession(); }
            finally { Properties.Settings.Default.VIEWER_PORT = ""; }
        }

        /// <summary>
        /// Excel cells are 1-based.
        /// </summary>
        static Excel.Range Cell(AddInSession s, int row, int column) => (Excel.Range)s.ActiveSheet.Cells[row, column];

        /// <summary>
        /// rows[0] goes to sheet row 1, so the first array is the header row.
        /// </summary>
        static void Fill(AddInSession s, params string[][] rows)
        {
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) Cell(s, r + 1, c + 1).Value2 = rows[r][c];
        }

        static void Select(AddInSession s, string address) => s.ActiveSheet.get_Range(address).Select();

        /// <summary>
        /// Asks the viewer over HTTP for its current selection. Guid.ToString gives lowercase ids
        /// without braces, the same form as the ViewerProcess constants.
        /// </summary>
        static List<string> Selected(AddInSession s)
        {
            List<Guid> ids;
            Assert.True(ExternalRequestHelper.RequestGetSelectedVeoId(s.AddIn.GetLocalViewerURL(), "", out ids).Success);
            return ids.Select(g => g.ToString()).ToList();
        }

        [Fact]
        public void SelectTheCellsTagInTheViewer()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                // The header names the tag to match; only the second scene object has Asset Tag
                // AHU-02.
                Fill(s, new[] { "Asset Tag" }, new[] { "AHU-02" });
                Select(s, "A2");
                s.Ribbon.buttonSelectTag.PerformClick();
                Assert.Equal(new[] { ViewerProcess.Ahu2 }, Selected(s));
            }
        }

        [Fact]
        public void TagTheViewersSelectionWithTheSelectedRow()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                // The viewer handles stdin on its own schedule, so the test waits for its log
                // before relying on the selection.
                viewer.Input("select " + ViewerProcess.Pump);
                s.WaitFor(() => viewer.Log.Contains("selection: 1 OBJECT"), "the viewer's selection");
                Fill(s, new[] { "Asset Tag", "Level" }, new[] { "P-01", "Basement" });
                Select(s, "A2:B2");
                s.Ribbon.buttonTagSelected.PerformClick();
                // Tags come back one "Name\tValue" per line; the pump's Level started as L1, so
                // Basement shows the row's value was applied.
                Assert.Contains("Level\tBasement", ExternalRequestHelper.RequestGetSelectedTags(s.AddIn.GetLocalViewerURL(), "").Response.Split('\n'));
                Assert.Equal("TAGGED 1 OBJECT WITH 2 TAG(S)", s.App.StatusBar);
            }
        }

        [Fact]
        public void AuditColoursTheIdsTheViewerDoesNotKnow()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                // AHU-99 matches no object in the scene.
                Fill(s, new[] { "Asset Tag" }, new[] { "AHU-01" }, new[] { "AHU-99" }, new[] { "P-01" });
                Select(s, "A2");
                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                    s.Ribbon.buttonAuditIdentifiers.PerformClick();
                Assert.Contains("Found 1 missing Unique ID tags.", shown.Single());
                // Excel colours are BGR integers: rows 2 and 4 are expected black (0), and row 3,
                // the unknown id, red (255).
                Assert.Equal(new[] { 0.0, 255.0, 0.0 }, new[] { 2, 3, 4 }.Select(r => (double)Cell(s, r, 1).Font.Color));
            }
        }

        [Fact]
        public void AVisualReportGoesToTheViewerWithItsColours()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                Fill(s, new[] { "Asset Tag", "Status" }, new[] { "AHU-01", "late" }, new[] { "P-01", "done" }, new[] { "AHU-02", "open" });
                // In RGB hex these are #FF0000 and #00B050, the values expected in the viewer's
                // log below.
                Cell(s, 2, 2).Interior.Color = 0x0000FF;   // OLE colours: red, green
                Cell(s, 3, 2).Interior.Color = 0x50B000;
                Select(s, "A2");
                s.Ribbon.buttonSetReportIdColumn.PerformClick();
                Select(s, "B2:B4");
                s.Ribbon.buttonSetReportColorColumn.PerformClick();
                Assert.Equal("Color Column: Status", s.Ribbon.buttonSetReportColorColumn.Label);
                s.Ribbon.buttonCreateVisualReport.PerformClick();
                s.WaitFor(() => viewer.Log.Contains("applyVisualReport 200"), "the report in the viewer");
                // AHU-02's cell got no interior colour and is expected to be absent. Carriage
                // returns are stripped so the "\n" matches whatever line ending the log holds.
                Assert.Contains("BY Asset Tag: AHU-01 #FF0000, P-01 #00B050\n", viewer.Log.Replace("\r", ""));
            }
        }

        [Fact]
        public void BatchAutoTagTagsEachRowsObjectAndListsTheUnknownIds()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                s.LogIn();
                FieldMetadata item = GenericPickListRecord.FMD_ITEM_NAME, list = GenericPickListRecord.FMD_LIST_NAME;
                // The table's record info makes Item Name the unique id tag and List Name the
                // auto-tag field.
                s.AddIn.CreateEmptyTable(GenericPickListRecord.RecordMetadata.ToBuilder()
                    .SetRecordTableInfo(RecordTableInfo.CreateBuilder().AddUniqueIdTag(item.Index).AddAutoTagField(list.Index)).Build());
                s.Ribbon.checkBoxWarnOnAutoTag.PerformClick();
                VEOTable table = s.AddIn.GetActiveVeoTable();
                Cell(s, 2, table.GetColumn(item)).Value2 = "AHU-01";
                Cell(s, 2, table.GetColumn(list)).Value2 = "Air";
                // This row's id matches no scene object, so it should be skipped and listed in the
                // dialog.
                Cell(s, 3, table.GetColumn(item)).Value2 = "AHU-99";
                Cell(s, 3, table.GetColumn(list)).Value2 = "Air";
                Select(s, "A2:A3");
                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                    s.Ribbon.buttonBatchAutoTag.PerformClick();
                Assert.Contains("Skipped the following due to missing unique ids:" + Environment.NewLine + "    AHU-99", shown.Single());
                Assert.Contains("batchAutoTag 200 TAGGED 1 OBJECT WITH Item Name=AHU-01", viewer.Log);
            }
        }

        [Fact]
        public void TheViewerPaneWritesTheSelectedObjectsIdIntoTheCell()
        {
            using (var viewer = new ViewerProcess())
            using (var s = Start(viewer.Port))
            {
                s.Ribbon.toggleButtonViewerPane.PerformClick();
                // Exactly one task pane is expected to be visible after the toggle.
                Microsoft.Office.Tools.CustomTaskPane pane = s.AddIn.TaskPanes.Single(p => p.Visible);
                viewer.Input("select " + ViewerProcess.Ahu1);
                s.WaitFor(() => viewer.Log.Contains("selection: 1 OBJECT"), "the viewer's selection");
                Select(s, "C5");
                ((System.Windows.Forms.Button)pane.Control.Controls["btnGetObjectId"]).PerformClick();
                // The pane writes the id wrapped in braces.
                Assert.Equal("{" + ViewerProcess.Ahu1 + "}", Cell(s, 5, 3).Value2);
                s.Ribbon.toggleButtonViewerPane.PerformClick();
                Assert.False(pane.Visible);
            }
        }

        [Fact]
        public void WithNoViewerRunningTheCommandShowsTheConnectionError()
        {
            // Port 0 makes the OS pick a free port; stopping the listener leaves nothing on it, so
            // the connection is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            using (var s = Start(port))
            {
                Fill(s, new[] { "Asset Tag" }, new[] { "AHU-01" });
                Select(s, "A2");
                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                    s.Ribbon.buttonTagSelected.PerformClick();
                // Matched case-insensitively, since the message's casing may vary.
                Assert.Contains("refused", shown.Single(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
