/*
 * Drives the Reports ribbon against a logged-in add-in session. Helpers build inspection,
 * inspection-detail and issue rows and publish each table through the add-in's diff manager and
 * the Save button, then a test presses a report button and reads the finished sheet. Row builds a
 * record from field and value pairs, Diff wraps rows into one record-table diff, and Publish
 * queues the table definition ahead of its rows and waits until the table is known. Run waits for
 * the ribbon's status labels, and Line and Pies turn cells and pie charts into strings the tests
 * compare. The date-range drop-down is set before a report runs to narrow what it counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using m6pb_cs;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using DateTime = System.DateTime;
using Guid = System.Guid;
using Hint = m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>The Reports tab's inspection and issue statistics, on rows the add-in publishes first.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Group names as the session's TeamManager knows them: the seeded team, and the project's
        /// write group, named after the tower project.
        /// </summary>
        const string Commissioning = VeoServerProcess.Team, Writers = VeoServerProcess.TowerName + " Write";
        /// <summary>
        /// Index handed to the date-range drop-down; the report run with it states a range starting
        /// 29 days before today.
        /// </summary>
        const int Last30Days = 6;

        static Guid Group(AddInSession s, string name) => s.AddIn.TeamManager.GetGroupIdForGroupName(name);

        /// <summary>
        /// Takes alternating field metadata and value, on a record made through T's non-public
        /// constructor. Strings become string fields and Guids guid fields, and any other value is
        /// cast to DateTime and stored as a timestamp, so a value of another type throws; an odd
        /// count of arguments throws on the missing value.
        /// </summary>
        static Record Row<T>(params object[] fieldsAndValues) where T : Record
        {
            var r = (Record)Activator.CreateInstance(typeof(T), true);
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                object v = fieldsAndValues[i + 1];
                var f = v is string ? Field.CreateBuilder().SetValueString((string)v)
                    : v is Guid ? new Field.Builder { ValueGuid = ((Guid)v).Convert() } : new Field.Builder { ValueTimestamp = m6pb_cs.DateTime.Convert((DateTime)v) };
                r.SetField((FieldMetadata)fieldsAndValues[i], f);
            }
            return r;
        }

        /// <summary>
        /// Folds every row into one record-table diff of the given type, converting each to its
        /// protocol record; an empty sequence gives a diff with the definition and no rows.
        /// </summary>
        static ProjectDiff Diff(RecordMetadata rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType type, IEnumerable<Record> rows) => new ProjectDiff.Builder
        {
            ProjectDiffId = Guid.NewGuid().Convert(),
            ProjectDiffRecordTable = rows.Aggregate(new ProjectDiff_RecordTable.Builder { DiffType = type, TableId = rmd.Id, TableDefinition = rmd },
                (b, r) => b.AddRow(r.ToRecord(new m6pb_cs.Record.Builder()))).Build(),
        }.Build();

        /// <summary>Publishes the table with its rows from the add-in (Save on the ribbon) and waits for the new table list.</summary>
        static void Publish(AddInSession s, RecordMetadata rmd, params Record[] rows)
        {
            // Both diffs are queued before the single Save click, the definition first.
            s.AddIn.ProjectDiffManager.AddProjectDiff(Diff(rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_TABLE_DEFINITION, new Record[0]));
            s.AddIn.ProjectDiffManager.AddProjectDiff(Diff(rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType.AddRecord, rows));
            s.Ribbon.buttonSave.PerformClick();
            Hint hint = rmd.RecordTableInfo.RecordTableTypeHint;
            // Done once nothing is pending and the table list maps the table's type hint to a
            // non-empty id.
            s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs && s.AddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(hint) != Guid.Empty, "the published " + rmd.RecordTypeName);
        }

        /// <summary>Two inspections, Commissioning's with four details and the writers' with two, one of each 40 days old.</summary>
        static void PublishInspections(AddInSession s)
        {
            Record mine = Row<InspectionRecord>(InspectionRecord.FMD_SUBCONTRACTOR, Group(s, Commissioning));
            Record theirs = Row<InspectionRecord>(InspectionRecord.FMD_SUBCONTRACTOR, Group(s, Writers));
            Publish(s, InspectionRecord.RecordMetadata, mine, theirs);
            // Builds one detail under the given parent, with its status text and a last-modified
            // time the given number of days before now.
            Func<Record, string, int, Record> detail = (parent, status, daysAgo) => Row<InspectionDetailRecord>(InspectionDetailRecord.FMD_PARENT_INSTANCE_ID, parent.InstanceId,
                InspectionDetailRecord.FMD_STATUS, status, InspectionDetailRecord.FMD_LAST_MODIFIED_DATE, DateTime.Now.AddDays(-daysAgo));
            // The reports compare statuses loosely: the lowercase "passed" counts as Passed, while
            // "Failed QC" counts in none of the three columns.
            Publish(s, InspectionDetailRecord.RecordMetadata, detail(mine, "Passed", 0), detail(mine, "passed", 1), detail(mine, "Failed", 2), detail(mine, "Rejected", 40),
                detail(theirs, "Failed QC", 0), detail(theirs, "Passed", 40));
        }

        /// <summary>Five issues: Commissioning's open 2 days, closed after 6 and in progress for 50; the writers' disputed 3 days and closed after 2, 60 days ago.</summary>
        static void PublishIssues(AddInSession s)
        {
            // Builds one issue for the team's group, with an SPIID made from its status and opened
            // and last-modified times the given days before now; a closed issue's days to close
            // come out as opened minus modified.
            Func<string, string, int, int, Record> issue = (team, status, openedDaysAgo, modifiedDaysAgo) => Row<IssueRecord>(IssueRecord.FMD_SPIID, "ISS-" + status,
                IssueRecord.FMD_RESPONSIBLE_TEAM, Group(s, team), IssueRecord.FMD_STATUS, status,
                IssueRecord.FMD_OPENED_DATE, DateTime.Now.AddDays(-openedDaysAgo), IssueRecord.FMD_LAST_MODIFIED_DATE, DateTime.Now.AddDays(-modifiedDaysAgo));
            Publish(s, IssueRecord.RecordMetadata, issue(Commissioning, "Open", 2, 2), issue(Commissioning, "Closed", 10, 4), issue(Commissioning, "In Progress", 50, 50),
                issue(Writers, "Disputed", 3, 3), issue(Writers, "closed", 60, 58));
        }

        /// <summary>Presses the report's button and waits until the report is done; its sheet.</summary>
        static Excel.Worksheet Run(AddInSession s, Microsoft.Office.Tools.Ribbon.RibbonButton button, string sheetName)
        {
            button.PerformClick();
            // Both labels must match: the first says Done and the second names this run's sheet,
            // which tells it apart from an earlier report.
            s.WaitFor(() => s.Ribbon.labelReportsInfo1.Label == "Done" && s.Ribbon.labelReportsInfo2.Label == sheetName, "the report " + sheetName);
            Excel.Worksheet ws = (Excel.Worksheet)s.App.ActiveWorkbook.Worksheets[sheetName];
            // Report sheets carry a VEOReport custom property set to "true".
            Assert.Equal("true", ws.CustomProperties["VEOReport"].Value);
            return ws;
        }

        /// <summary>
        /// Cells 1 to columns of the row joined with "|"; with the invariant culture a Value2 count
        /// of 2.0 reads "2", and an empty cell gives an empty string.
        /// </summary>
        static string Line(Excel.Worksheet ws, int row, int columns) =>
            string.Join("|", Enumerable.Range(1, columns).Select(c => Convert.ToString(((Excel.Range)ws.Cells[row, c]).Value2, CultureInfo.InvariantCulture)));

        static string Pie(Excel.ChartObject o)
        {
            Assert.Equal(Excel.XlChartType.xlPie, o.Chart.ChartType);
            var series = (Excel.Series)o.Chart.SeriesCollection(1);
            // The title, then each category paired with its value in series order, for example
            // "Commissioning: Rejected 1, Failed 1, Passed 2".
            return o.Chart.ChartTitle.Text + ": " + string.Join(", ", ((Array)series.XValues).Cast<object>().Zip(((Array)series.Values).Cast<object>(), (x, v) => x + " " + v));
        }

        /// <summary>
        /// One string per chart object on the sheet, in the sheet's chart order; a table report has
        /// none.
        /// </summary>
        static List<string> Pies(Excel.Worksheet ws) => ((Excel.ChartObjects)ws.ChartObjects()).Cast<Excel.ChartObject>().Select(Pie).ToList();

        [Fact]
        public void InspectionStatsCountTheDetailsPerSubcontractorInTheChosenDateRange()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                PublishInspections(s);

                Excel.Worksheet all = Run(s, s.Ribbon.buttonInspectionStatsByGroup, "VEO Inspection Report");
                Assert.StartsWith("Inspection Stats by Group for date range: All", (string)((Excel.Range)all.Cells[1, 1]).Value2);
                // Header in row 3, one row per subcontractor from row 4, totals last. Over all
                // dates Commissioning counts its Rejected, its Failed and two passes, and the
                // writers' only counted detail is their 40-day-old Passed.
                Assert.Equal("Subcontractor|Rejected|Failed|Passed", Line(all, 3, 4));
                Assert.Equal("Commissioning|1|1|2", Line(all, 4, 4));
                Assert.Equal(Writers + "|0|0|1", Line(all, 5, 4));
                Assert.Equal("Project TOTALS:|1|1|3", Line(all, 6, 4));
                Assert.Empty(Pies(all));

                // Within 30 days Commissioning loses its 40-day-old Rejected, giving 0|1|2, and
                // the writers lose their Passed, giving 0|0|0.
                s.Ribbon.dropDownReportDateMode.PerformSelectionChanged(Last30Days);
                Excel.Worksheet recent = Run(s, s.Ribbon.buttonInspectionStatsByGroup, "VEO Inspection Report-2");
                Assert.Contains("for date range: from " + DateTime.Today.AddDays(-29).ToShortDateString(), (string)((Excel.Range)recent.Cells[1, 1]).Value2);
                Assert.Equal("Commissioning|0|1|2", Line(recent, 4, 4));
                Assert.Equal(Writers + "|0|0|0", Line(recent, 5, 4));
                Assert.Equal("Project TOTALS:|0|1|2", Line(recent, 6, 4));
            }
        }

        [Fact]
        public void InspectionPiesShowEachSubcontractorWithCountedDetailsAndTheProject()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                PublishInspections(s);

                Excel.Worksheet ws = Run(s, s.Ribbon.buttonInspectionStatsByGroupPie, "VEO Inspection Report");
                // The pie report leaves row 4 empty, where the table report puts its first
                // subcontractor.
                Assert.Null(((Excel.Range)ws.Cells[4, 1]).Value2);
                Assert.Equal(new[] { "Commissioning: Rejected 1, Failed 1, Passed 2", Writers + ": Rejected 0, Failed 0, Passed 1", "Project TOTALS: Rejected 1, Failed 1, Passed 3" }, Pies(ws));
            }
        }

        [Fact]
        public void IssueStatsCountTheIssuesPerTeamOpenedInTheDateRangeWithTheirDaysToClose()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                PublishIssues(s);

                // With the 30-day range the issues opened 50 and 60 days ago drop out, leaving
                // three.
                s.Ribbon.dropDownReportDateMode.PerformSelectionChanged(Last30Days);
                Excel.Worksheet ws = Run(s, s.Ribbon.buttonIssueStatsByGroup, "VEO Issue Report");
                Assert.Equal("Responsible Team|Open|In Progress|Closed|Ready for Inspection|Disputed|Avg Days to Close|Avg Days to Close (incl. currently open)", Line(ws, 3, 8));
                Assert.Equal("Commissioning|1|0|1|0|0", Line(ws, 4, 6));
                Assert.Equal(Writers + "|0|0|0|0|1", Line(ws, 5, 6));
                Func<int, int, double> days = (row, column) => Math.Round((double)((Excel.Range)ws.Cells[row, column]).Value2, 2);
                // Commissioning's only closed issue took 10 - 4 = 6 days; counting its open issue,
                // open 2 days, gives (6 + 2) / 2 = 4. The writers have no closed issue in range,
                // shown as 0, and their disputed issue open 3 days gives 3.
                Assert.Equal(new[] { 6.0, 4.0, 0.0, 3.0 }, new[] { days(4, 7), days(4, 8), days(5, 7), days(5, 8) });
                Assert.Equal("Project TOTALS:|1|0|1|0|1", Line(ws, 6, 6));
                Assert.Empty(Pies(ws));
            }
        }

        [Fact]
        public void ARangedReportLeavesTheTablesOwnQueryForTheRefreshAfterASave()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                PublishIssues(s);
                int idColumn = ExcelVEOEngine.VEOProtoHelper.GetColumnIndex(IssueRecord.RecordMetadata, IssueRecord.FMD_SPIID);
                // Counts rows 2 to 11 whose SPIID cell is filled.
                Func<Excel.Worksheet, int> rows = sheet => Enumerable.Range(2, 10).Count(r => ((Excel.Range)sheet.Cells[r, idColumn]).Value2 != null);
                // The IssueRecord button may not be on the Query Table menu yet, so it is looked
                // up again on each poll.
                Func<Microsoft.Office.Tools.Ribbon.RibbonButton> item = () => s.Ribbon.menuQueryTable.Items.OfType<Microsoft.Office.Tools.Ribbon.RibbonButton>().FirstOrDefault(i => i.Label == "IssueRecord");
                s.WaitFor(() => item() != null, "IssueRecord under Query Table");
                item().PerformClick();
                // Opening the table fills a sheet named IssueRecord with all five issues.
                s.WaitFor(() => s.ActiveSheet.Name == "IssueRecord" && rows(s.ActiveSheet) == 5, "the issues' sheet");
                Excel.Worksheet issues = s.ActiveSheet;

                s.Ribbon.dropDownReportDateMode.PerformSelectionChanged(Last30Days);
                Run(s, s.Ribbon.buttonIssueStatsByGroup, "VEO Issue Report");
                issues.Activate();
                ((Excel.Range)issues.Cells[2, idColumn]).Value2 = "ISS-1";
                // Cleared so the wait below only sees status text written after the Save.
                s.App.StatusBar = "";
                s.Ribbon.buttonSave.PerformClick();
                s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs && (s.App.StatusBar as string ?? "").Contains("Query response complete"), "the refresh after the save");
                // Still five: the refresh uses the table's own query, not the report's 30-day
                // range, which would leave three.
                Assert.Equal(5, rows(issues));
            }
        }

        [Fact]
        public void IssuePiesShowEachTeamsStatusesAndTheProjectsInTheirColours()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                PublishIssues(s);

                Excel.Worksheet ws = Run(s, s.Ribbon.buttonIssueStatsByGroupPie, "VEO Issue Report");
                // Columns 2 to 6 of row 1 each hold a single space.
                Assert.EndsWith("| | | | | ", Line(ws, 1, 6));
                // Over all dates every issue counts, only statuses with issues appear as slices,
                // and the lowercase "closed" adds to Closed.
                Assert.Equal(new[] { "Commissioning: Open 1, In Progress 1, Closed 1", Writers + ": Closed 1, Disputed 1", "Project TOTALS: Open 1, In Progress 1, Closed 2, Disputed 1" }, Pies(ws));
                // Point 2 of the second chart is the writers' Disputed slice; its colour is
                // compared as the OLE value of RGB 192, 80, 77.
                var disputed = (Excel.Point)((Excel.Series)((Excel.ChartObject)ws.ChartObjects(2)).Chart.SeriesCollection(1)).Points(2);
                Assert.Equal((double)System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 80, 77)), disputed.Interior.Color);
            }
        }

        [Fact]
        public void AReportWhoseTableTheProjectLacksSaysSoAndLeavesItsSheetEmpty()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                var shown = new List<string>();
                // Nothing is published, so each report finds no table and shows one message box;
                // both are closed and their texts kept.
                using (new DialogAnswers(DialogAnswers.Close(shown), DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonInspectionStatsByGroup.PerformClick();
                    s.Ribbon.buttonIssueStatsByGroupPie.PerformClick();
                }
                Assert.Contains("Error determining inspection table id", shown[0]);
                Assert.Contains("Error determining issue table id", shown[1]);
                // The status label stays at the querying step, and the issue report's sheet exists
                // but is blank.
                Assert.Equal("Querying database", s.Ribbon.labelReportsInfo1.Label);
                Assert.Null(((Excel.Range)((Excel.Worksheet)s.App.ActiveWorkbook.Worksheets["VEO Issue Report"]).Cells[1, 1]).Value2);
            }
        }
    }
}
