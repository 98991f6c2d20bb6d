/*
 * Builds an Excel worksheet that breaks down the issues opened within a date range by responsible
 * team and status. The output is a table, pie charts, or both, depending on the two constructor
 * flags. Start adds the sheet and sends one ranged query for the issue table, recording the table
 * id in pendingQueryList. handleRecordQueryResponse keeps the records from the matching response,
 * maps each issue to its team, sorts the team ids by group name and seeds a zeroed per-status
 * count for each team name. Once nothing is pending, calculateIssueStatsAndCreateCharts counts
 * statuses and close times per team, writes rows or places charts, and adds project totals.
 * Finally reportComplete clears the per-run collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using ExcelObj = Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using Google.ProtocolBuffers;

namespace ExcelVEOAddIn.Reports
{
    internal class Report_IssueStatsByGroup : AbstractReport
    {
        /// <summary>
        /// Order matters: the worksheet status columns, the COL_CLOSED index, the column-to-index
        /// arithmetic and the pie slices all follow this order. Matching against record status
        /// values ignores case.
        /// </summary>
        static String[] STATUS_NAMES = new String[] { "Open", "In Progress", "Closed", "Ready for Inspection", "Disputed" };

        private const int COL_RESPONSIBLE_TEAM = 1;
        private const int COL_OPEN = 0;
        /// <summary>
        /// Used as an index into STATUS_NAMES rather than as a column: STATUS_NAMES[2] is "Closed",
        /// the only status whose issues count toward the closed-only average.
        /// </summary>
        private const int COL_CLOSED = 2;
        /// <summary>
        /// Status counts fill columns 2 to COL_LAST_STATUS, with column c holding STATUS_NAMES[c -
        /// 2]; column 1 holds the team name.
        /// </summary>
        private const int COL_FIRST_STATUS = 2;
        /// <summary>
        /// With five statuses this is 2 + 5 - 1 = 6, so the two average columns follow at 7 and 8.
        /// </summary>
        private int COL_LAST_STATUS = COL_FIRST_STATUS + STATUS_NAMES.Length - 1;

        /// <summary>
        /// Size in points of each per-team pie chart; the project totals chart uses a fixed 350 by
        /// 270 instead.
        /// </summary>
        private const int CHART_WIDTH = 170;
        private const int CHART_HEIGHT = 130;

        /// <summary>
        /// Sets the charts per layout row from the third row onward, and in chart-only mode also
        /// how many worksheet rows are made tall.
        /// </summary>
        private const int CHARTS_PER_ROW = 5;
        /// <summary>
        /// Left position for charts from the third layout row onward. The totals chart uses it as
        /// both its left and its top.
        /// </summary>
        private const int CHARTS_X_START = 20;

        /// <summary>
        /// Sheet created by Start; every later cell write and chart goes onto it.
        /// </summary>
        private Worksheet chartSheet;

        private bool populateWorksheetCells;
        private bool createPieCharts;

        /// <summary>
        /// Records from the query response, scanned in full once per team while counting, so the
        /// work grows with teams times issues.
        /// </summary>
        private List<M6Geometry.ObjectProperties.Record> issueRecordList = new List<M6Geometry.ObjectProperties.Record>();
        /// <summary>
        /// Distinct team ids, including Guid.Empty when an issue has no responsible team, so such
        /// issues form their own group.
        /// </summary>
        private HashSet<Guid> responsibleTeamIdSet = new HashSet<Guid>();
        /// <summary>
        /// Contents of responsibleTeamIdSet ordered by group name; rows and charts are emitted in
        /// this order.
        /// </summary>
        private List<Guid> responsibleTeamIdListSortedByName = new List<Guid>();
        //<teamname,<status,count>>;
        private Dictionary<String, Dictionary<String, int>> teamToStatusToCountMap = new Dictionary<String, Dictionary<string, int>>();
        /// <summary>
        /// Keyed by record instance id; if an id repeats, the last team seen wins.
        /// </summary>
        private Dictionary<Guid, Guid> issueIdToResponsibleTeamIdMap = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Project totals per status, built by adding each team's counts after that team is
        /// processed; zeroed at the start of every calculation.
        /// </summary>
        private Dictionary<String, int> statusToTotalCountMap = new Dictionary<string, int>();

        /// <summary>
        /// OLE colour per status name, so a status keeps the same slice colour in every chart. It
        /// holds an entry for each STATUS_NAMES value, so lookups by status name succeed.
        /// </summary>
        private Dictionary<String, int> statusToColorMap = new Dictionary<string, int>();

        /// <summary>
        /// The two flags are independent: populateWorksheetCells controls headers and table rows,
        /// createPieCharts controls the charts. The colour map is filled here so it is ready before
        /// any chart is drawn.
        /// </summary>
        public Report_IssueStatsByGroup(bool populateWorksheetCells, bool createPieCharts):base()
        {
            this.reportName = "Issue Stats by Group";
            this.populateWorksheetCells = populateWorksheetCells;
            this.createPieCharts = createPieCharts;

            // ColorTranslator.ToOle converts each RGB colour to the integer form that Excel's
            // Color properties take.
            statusToColorMap[STATUS_NAMES[0]] = System.Drawing.ColorTranslator.ToOle(
                System.Drawing.Color.FromArgb(75, 172, 198));
            statusToColorMap[STATUS_NAMES[1]] = System.Drawing.ColorTranslator.ToOle(
                System.Drawing.Color.FromArgb(79, 129, 189));
            statusToColorMap[STATUS_NAMES[2]] = System.Drawing.ColorTranslator.ToOle(
                System.Drawing.Color.FromArgb(155, 187, 89));
            statusToColorMap[STATUS_NAMES[3]] = System.Drawing.ColorTranslator.ToOle(
                System.Drawing.Color.FromArgb(179, 162, 199));
            statusToColorMap[STATUS_NAMES[4]] = System.Drawing.ColorTranslator.ToOle(
                System.Drawing.Color.FromArgb(192, 80, 77));
        }

        /// <summary>
        /// Creates and tags the report sheet, then sends the query; the rest of the report runs
        /// when handleRecordQueryResponse receives the response. If the issue table id or the
        /// opened-date field cannot be found, a message is shown and no query is sent, so nothing
        /// further happens for this run.
        /// </summary>
        public override void Start(DateTime dateRangeStart, DateTime dateRangeEnd)
        {
            this.dateRangeStart = dateRangeStart;
            this.dateRangeEnd = dateRangeEnd;

            ExcelObj.Workbook activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            chartSheet = activeWorkbook.Worksheets.Add() as ExcelObj.Worksheet;
            setWorksheetName("VEO Issue Report", chartSheet);            

            // The "VEOReport" custom property set to "true" marks the sheet as a report sheet.
            chartSheet.CustomProperties.Add("VEOReport", "true");

            updateReportsProgress("Querying database", "");

            //
            // Query issue table
            //
            Guid tableId = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(
                m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint.Issue);

            if (System.Guid.Empty.Equals(tableId))
            {
                System.Windows.Forms.MessageBox.Show("Error determining issue table id");
                return;
            }

            m6pb_cs.RecordMetadata recordMetadata = Globals.ThisAddIn.RecordTableManager.GetRecordMetadataForRecordTableTypeHint(
                m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint.Issue);

            // qp1 and qp2 together select issues whose opened date lies in (start, end]. An issue
            // opened exactly at dateRangeStart is excluded, while one opened exactly at
            // dateRangeEnd is included.
            m6pb_cs.QueryParticle.Builder qp1 = m6pb_cs.QueryParticle.CreateBuilder();
            m6pb_cs.Field.Builder field1 = m6pb_cs.Field.CreateBuilder();
            field1.ValueTimestamp = m6pb_cs.DateTime.Convert(dateRangeStart);
            qp1.Field = field1.Build();

            // The field filtered on is the opened-date field, found by name in the issue table's
            // metadata from the table manager.
            m6pb_cs.FieldMetadata fmdModDtTime = getFmdByName("FMD_OPENED_DATE", recordMetadata);
            if (fmdModDtTime == null)
            {
                System.Windows.Forms.MessageBox.Show("Error determining modified date field");
                return;
            }

            qp1.FieldType = fmdModDtTime;
            qp1.EvalType = m6pb_cs.QueryParticle.Types.EvalType.Gt;

            m6pb_cs.QueryParticle.Builder qp2 = m6pb_cs.QueryParticle.CreateBuilder();
            m6pb_cs.Field.Builder field2 = m6pb_cs.Field.CreateBuilder();
            field2.ValueTimestamp = m6pb_cs.DateTime.Convert(dateRangeEnd);
            qp2.Field = field2.Build();
            qp2.FieldType = fmdModDtTime;
            qp2.EvalType = m6pb_cs.QueryParticle.Types.EvalType.Le;

            // A BoolOp particle with And joins the two comparisons as its left and right children.
            m6pb_cs.QueryParticle.Builder qpAnd = m6pb_cs.QueryParticle.CreateBuilder();
            qpAnd.ParticleType = m6pb_cs.QueryParticle.Types.ParticleType.BoolOp;
            qpAnd.LeftParticle = qp1.Build();
            qpAnd.RightParticle = qp2.Build();
            qpAnd.BooleanOp = m6pb_cs.QueryParticle.Types.BoolType.And;

            m6pb_cs.RecordQuery.Builder rqb = m6pb_cs.RecordQuery.CreateBuilder();
            rqb.TableId = m6pb_cs.Guid.Convert(tableId);
            rqb.Particle = qpAnd.Build();
            
            // Keep track of queries in progress via queryList.  As query responses are
            // received we remove them from the list.  When the list is empty all query
            // responses have been received.
            pendingQueryList.Add(tableId);
            // Sent straight to the network manager: a report's ranged query is not the table's latest query.
            Globals.ThisAddIn.NetworkManager.SendQuery(Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId, rqb.Build(), Guid.NewGuid());
        }

        /// <summary>
        /// Clears the per-run issue collections before the base class completes the report, so a
        /// later run on the same instance starts empty. The count maps are handled elsewhere:
        /// statusToTotalCountMap is re-zeroed in the calculation, and each team's map is replaced
        /// when a response is processed.
        /// </summary>
        protected override void reportComplete()
        {
            this.issueRecordList.Clear();
            this.responsibleTeamIdSet.Clear();
            this.responsibleTeamIdListSortedByName.Clear();
            this.issueIdToResponsibleTeamIdMap.Clear();
            base.reportComplete();
        }

        /// <summary>
        /// Returns false for responses whose table is not in pendingQueryList. Records are read
        /// only from a response that carries record metadata and belongs to the issue table. Any
        /// accepted response removes its table id from the pending list, so with the single query
        /// sent by Start, one response completes the run.
        /// </summary>
        public override bool handleRecordQueryResponse(m6pb_cs.Msg_RecordQueryResponse rqr)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rqr.TableId);

            // bail if this table id is not the response we are waiting for
            if (pendingQueryList.Contains(tableId) == false)
                return false;

            // Query response will contain metadata only if this is the first query response
            // retrieving records for this table

            // If first query for issue table, save list of issues and prepare the
            // status counts per responsible team.
            if (rqr.HasRecordMetadata)
            {
                // The responsible-team field is located in the metadata carried by the response
                // itself, not in the metadata from the table manager.
                Guid tableIdIssue = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(
                    m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint.Issue);

                if (tableId.Equals(tableIdIssue))
                {
                    updateReportsProgress("processing issues", "");

                    m6pb_cs.RecordMetadata recordMetadata = rqr.RecordMetadata;
                                 
                    m6pb_cs.FieldMetadata fmd = getFmdByName("FMD_RESPONSIBLE_TEAM", recordMetadata);
                    if (fmd == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Error:  cannot determine responsible team field");
                        return false;
                    }

                    List<String> spidsWithoutResponsibleTeam = new List<string>();

                    // Cleared so that a second metadata-bearing response replaces the list rather
                    // than appending to it.
                    issueRecordList.Clear();
                    foreach (m6pb_cs.Record protoRecord in rqr.RecordList)
                    {
                        // FromRecord may return null; such records are skipped and appear in no
                        // count.
                        M6Geometry.ObjectProperties.Record record = M6Geometry.ObjectProperties.Record.FromRecord(protoRecord);
                        if (record != null)
                        {
                            m6pb_cs.Field.Builder field = record.GetField(fmd);
                            Guid teamId = m6pb_cs.Guid.Convert(field.ValueGuid);
                            // Issues with no team are still kept and grouped under Guid.Empty.
                            // Their FMD_SPIID values are collected for a single warning dialog.
                            if (teamId == Guid.Empty)
                                spidsWithoutResponsibleTeam.Add(record.GetField(IssueRecord.FMD_SPIID).ValueString);
                            
                            issueRecordList.Add(record);
                            responsibleTeamIdSet.Add(teamId);
                            issueIdToResponsibleTeamIdMap[record.InstanceId] = teamId;
                        }
                    }

                    // The wording follows the count: one issue gives "There is 1 issue", three
                    // give "There are 3 issues", followed by the ids separated by tab-newline.
                    if (spidsWithoutResponsibleTeam.Count > 0)
                    {
                        System.Windows.Forms.MessageBox.Show(String.Format("There {0} {1} {2} with an unspecified Responsible Team:\n{3}",
                            spidsWithoutResponsibleTeam.Count > 1 ? "are" : "is",
                            spidsWithoutResponsibleTeam.Count,
                            spidsWithoutResponsibleTeam.Count > 1 ? "issues" : "issue",
                            String.Join("\t\n", spidsWithoutResponsibleTeam.ToArray())));
                    }

                    // build list of sorted team ids
                    responsibleTeamIdListSortedByName.Clear();
                    responsibleTeamIdListSortedByName.AddRange(responsibleTeamIdSet);
                    // Ordered with String.CompareTo on the names from TeamManager, a
                    // culture-sensitive comparison; each comparison looks up both names again.
                    responsibleTeamIdListSortedByName.Sort(
                        (Guid subId1, Guid subId2) =>
                        {
                            String groupName1 = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subId1);
                            String groupName2 = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subId2);
                            return groupName1.CompareTo(groupName2);
                        }
                    );

                    // prepare team to status to count map
                    foreach (Guid teamId in responsibleTeamIdListSortedByName)
                    {
                        // Counts are keyed by team name, not by id. Every status starts at zero so
                        // the counting pass can increment without checking for missing keys.
                        string teamName = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(teamId);
                        Dictionary<String, int> statusToCount = new Dictionary<string, int>();
                        foreach (string statusName in STATUS_NAMES)
                        {
                            statusToCount[statusName] = 0;
                        }

                        teamToStatusToCountMap[teamName] = statusToCount;
                    }
                }
            }

            // Remove query from pending list.
            // If list is empty (e.g. all queries complete) finish report.
            pendingQueryList.Remove(tableId);
            // queriesComplete runs once, on the response that empties the list.
            if (pendingQueryList.Count == 0)
            {
                queriesComplete();
            }
            return true;
        }

        private void queriesComplete()
        {
            calculateIssueStatsAndCreateCharts();
        }

        /// <summary>
        /// Runs after all records are in. Row 1 holds the title, row 3 the headers, and team rows
        /// start at row 4. currentRow advances for every team even when no cells are written, so
        /// the totals row lands just below the last team. If the status, team, opened-date or
        /// last-modified field cannot be found, a message is shown and the method returns without
        /// calling reportComplete.
        /// </summary>
        private void calculateIssueStatsAndCreateCharts()
        {
            int currentRow = 4; // stat list starts on row 4

            int chartCtr = 0;
            // chartDrawOffset is passed to createPieChart as a chart's left position and
            // chartDrawX as its top; the layout steps below move both.
            int chartDrawOffset = 380;
            int chartDrawX = CHARTS_X_START;
            int pageCount = 0;
            int teamCtr = 0;
            // Subtracted from a worksheet column to get the STATUS_NAMES index, because the first
            // status sits in column 2.
            int COL_STATUS_INDEX_DECREMENT = 2;

            //
            // calc total count per status
            //
            foreach (String statusName in STATUS_NAMES)
            {
                // Reset on every run so totals never carry over from an earlier calculation.
                statusToTotalCountMap[statusName] = 0;
            }

            //
            // prepare worksheet and calc stats
            //
            {
                //
                // build title and categories
                //
                Excel.Range lastTitle = chartSheet.Cells[1, 1];
                // The report label goes in A1, coloured grey.
                lastTitle.Value2 = this.getReportLabelString();
                lastTitle.Font.Color = System.Drawing.ColorTranslator.ToOle(
                    System.Drawing.Color.Gray);

                if (populateWorksheetCells)
                {
                    Excel.Range lastCell = chartSheet.Cells[3, 1];
                    lastCell.Value2 = "Responsible Team";
                    lastCell.Font.Bold = true;

                    // Assigning the STATUS_NAMES array to row 3, columns 2 to 6, writes one header
                    // per status in array order.
                    Excel.Range statusNameRange = chartSheet.get_Range(
                        chartSheet.Cells[3, COL_FIRST_STATUS], chartSheet.Cells[3, COL_LAST_STATUS]);
                    statusNameRange.Value2 = STATUS_NAMES;
                    statusNameRange.Font.Bold = true;

                    lastCell = chartSheet.Cells[3, COL_LAST_STATUS + 1];
                    lastCell.Value2 = "Avg Days to Close";
                    lastCell.Font.Bold = true;

                    lastCell = chartSheet.Cells[3, COL_LAST_STATUS + 2];
                    lastCell.Value2 = "Avg Days to Close (incl. currently open)";
                    lastCell.Font.Bold = true;

                    chartSheet.Cells[Type.Missing, 1].EntireColumn.ColumnWidth = 40;

                    // This spans columns 2 to 7; column 7 is widened again to 16 just below.
                    Excel.Range timeToCloseRange = chartSheet.get_Range(
                        chartSheet.Cells[Type.Missing, COL_FIRST_STATUS], chartSheet.Cells[Type.Missing, COL_FIRST_STATUS + STATUS_NAMES.Length]);
                    timeToCloseRange.ColumnWidth = 10;

                    chartSheet.Cells[Type.Missing, COL_LAST_STATUS + 1].EntireColumn.ColumnWidth = 16;
                    chartSheet.Cells[Type.Missing, COL_LAST_STATUS + 2].EntireColumn.ColumnWidth = 16;

                    // Format chart header row
                    chartSheet.Rows[3, Type.Missing].EntireRow.RowHeight = 45; // in the chart row
                    chartSheet.Rows[3, Type.Missing].EntireRow.WrapText = true;
                    chartSheet.Rows[3, Type.Missing].EntireRow.VerticalAlignment = (int)Excel.XlVAlign.xlVAlignCenter;
                }
                else
                {
                    // Chart-only mode writes a single space into each of B1 to F1 and makes column
                    // A 175 wide.
                    Excel.Range tlr = chartSheet.get_Range(
                        chartSheet.Cells[1, 2], chartSheet.Cells[1, COL_LAST_STATUS]);
                    tlr.Value2 = Enumerable.Repeat(" ", STATUS_NAMES.Length).ToArray();

                    chartSheet.Cells[Type.Missing, 1].EntireColumn.ColumnWidth = 175;

                    // Format chart rows
                    int rowsReqdForChart = (responsibleTeamIdSet.Count / CHARTS_PER_ROW) + 2;
                    // Rows 4 through rowsReqdForChart + 4 are made 140.25 tall. With 7 teams, 7 /
                    // 5 = 1 plus 2 gives 3, so rows 4 to 7 are resized.
                    for (int rowIdx = 4; rowIdx < rowsReqdForChart + 3 + 2; rowIdx++)
                    {
                        chartSheet.Rows[rowIdx, Type.Missing].EntireRow.RowHeight = 140.25; // in the chart row
                    }
                }

                // Field lookups here use the table manager's issue metadata rather than the
                // metadata from the response.
                m6pb_cs.RecordMetadata issueRecordMetadata = Globals.ThisAddIn.RecordTableManager.GetRecordMetadataForRecordTableTypeHint(
                    m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint.Issue);

                m6pb_cs.FieldMetadata fmdStatus = getFmdByName("FMD_STATUS", issueRecordMetadata);
                if (fmdStatus == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error:  cannot determine issue status field");
                    return;
                }

                m6pb_cs.FieldMetadata fmdRespTeam = getFmdByName("FMD_RESPONSIBLE_TEAM", issueRecordMetadata);
                if (fmdRespTeam == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error:  cannot determine issue Responsible Team field");
                    return;
                }

                m6pb_cs.FieldMetadata fmdOpenedDate = getFmdByName("FMD_OPENED_DATE", issueRecordMetadata);
                if (fmdOpenedDate == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error:  cannot determine issue Opened Date field");
                    return;
                }

                m6pb_cs.FieldMetadata fmdLastModDate = getFmdByName("FMD_LAST_MODIFIED_DATE", issueRecordMetadata);
                if (fmdLastModDate == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error:  cannot determine issue Last Modified Date field");
                    return;
                }

                // foreach group of issues, create a row in the table
                foreach (Guid teamId in responsibleTeamIdListSortedByName)
                {
                    string teamName = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(teamId);
                    // This is the map seeded for this name in handleRecordQueryResponse; it is
                    // updated in place and later read for the row, the chart and the totals.
                    Dictionary<String, int> statusToTotalCount = this.teamToStatusToCountMap[teamName];
                    updateReportsProgress("calculating stats", teamName);
                    // Two running sums: one over closed issues only, and one that also adds the
                    // time every other issue has been open up to now.
                    TimeSpan timeToCloseCumClosed = new TimeSpan();
                    TimeSpan timeToCloseCumAll = new TimeSpan();
                    int closedIssueCount = 0;
                    int allIssueCount = 0;

                    // calc number for each status
                    foreach (M6Geometry.ObjectProperties.Record issueRecord in this.issueRecordList)
                    {
                        // The team is read again from each record, so the whole issue list is
                        // scanned for every team.
                        Guid currentTeamId = m6pb_cs.Guid.Convert(issueRecord.GetField(fmdRespTeam).ValueGuid);
                        if (teamId.Equals(currentTeamId))
                        {
                            m6pb_cs.Field.Builder statusField = issueRecord.GetField(fmdStatus);

                            //
                            // which status is this?
                            //
                            foreach (string statusName in STATUS_NAMES)
                            {
                                // A status that matches no name lands in no status column, but it
                                // still enters the including-open average below, because only
                                // "Closed" takes the closed branch.
                                if (statusName.Equals(statusField.ValueString, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int issueCountForStatus = statusToTotalCount[statusName];
                                    statusToTotalCount[statusName] = issueCountForStatus + 1;
                                }
                            }

                            // calc avg days to close.  only include closed issues (also calc avg including open)
                            if (STATUS_NAMES[COL_CLOSED].Equals(statusField.ValueString, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // For a closed issue, time to close is last-modified date minus
                                // opened date, added to both sums.
                                m6pb_cs.Field.Builder openDate = issueRecord.GetField(fmdOpenedDate);
                                m6pb_cs.Field.Builder lastModDate = issueRecord.GetField(fmdLastModDate);

                                DateTime openDateTime = m6pb_cs.DateTime.Convert(openDate.ValueTimestamp);
                                DateTime lastModDateTime = m6pb_cs.DateTime.Convert(lastModDate.ValueTimestamp);

                                timeToCloseCumClosed = timeToCloseCumClosed + (lastModDateTime.Subtract(openDateTime));
                                timeToCloseCumAll = timeToCloseCumAll + (lastModDateTime.Subtract(openDateTime));
                                closedIssueCount++;
                            }
                            else
                            {
                                // For any other status, elapsed time runs to DateTime.Now, so the
                                // including-open average depends on when the report is run.
                                // allIssueCount counts only these non-closed issues.
                                m6pb_cs.Field.Builder openDate = issueRecord.GetField(fmdOpenedDate);
                                DateTime openDateTime = m6pb_cs.DateTime.Convert(openDate.ValueTimestamp);
                                timeToCloseCumAll = timeToCloseCumAll + (DateTime.Now.Subtract(openDateTime));
                                allIssueCount++;
                            }
                        }
                    }

                    // A zero count gives 0.0 instead of dividing. Example: closed issues that took
                    // 2 and 4 days plus one open issue opened 9 days ago give 6 / 2 = 3.0
                    // excluding open and 15 / 3 = 5.0 including open.
                    double daysToCloseAverageExclOpen = closedIssueCount == 0 ? 0.0 : timeToCloseCumClosed.TotalDays / closedIssueCount;
                    double daysToCloseAverageIncOpen = (closedIssueCount + allIssueCount) == 0 ? 0.0 : timeToCloseCumAll.TotalDays / (closedIssueCount + allIssueCount);

                    // insert them into the table
                    if (populateWorksheetCells == true)
                    {
                        Range lastCell = chartSheet.Cells[currentRow, 1];
                        lastCell.Value2 = teamName;

                        for (int colIdx = COL_FIRST_STATUS; colIdx <= COL_LAST_STATUS; colIdx++)
                        {
                            lastCell = chartSheet.Cells[currentRow, colIdx];
                            // Column c gets the count for STATUS_NAMES[c - 2]: column 2 gets Open,
                            // column 6 gets Disputed.
                            lastCell.set_Value(Type.Missing, statusToTotalCount[STATUS_NAMES[colIdx - COL_STATUS_INDEX_DECREMENT]]);
                        }

                        lastCell = chartSheet.Cells[currentRow, COL_LAST_STATUS + 1];
                        lastCell.set_Value(Type.Missing, daysToCloseAverageExclOpen);

                        lastCell = chartSheet.Cells[currentRow, COL_LAST_STATUS + 2];
                        lastCell.set_Value(Type.Missing, daysToCloseAverageIncOpen);
                    }

                    if (createPieCharts)
                    {
                        // Only statuses with a nonzero count become slices. A team with no counted
                        // status gets no chart, and the layout counters advance only when a chart
                        // is drawn.
                        int teamIssueCount = 0;
                        List<String> nonZeroStatusNames = new List<string>();
                        List<int> nonZeroStatusCounts = new List<int>();

                        foreach (String statusName in STATUS_NAMES)
                        {
                            int issueCount = statusToTotalCount[statusName];
                            teamIssueCount += issueCount;

                            if (issueCount > 0)
                            {
                                nonZeroStatusNames.Add(statusName);
                                nonZeroStatusCounts.Add(issueCount);
                            }
                        }

                        if (teamIssueCount > 0)
                        {
                            createPieChart(currentRow, chartDrawOffset, chartDrawX,
                                teamName, CHART_WIDTH, CHART_HEIGHT, nonZeroStatusNames.ToArray(), nonZeroStatusCounts.ToArray());

                            // The first six charts fill two rows of three at lefts 380, 560 and
                            // 740, tops 20 then 160; pageCount reaching 3 and 6 drops the top by
                            // 140 and raises teamCtr. When teamCtr reaches 2 the left resets to 20
                            // and the top becomes 300. From then on chartCtr counts charts, five
                            // per row at lefts 20, 200, 380, 560 and 740, wrapping 140 lower after
                            // every fifth.
                            if (teamCtr < 2)
                                pageCount = pageCount + 1;
                            else
                                chartCtr = chartCtr + 1;

                            if (teamCtr < 2)
                            {                                
                                // 0,1,2 is the first row of 3
                                // 4,5,6 is the second row of 3
                                int mod = CHARTS_PER_ROW - 2;
                                if (mod < 0)
                                    mod = 0;

                                if (pageCount % mod == 0)
                                {
                                    // reset height and offset to top of page, move X offset
                                    chartDrawOffset = 380;

                                    // move to the right by one side
                                    chartDrawX = chartDrawX + 140;
                                    teamCtr = teamCtr + 1;

                                    if (teamCtr == 2)
                                        chartDrawOffset = CHARTS_X_START;
                                }
                                else
                                {
                                    // Next chart in the same layout row sits 180 points to the
                                    // right.
                                    chartDrawOffset = chartDrawOffset + 180;
                                }
                            }
                            else
                            {
                                if (chartCtr % CHARTS_PER_ROW == 0) // group of 5
                                {
                                    chartDrawOffset = CHARTS_X_START;
                                    chartDrawX = chartDrawX + 140;
                                    teamCtr = teamCtr + 1;
                                }
                                else
                                {
                                    chartDrawOffset = chartDrawOffset + 180;
                                }
                            }
                        }
                    }

                    currentRow++;

                    // update totals for project
                    for (int colIdx = COL_FIRST_STATUS; colIdx <= COL_LAST_STATUS; colIdx++)
                    {
                        // Each team's counts are added to the project totals after its row and
                        // chart are done.
                        int issueCount = statusToTotalCount[STATUS_NAMES[colIdx - COL_STATUS_INDEX_DECREMENT]];
                        int totalCount = statusToTotalCountMap[STATUS_NAMES[colIdx - COL_STATUS_INDEX_DECREMENT]];
                        totalCount = totalCount + issueCount;
                        statusToTotalCountMap[STATUS_NAMES[colIdx - COL_STATUS_INDEX_DECREMENT]] = totalCount;
                    }
                }

                //
                // insert totals at end
                //
                {
                    if (populateWorksheetCells)
                    {
                        // The totals row holds only status counts; its two average columns are
                        // left empty.
                        Range totalCell = chartSheet.Cells[currentRow, 1];
                        totalCell.Value2 = "Project TOTALS:";
                        totalCell.Font.Bold = true;

                        for (int colIdx = COL_FIRST_STATUS; colIdx <= COL_LAST_STATUS; colIdx++)
                        {
                            totalCell = chartSheet.Cells[currentRow, colIdx];
                            totalCell.set_Value(Type.Missing, statusToTotalCountMap[STATUS_NAMES[colIdx - COL_STATUS_INDEX_DECREMENT]]);
                            totalCell.Font.Bold = true;
                        }

                        // Formatting covers rows 4 to currentRow - 1, the team rows only, so the
                        // totals row stays outside the colour scales.
                        formatTimeToCloseColumns(currentRow);

                        // Boundary notation after totals row
                        chartSheet.Rows[currentRow - 1, Type.Missing].EntireRow.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlDouble;
                    }
                }

                // Done with worksheet
                // Create total stats chart
                if (createPieCharts)
                {
                    // The totals chart uses the project totals and is drawn at left 20, top 20,
                    // sized 350 by 270. It is skipped when every total is zero.
                    List<String> nonZeroStatusNames = new List<string>();
                    List<int> nonZeroStatusCounts = new List<int>();
                    foreach (String statusName in STATUS_NAMES)
                    {
                        int statusCount = statusToTotalCountMap[statusName];
                        if (statusCount > 0)
                        {
                            nonZeroStatusNames.Add(statusName);
                            nonZeroStatusCounts.Add(statusCount);
                        }
                    }

                    if (nonZeroStatusCounts.Count > 0)
                        createPieChart(currentRow, CHARTS_X_START, CHARTS_X_START,
                            "Project TOTALS", 350, 270, nonZeroStatusNames.ToArray(), nonZeroStatusCounts.ToArray());
                }
                
                updateReportsProgress("Done", chartSheet.Name);
                // Reached only when all field lookups succeeded; the early returns above skip it.
                reportComplete();
            }
        }

        /// <summary>
        /// Gives the two average columns a one-decimal number format and a three-colour scale, and
        /// adds a scale to column 2, the Open counts, all over team rows 4 to currentRow - 1. The
        /// end colours of the first scale are read and swapped. That swapped pair is reused for the
        /// other two scales, so all three run in the reverse direction of the first scale's
        /// starting colours.
        /// </summary>
        private void formatTimeToCloseColumns(int currentRow)
        {
            Excel.Range averageRange = chartSheet.get_Range(chartSheet.Cells[4, COL_LAST_STATUS + 1], chartSheet.Cells[currentRow - 1, COL_LAST_STATUS + 1]);
            averageRange.NumberFormat = "0.0";
            Excel.ColorScale averageColorScaler = averageRange.FormatConditions.AddColorScale(3) as Excel.ColorScale;
            object minColorValue = averageColorScaler.ColorScaleCriteria[1].FormatColor.Color; // min value
            object maxColorValue = averageColorScaler.ColorScaleCriteria[3].FormatColor.Color; // max value
            averageColorScaler.ColorScaleCriteria[1].FormatColor.Color = maxColorValue;
            averageColorScaler.ColorScaleCriteria[3].FormatColor.Color = minColorValue;

            Excel.Range averageRangeInclOpen = chartSheet.get_Range(
                chartSheet.Cells[4, COL_LAST_STATUS + 2],
                chartSheet.Cells[currentRow - 1, COL_LAST_STATUS + 2]);
            averageRangeInclOpen.NumberFormat = "0.0";
            Excel.ColorScale averageRangeInclOpenColorScaler = averageRangeInclOpen.FormatConditions.AddColorScale(3) as Excel.ColorScale;
            averageRangeInclOpenColorScaler.ColorScaleCriteria[1].FormatColor.Color = maxColorValue;
            averageRangeInclOpenColorScaler.ColorScaleCriteria[3].FormatColor.Color = minColorValue;

            Excel.Range spidRange = chartSheet.get_Range(chartSheet.Cells[4, 2], chartSheet.Cells[currentRow - 1, 2]);
            Excel.ColorScale spidColorScaler = spidRange.FormatConditions.AddColorScale(3) as Excel.ColorScale;
            spidColorScaler.ColorScaleCriteria[1].FormatColor.Color = maxColorValue;
            spidColorScaler.ColorScaleCriteria[3].FormatColor.Color = minColorValue;
        }

        /// <summary>
        /// Adds a chart at chartX as left and chartY as top, seeds it from A1:B2 so a first series
        /// exists, then replaces that series' values and categories with the given arrays.
        /// statusNames and statusCounts must be the same length, and every name must be a key of
        /// statusToColorMap.
        /// </summary>
        private void createPieChart(int currentRow, int chartX, int chartY, string chartTitle, double chartWidth, double chartHeight,
            string[] statusNames, int[] statusCounts)
        {
            Excel.ChartObjects wsChartObjects = (ChartObjects)chartSheet.ChartObjects(Type.Missing);
            Excel.ChartObject chart1 = wsChartObjects.Add(chartX, chartY, chartWidth, chartHeight);

            Range bar_data = chartSheet.Range[chartSheet.Cells[1, 1], chartSheet.Cells[2, 2]];

            chart1.Chart.SetSourceData(bar_data, Excel.XlRowCol.xlColumns);
            chart1.Chart.ChartType = Excel.XlChartType.xlPie;

            // Important!  Must set HasTile false, then true for the title to take
            chart1.Chart.HasTitle = false;
            chart1.Chart.HasTitle = true;
            chart1.Chart.ChartTitle.Text = chartTitle;
            chart1.Chart.ChartTitle.Font.Size = 10;

            // Series 1 is the series created from the seed range; assigning Values and XValues
            // replaces its data with the arrays.
            Excel.Series series = chart1.Chart.SeriesCollection(1) as Excel.Series;
            series.Values = statusCounts;
            series.XValues = statusNames;

            // Legend is moved to the bottom only when the chart already has one.
            if (chart1.Chart.HasLegend == true)
            {
                chart1.Chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionBottom;
            }

            // FMT data labels so only show on non-zero values
            chart1.Chart.ApplyDataLabels(Excel.XlDataLabelsType.xlDataLabelsShowValue, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // A label whose text starts with "0" has its value and percentage hidden. Every other
            // label shows both, separated by ",  ", in 9-point text.
            Excel.DataLabels series1Labels = series.DataLabels(Type.Missing) as Excel.DataLabels;

            foreach (Excel.DataLabel dataLabel in series1Labels)
            {
                dataLabel.Position = Excel.XlDataLabelPosition.xlLabelPositionBestFit;
                dataLabel.Separator = ",  ";

                if (dataLabel.Text.StartsWith("0"))
                {
                    dataLabel.ShowValue = false;
                    dataLabel.ShowPercentage = false;
                }
                else
                {
                    dataLabel.ShowValue = true;
                    dataLabel.ShowPercentage = true;
                    dataLabel.Font.Size = 9;
                }
            }

            // Color the points
            for (int statusIdx = 0; statusIdx < statusNames.Length; statusIdx++)
            {
                // Points are 1-based, so slice i takes the colour of statusNames[i], keeping each
                // status's colour the same across charts.
                Excel.Point statusPoint = (Excel.Point)series.Points(statusIdx + 1);
                statusPoint.Interior.Color = this.statusToColorMap[statusNames[statusIdx]];
            }
        }
    }
}
