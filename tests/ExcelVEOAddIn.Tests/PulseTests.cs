/*
 * Drives the ribbon's Pulse commands against a local database seeded with known polling groups and
 * sensors. Each test starts a session through Start, which checks the database is reachable and
 * points the add-in at it only while the session starts. The test then selects rows on the sheets
 * the commands produce and reads the results back. Column and RowOf read data rows from row 2 down
 * until column 1 is empty. Viewer-bound commands are checked against a local HTTP listener that
 * records each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>
    /// The Pulse tab against MariaDB on this machine, seeded from stubs/BACnetDb/bacnet.sql (.ci/run loads it),
    /// the add-in's BACnet database host set to 127.0.0.1 and the Garvorio database chosen on the ribbon.
    /// </summary>
    public class PulseTests
    {
        /// <summary>
        /// Ids of the seeded rows, compared as text against column 1 of the result sheets.
        /// </summary>
        const string Ahu1Group = "{9a000000-0000-4000-8000-000000000001}", ChillerGroup = "{9a000000-0000-4000-8000-000000000002}";
        const string SupplyAir = "{5e000000-0000-4000-8000-000000000001}", ReturnAir = "{5e000000-0000-4000-8000-000000000002}";
        const string ChilledWater = "{5e000000-0000-4000-8000-000000000003}", RunStatus = "{5e000000-0000-4000-8000-000000000004}";

        static AddInSession Start(string databaseHost = "127.0.0.1")
        {
            // Fails here, not in a message box nobody answers, when MariaDB is not up.
            using (var db = new MySql.Data.MySqlClient.MySqlConnection("server=127.0.0.1;uid=DB_USER_PLACEHOLDER;pwd=DB_PASSWORD_PLACEHOLDER")) db.Open();
            // The host is in force only while the session starts and the Pulse database button is
            // pressed; the finally resets it to empty even if either step throws, so later
            // sessions start without it.
            Properties.Settings.Default.BACNET_DB_HOST = databaseHost;
            try
            {
                var s = new AddInSession();
                s.Ribbon.buttonPulseGarvorio.PerformClick();
                return s;
            }
            finally { Properties.Settings.Default.BACNET_DB_HOST = ""; }
        }

        /// <summary>
        /// Convert.ToString turns an empty cell's null into "", which ends Column's loop.
        /// </summary>
        static string Text(Excel.Worksheet ws, int row, int column) => Convert.ToString(((Excel.Range)ws.Cells[row, column]).Value2);

        static List<string> Column(Excel.Worksheet ws, int column)
        {
            var values = new List<string>();
            for (int row = 2; Text(ws, row, 1) != ""; row++) values.Add(Text(ws, row, column));
            return values;
        }

        /// <summary>
        /// IndexOf is zero-based and data starts on row 2, so the first data row gives 0 + 2 = 2;
        /// an id that is not found gives -1 + 2 = 1, the header row.
        /// </summary>
        static int RowOf(Excel.Worksheet ws, string id) => Column(ws, 1).IndexOf(id) + 2;

        /// <summary>
        /// Selects rows as a user does. On a sheet without records VEOTable.HandleSheetSelectionChange throws
        /// after it has told its listeners (it reads the record adapter); Excel drops what an add-in's event
        /// handler throws.
        /// </summary>
        static void SelectRows(Excel.Worksheet ws, int first, int last)
        {
            try { ws.get_Range("A" + first, "B" + last).Select(); }
            catch (NullReferenceException) { }
        }

        static void Press(AddInSession s, Microsoft.Office.Tools.Ribbon.RibbonButton button, string sheet)
        {
            button.PerformClick();
            // Every such command leaves the named sheet active, so checking the name catches a
            // command that ran against the wrong sheet.
            Assert.Equal(sheet, s.ActiveSheet.Name);
        }

        /// <summary>All Sensors (paged on a background thread) and its sheet.</summary>
        static Excel.Worksheet AllSensors(AddInSession s)
        {
            s.Ribbon.buttonPulseAllSensors.PerformClick();
            // Excel's StatusBar is not a string when it shows its default text, hence the cast
            // with an empty fallback before the prefix check.
            s.WaitFor(() => (s.App.StatusBar as string ?? "").StartsWith("Sensor descriptors retrieved"), "the sensor descriptors");
            return s.ActiveSheet;
        }

        static List<string> Shown(Action command)
        {
            var texts = new List<string>();
            // Every message box the command opens is closed and its text collected; callers use
            // Single to require exactly one.
            using (new DialogAnswers(DialogAnswers.Close(texts))) command();
            return texts;
        }

        [Fact]
        public void PollingGroupsAndTheSelectedGroupsSensors()
        {
            using (var s = Start())
            {
                Press(s, s.Ribbon.buttonPulsePollingGroups, "Polling Groups");
                Assert.Equal(new[] { "polling_group_id", "name" }, new[] { Text(s.ActiveSheet, 1, 1), Text(s.ActiveSheet, 1, 2) });
                Assert.Equal(new[] { "AHU-1 temperatures", "Chiller plant" }, Column(s.ActiveSheet, 2));

                // Row 2 is the first data row, so this makes the first group the current one.
                SelectRows(s.ActiveSheet, 2, 2);
                Press(s, s.Ribbon.buttonPulseGroupSensors, "Current Polling Group");
                // Sorting by id makes the check independent of the order the rows come back in.
                Assert.Equal(new[] { SupplyAir, ReturnAir }, Column(s.ActiveSheet, 1).OrderBy(id => id));
                Assert.Equal(new[] { "AHU-1 temperatures", "AHU-1 temperatures" }, Column(s.ActiveSheet, 3));
            }
        }

        [Fact]
        public void AddAndRemoveTheSelectedSensorsInTheCurrentGroup()
        {
            using (var s = Start())
            {
                Press(s, s.Ribbon.buttonPulsePollingGroups, "Polling Groups");
                // Row 3 selects the second group, which becomes the group that Add and Remove
                // change.
                SelectRows(s.ActiveSheet, 3, 3);
                Excel.Worksheet all = AllSensors(s);
                SelectRows(all, RowOf(all, RunStatus), RowOf(all, RunStatus));

                s.Ribbon.buttonPulseAddSensors.PerformClick();
                Press(s, s.Ribbon.buttonPulseGroupSensors, "Current Polling Group");
                // The group now holds its seeded sensor plus the one just added.
                Assert.Equal(new[] { ChilledWater, RunStatus }, Column(s.ActiveSheet, 1).OrderBy(id => id));

                s.Ribbon.buttonPulseRemoveSensors.PerformClick();
                s.Ribbon.buttonPulseGroupSensors.PerformClick();
                // Listing the group again after Remove shows the added sensor gone and only the
                // seeded one left.
                Assert.Equal(new[] { ChilledWater }, Column(s.ActiveSheet, 1));
            }
        }

        [Fact]
        public void SensorDataForATimeRange()
        {
            // Seeded readings are stored in UTC; converting to local time gives the values the
            // edit boxes take and the sheet shows on any machine.
            Func<int, int, DateTime> local = (h, m) => new DateTime(2024, 5, 1, h, m, 0, DateTimeKind.Utc).ToLocalTime();
            using (var s = Start())
            {
                Excel.Worksheet all = AllSensors(s);
                SelectRows(all, RowOf(all, SupplyAir), RowOf(all, ReturnAir));
                s.Ribbon.editBoxPulseQueryStart.PerformTextChanged(local(9, 0).ToString("yyyy-MM-dd HH:mm"));
                s.Ribbon.editBoxPulseQueryFinish.PerformTextChanged(local(11, 0).ToString("yyyy-MM-dd HH:mm"));

                s.Ribbon.buttonPulseSensorData.PerformClick();
                s.WaitFor(() => (s.App.StatusBar as string ?? "").StartsWith("Sensor data retrieved"), "the sensor data");
                Assert.Equal("Sensor Query", s.ActiveSheet.Name);
                Assert.Equal(new[] { SupplyAir, SupplyAir, SupplyAir, ReturnAir }, Column(s.ActiveSheet, 1));
                // Inside the two-hour window the supply sensor has three readings and the return
                // sensor one, listed per sensor, with times in the format BACnetAdmin uses.
                Assert.Equal(new[] { local(9, 30), local(10, 0), local(10, 30), local(10, 0) }.Select(d => d.ToString(BACnetAdmin.ISODateFormatStr)), Column(s.ActiveSheet, 4));
                Assert.Equal(new[] { "13.8", "14.1", "14.6", "22.4" }, Column(s.ActiveSheet, 5));
            }
        }

        [Fact]
        public void AllSensorsAndTheFirstSelectedSensorsReadCommandOnTheClipboard()
        {
            using (var s = Start())
            {
                Excel.Worksheet all = AllSensors(s);
                Assert.Equal(new[] { "AHU1-SAT", "AHU1-RAT", "CH1-CHWST", "CH1-RUN" }, Column(all, 5));
                // A sensor in no polling group shows an empty group column.
                Assert.Equal(new[] { "AHU-1 temperatures", "AHU-1 temperatures", "Chiller plant", "" }, Column(all, 8));

                SelectRows(all, RowOf(all, RunStatus), RowOf(all, RunStatus));
                s.Ribbon.buttonPulseCopyReadCommand.PerformClick();
                // The copied text is built from the one selected sensor's row.
                Assert.Equal("read:2001:3:5:85", Clipboard.GetText());
            }
        }

        [Fact]
        public void GroupCommandsWithoutASelectedGroupSaySo()
        {
            using (var s = Start())
            {
                // The two commands word their message differently, so each is matched on its own
                // text.
                Assert.Contains("No Polling Group is selected", Shown(s.Ribbon.buttonPulseGroupSensors.PerformClick).Single());
                Assert.Contains("No polling group selected", Shown(s.Ribbon.buttonPulseAddSensors.PerformClick).Single());
            }
        }

        [Fact]
        public void ARefusedConnectionIsShownAndLeavesTheSheetEmpty()
        {
            // MariaDB listens on 127.0.0.1 only, so 127.0.0.2 refuses the connection.
            using (var s = Start("127.0.0.2"))
            {
                Assert.Contains("Exception: Unable to connect", Shown(s.Ribbon.buttonPulsePollingGroups.PerformClick).Single());
                // The sheet is still created and activated, but with no header row.
                Assert.Equal("Polling Groups", s.ActiveSheet.Name);
                Assert.Equal("", Text(s.ActiveSheet, 1, 1));
            }
        }

        [Fact]
        public void AlarmAndReturnToNormalForTheSelectedSensorsGoToTheViewer()
        {
            using (var viewer = new ViewerListener())
            using (var s = Start())
            {
                // Logging in gives the add-in an active project, whose id every viewer request has
                // to carry.
                s.LogIn();
                // Points the add-in's viewer requests at the local listener's free port.
                s.AddIn.VeoEngine.SetPort(viewer.Port.ToString());
                Excel.Worksheet all = AllSensors(s);
                SelectRows(all, RowOf(all, SupplyAir), RowOf(all, ReturnAir));

                s.Ribbon.buttonPulseTriggerAlarm.PerformClick();
                s.Ribbon.buttonPulseAlarmToNormal.PerformClick();
                string project = m6pb_cs.Guid.Convert(s.AddIn.ActiveVEOProject.ProjectId).ToString();
                // The alarm sends one request per selected sensor with its id in the query string;
                // return-to-normal sends one request without an id, hence only a trailing space
                // after the path.
                Assert.Equal(new[] { "/alarm veoId=" + SupplyAir, "/alarm veoId=" + ReturnAir, "/alarmReturnToNormal " }, viewer.Requests.Select(r => r.Split('\n')[0]));
                Assert.All(viewer.Requests, r => Assert.Contains("projectId=" + project, r));
                Assert.StartsWith("ALARM!!", viewer.Requests[0].Split('\n')[2]);
                // The return-to-normal body lists the selected ids one per line, after the path
                // and query lines.
                Assert.Equal(new[] { SupplyAir, ReturnAir }, viewer.Requests[2].Split('\n').Skip(2));
            }
        }

        /// <summary>
        /// The viewer's side of its HTTP requests, on a free loopback port: keeps each request as
        /// "PATH veoId=...\nQUERY\nBODY LINES" and answers 200.
        /// </summary>
        sealed class ViewerListener : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public int Port { get; }

            public ViewerListener()
            {
                // Port 0 lets the OS pick a free loopback port; the probe is stopped only to learn
                // its number for the HTTP prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add("http://localhost:" + Port + "/");
                listener.Start();
                // Only one request is awaited at a time; Answer starts the next wait.
                listener.BeginGetContext(Answer, null);
            }

            void Answer(IAsyncResult ar)
            {
                HttpListenerContext c;
                // Waiting again right after taking a request lets the next one arrive while this
                // one is handled; once Dispose closes the listener, EndGetContext throws and the
                // catch ends the chain.
                try { c = listener.EndGetContext(ar); listener.BeginGetContext(Answer, null); }
                catch (Exception) { return; }
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string veoId = c.Request.QueryString["veoId"];
                // Thread-pool callbacks can run alongside each other, so entries are added under
                // the list's lock.
                lock (Requests) Requests.Add(c.Request.Url.AbsolutePath + " " + (veoId == null ? "" : "veoId=" + veoId) + "\n" + c.Request.Url.Query + "\n" + body);
                byte[] reply = Encoding.UTF8.GetBytes("OK");
                c.Response.OutputStream.Write(reply, 0, reply.Length);
                c.Response.Close();
            }

            public void Dispose() => listener.Close();
        }
    }
}
