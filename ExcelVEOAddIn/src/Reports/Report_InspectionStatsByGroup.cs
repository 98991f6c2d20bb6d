/*
 * Builds a worksheet report of inspection detail outcomes grouped by subcontractor, as cell
 * counts, pie charts or both. Start adds the sheet and sends two queries: one for all inspection
 * records, and one for inspection details whose last modified date falls inclusively in the range.
 * Each queried table is registered in pendingQueryList. handleRecordQueryResponse fills the record
 * lists, the inspection-to-subcontractor map and the name-sorted subcontractor list as each reply
 * arrives, and once both tables have answered it runs the stats pass. That pass matches each
 * detail to a subcontractor through its parent inspection id, writes per-subcontractor and total
 * rows and lays out the charts; reportComplete then clears the shared state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using m6pb_cs;
using M6Geometry.ObjectProperties;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Drawing;
using Guid = System.Guid;
using DateTime = System.DateTime;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Reports
{
    /// <summary>
    /// Uses the inherited dateRangeStart, dateRangeEnd, reportName and pendingQueryList; one
    /// instance holds the state of one run at a time.
    /// </summary>
    class Report_InspectionStatsByGroup : AbstractReport
    {
        // column indices
        private const int COL_SUBCONTRACTOR = 1;
        /// <summary>
        /// Columns B to D hold the Rejected, Failed and Passed counts, the same order as
        /// statusNames and the chart value arrays; "Failed QC" details have no column.
        /// </summary>
        private const int COL_REJECTED = 2;
        private const int COL_FAILED = 3;
        private const int COL_PASSED = 4;

        private const int COL_FIRST_STATUS = COL_REJECTED;
        private const int COL_LAST_STATUS = COL_PASSED;
        /// <summary>
        /// Number of status columns; it also sizes the chart source range (rows 1 to 4) and bounds
        /// the row-height loop.
        /// </summary>
        private const int NUM_STATUSES = 3;
        
        /// <summary>
        /// Size in points of each subcontractor chart; the project totals chart is drawn at 350 by
        /// 270 instead.
        /// </summary>
        private const int CHART_WIDTH = 170;
        private const int CHART_HEIGHT = 130;
        /// <summary>
        /// Charts per row once the layout is past the two rows beside the totals chart; those first
        /// two rows hold CHARTS_PER_ROW - 2, that is 3.
        /// </summary>
        private const int CHARTS_PER_ROW = 5;
        /// <summary>
        /// Used as the starting offset in both directions: the totals chart sits at 20, 20 and
        /// later chart rows restart at left 20.
        /// </summary>
        private const int CHARTS_X_START = 20;

        /// <summary>
        /// Filled from the inspection reply; the reply handler clears it before refilling, and
        /// reportComplete clears it after the report is written.
        /// </summary>
        private List<Record> inspectionRecordList = new List<Record>();
        private List<Record> inspectionDetailRecordList = new List<Record>();
        private HashSet<Guid> subcontractorIdSet = new HashSet<Guid>();  // set of all distinct subcontractor ids appearing in the inspection records
        private List<Guid> subcontractorIdListSortedBySubName = new List<Guid>();  // distinct subcontractor ids sorted by subcontractor name
        private Dictionary<Guid, Guid> inspectionIdToSubIdMap = new Dictionary<Guid, Guid>();  // map of inspection instance ids to subcontractor ids

        /// <summary>
        /// A new sheet is created by each Start call; every cell and chart of the report is written
        /// here.
        /// </summary>
        private Excel.Worksheet chartSheet = null;
        /// <summary>
        /// Both flags are fixed at construction; the report label in A1 is written whichever
        /// outputs are chosen.
        /// </summary>
        private bool populateWorksheetCells;
        private bool createPieCharts;

        /// <summary>
        /// creates the report, optionally writing the counts to cells and drawing pie charts
        /// </summary>
        /// <param name="populateWorksheetCells"></param>
        /// <param name="createPieCharts"></param>
        public Report_InspectionStatsByGroup(bool populateWorksheetCells, bool createPieCharts)
        {
            this.reportName = "Inspection Stats by Group";
            this.populateWorksheetCells = populateWorksheetCells;
            this.createPieCharts = createPieCharts;
        }


        /// <summary>
        /// Records the date range, adds the sheet and sends both queries, returning before any data
        /// arrives. A missing table id or date field shows a message and returns before either
        /// query is sent.
        /// </summary>
        public override void Start(DateTime dateRangeStart, DateTime dateRangeEnd)
        {
            this.dateRangeStart = dateRangeStart;
            this.dateRangeEnd = dateRangeEnd;

            Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            this.chartSheet = workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Microsoft.Office.Interop.Excel.Worksheet;
            setWorksheetName("VEO Inspection Report", this.chartSheet);
            chartSheet.CustomProperties.Add("VEOReport", "true");

            this.updateReportsProgress("Querying database", "");

            Guid inspectionTableId = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION);
            if (Guid.Empty.Equals(inspectionTableId))
            {
                MessageBox.Show("Error determining inspection table id");
                return;
            }

            // QUERY FOR INSPECTIONS
            RecordQuery.Builder q1 = RecordQuery.CreateBuilder();
            // The inspection query has no particle, so all inspection records are requested
            // regardless of date; only details are filtered by the range.
            q1.TableId = m6pb_cs.Guid.Convert(inspectionTableId);
            // Each table id added here must be removed by a reply before queriesComplete runs; the
            // list is keyed by table id, so the two queries must target different tables.
            pendingQueryList.Add(inspectionTableId);

            Guid inspectionDetailTableId = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION_DETAIL);
            RecordMetadata inspectionDetailRecordMetadata = Globals.ThisAddIn.RecordTableManager.GetRecordMetadataForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION_DETAIL);
            if (Guid.Empty.Equals(inspectionDetailTableId))
            {
                MessageBox.Show("Error determining inspection detail table id");
                return;
            }

            QueryParticle.Builder particle1 = QueryParticle.CreateBuilder();

            Field.Builder fb1 = Field.CreateBuilder();
            fb1.ValueTimestamp = m6pb_cs.DateTime.Convert(dateRangeStart);
            particle1.Field = fb1.Build();

            // The date field comes from the detail table metadata because the range filter applies
            // only to the detail query.
            FieldMetadata dateMetadata = this.getFmdByName("FMD_LAST_MODIFIED_DATE", inspectionDetailRecordMetadata);
            if (dateMetadata == null)
            {
                MessageBox.Show("Error determining modified date field");
                return;
            }

            particle1.FieldType = dateMetadata;
            // Both bounds are inclusive: a detail modified exactly at dateRangeStart or exactly at
            // dateRangeEnd still matches.
            particle1.EvalType = QueryParticle.Types.EvalType.BINARY_GREATER_THAN_OR_EQUALS;

            QueryParticle.Builder particle2 = QueryParticle.CreateBuilder();

            Field.Builder fb2 = Field.CreateBuilder();
            fb2.ValueTimestamp = m6pb_cs.DateTime.Convert(dateRangeEnd);
            particle2.Field = fb2.Build();
            particle2.FieldType = dateMetadata;
            particle2.EvalType = QueryParticle.Types.EvalType.BINARY_LESS_THAN_OR_EQUALS;

            // The two comparisons are joined into one binary AND particle, so a detail must
            // satisfy start <= modified date <= end.
            QueryParticle.Builder p = QueryParticle.CreateBuilder();
            p.LeftParticle = particle1.Build();
            p.RightParticle = particle2.Build();
            p.ParticleType = QueryParticle.Types.ParticleType.BINARY;
            p.BooleanOp = QueryParticle.Types.BoolType.AND;
            RecordQuery.Builder q = global::m6pb_cs.RecordQuery.CreateBuilder();
            q.TableId = m6pb_cs.Guid.Convert(inspectionDetailTableId);
            q.Particle = p.Build();
            pendingQueryList.Add(inspectionDetailTableId);
          
            // Responses arrive later through handleRecordQueryResponse. The report is written
            // there, not in this method.
            // Sent straight to the network manager: a report's ranged queries are not the tables' latest queries.
            Globals.ThisAddIn.NetworkManager.SendQuery(Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId, q1.Build(), Guid.NewGuid());
            // Each query gets a fresh random id; replies are matched to this report by table id in
            // handleRecordQueryResponse, not by this id.
            Globals.ThisAddIn.NetworkManager.SendQuery(Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId, q.Build(), Guid.NewGuid());
        }

        /// <summary>
        ///  reset the report's datastructures to prepare for report creation
        /// </summary>
        protected override void reportComplete()
        {
            // Clearing lets the same object run Start again without counts from an earlier run;
            // subcontractorIdSet and inspectionIdToSubIdMap are never cleared by the reply
            // handler, only here.
            this.inspectionRecordList.Clear();
            this.inspectionDetailRecordList.Clear();
            this.subcontractorIdSet.Clear();
            this.subcontractorIdListSortedBySubName.Clear();
            this.inspectionIdToSubIdMap.Clear();
            base.reportComplete();
        }


        /// <summary>
        /// Returns false for a table this report is not waiting for, so the reply is left
        /// unconsumed, and true once a pending table's reply is taken. Replies may come in either
        /// order; work needing both tables waits until pendingQueryList is empty.
        /// </summary>
        public override bool handleRecordQueryResponse(Msg_RecordQueryResponse rqr)
        {
            Guid queryTableId = m6pb_cs.Guid.Convert(rqr.TableId);
            if (!pendingQueryList.Contains(queryTableId))
            {
                return false;
            }

            // A reply without record metadata still leaves the pending list below, so the report
            // then completes with that table's data empty.
            if (rqr.HasRecordMetadata)
            {
                Guid inspectionTableId = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION);
                Guid inspectionDetailTableId = Globals.ThisAddIn.RecordTableManager.GetTableIdForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION_DETAIL);

                if (queryTableId.Equals(inspectionTableId))  // INSPECTIONS
                {
                    this.updateReportsProgress("processing inspections", "");

                    RecordMetadata recordMetadata = rqr.RecordMetadata;
                    // If the subcontractor field is missing, false is returned before the table
                    // leaves pendingQueryList, so this reply never triggers the stats pass.
                    FieldMetadata subField = this.getFmdByName("FMD_SUBCONTRACTOR", recordMetadata);
                    if (subField == null)
                    {
                        MessageBox.Show("Error:  cannot determine subcontractor field");
                        return false;
                    }

                    inspectionRecordList.Clear();
                    foreach (global::m6pb_cs.Record mpr in rqr.RecordList)
                    {
                        Record record = Record.FromRecord(mpr);
                        // Records that FromRecord cannot convert are skipped.
                        if (record != null)
                        {
                            global::m6pb_cs.Field.Builder subFieldBuilder = record.GetField(subField);
                            Guid subId = m6pb_cs.Guid.Convert(subFieldBuilder.ValueGuid);

                            inspectionRecordList.Add(record);
                            subcontractorIdSet.Add(subId);
                            // A repeated instance id overwrites the earlier mapping; the set keeps
                            // each subcontractor id once, however many inspections share it.
                            inspectionIdToSubIdMap[record.InstanceId] = subId;
                        }
                    }
                    
                    // sort sub ids by sub name
                    subcontractorIdListSortedBySubName.Clear();
                    subcontractorIdListSortedBySubName.AddRange(subcontractorIdSet);
                    // Ordering uses TeamManager group names, so worksheet rows and chart order
                    // follow names: ids for groups named "Beta" and "Alpha" sort with Alpha first.
                    subcontractorIdListSortedBySubName.Sort((subId1, subId2) =>
                    {
                        string s1 = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subId1);
                        string s2 = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subId2);
                        return s1.CompareTo(s2);
                    });
                }
                else if (queryTableId.Equals(inspectionDetailTableId))   // INSPECTION DETAILS
                {
                    this.updateReportsProgress("processing inspection details", "");
                    // Only details that FromRecord converts are kept; they are matched to
                    // subcontractors later, once both replies are in.
                    inspectionDetailRecordList.Clear();
                    foreach (global::m6pb_cs.Record mpr in rqr.RecordList)
                    {
                        Record record = Record.FromRecord(mpr);
                        if (record != null)
                        {
                            inspectionDetailRecordList.Add(record);
                        }
                    }
                }
            }

            // Removal happens whether or not the reply carried metadata.
            pendingQueryList.Remove(queryTableId);
            if (pendingQueryList.Count == 0)
            {
                // Only the reply that empties the list triggers the stats pass.
                queriesComplete();
            }
            return true;
        }


        /// <summary>
        /// called when queries are complete... next step is to
        /// calculate inspection stats
        /// </summary>
        private void queriesComplete()
        {
            calculateInspectionStatsAndCreateCharts();
        }


        /// <summary>
        ///  calculates inspection detail stats per subcontractor
        ///  and creates pie charts
        /// </summary>
        private void calculateInspectionStatsAndCreateCharts()
        {
            // Data rows start at row 4, below the label in row 1 and the header in row 3;
            // COL_LAST_STATUS, which is 4, serves here as that row number.
            int currentRow = COL_LAST_STATUS;
            int chartColNum = 0;
            // chartY and chartX are passed to createPieChart's chartX and chartY parameters in
            // swapped order, so chartY becomes each chart's left edge and chartX its top; 380
            // leaves room for the 350-wide totals chart at left 20.
            int chartY = 380;
            int chartX = CHARTS_X_START;
            int chartCount = 0;
            int totalChartCount = 0;            
            string[] statusNames = new string[] { "Rejected", "Failed", "Passed" };


            Excel.Range r;
            // The report label goes into A1 in gray, whichever outputs are enabled.
            r = chartSheet.Cells[1, 1] as Excel.Range;
            r.Value2 = getReportLabelString();
            r.Font.Color = ColorTranslator.ToOle(Color.Gray); 

            if (populateWorksheetCells)
            {
                r = chartSheet.Cells[3, 1] as Excel.Range;
                r.Value2 = "Subcontractor";
                r.Font.Bold = true;

                r = chartSheet.Range[chartSheet.Cells[3, 2], chartSheet.Cells[3, 4]];
                r.Value2 = statusNames;
                r.Font.Bold = true;

                // Column E is widened alongside the count columns.
                chartSheet.Range[chartSheet.Cells[Type.Missing, 1], chartSheet.Cells[Type.Missing, 1]].EntireColumn.ColumnWidth = 40;
                chartSheet.Range[chartSheet.Cells[Type.Missing, 5], chartSheet.Cells[Type.Missing, 5]].EntireColumn.ColumnWidth = 140;
            }
            else
            {
                // Without cell data, B1:D1 receive single spaces, column A is widened and the rows
                // below are enlarged for chart space.
                r = chartSheet.Range[chartSheet.Cells[1, 2], chartSheet.Cells[1, 4]];
                r.Value2 = new string[] { " ", " ", " " };
                chartSheet.Range[chartSheet.Cells[Type.Missing, 1], chartSheet.Cells[Type.Missing, 1]].EntireColumn.ColumnWidth = 175;

                // With 12 subcontractors, numRows is 12 / 5 + 2 = 4 and the loop bound is 4 + 3 +
                // 2 = 9, so rows 4 to 8 get height 140.25.
                int numRows = (subcontractorIdSet.Count / CHARTS_PER_ROW) + 2;
                for (int row = COL_LAST_STATUS; row < numRows + NUM_STATUSES + 2; )
                {
                    ((Excel.Range)chartSheet.Rows[row++]).EntireRow.RowHeight = 140.25;
                }
            }


            // query results are in
            RecordMetadata inspectionDetailRecordMetadata = Globals.ThisAddIn.RecordTableManager.GetRecordMetadataForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint.INSPECTION_DETAIL);
            // Metadata is fetched from RecordTableManager rather than from a reply; the parent and
            // status field lookups below depend on it.
            if (inspectionDetailRecordMetadata == null)
            {
                MessageBox.Show("Error determining inspection detail record metadata");
                return;
            }
            FieldMetadata parentField = this.getFmdByName("FMD_PARENT_INSTANCE_ID", inspectionDetailRecordMetadata);
            if (parentField == null)
            {
                MessageBox.Show("Error:  cannot determine parent instance id field");
                return;
            }

            FieldMetadata statusField = this.getFmdByName("FMD_STATUS", inspectionDetailRecordMetadata);
            if (statusField == null)
            {
                MessageBox.Show("Error:  cannot determine inspection detail status field");
                return;
            }


            // Project totals sum only the three charted statuses; Failed QC counts are not added.
            int rejectedSum=0, failedSum=0, passedSum=0;
            foreach (Guid subcontractorId in this.subcontractorIdListSortedBySubName)
            {
                string subName = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subcontractorId);

                int failedDetailsForSub = 0;
                int passedDetailsForSub = 0;
                // Failed QC is counted so it can make a chart appear, but it is neither written to
                // a cell nor shown as a slice.
                int failedQCDetailsForSub = 0;
                int rejectedDetailsForSub = 0;

                updateReportsProgress("calculating stats", subName);

                // Every detail is scanned once per subcontractor, so the work grows with
                // subcontractors times details.
                foreach (Record inspectionDetail in this.inspectionDetailRecordList)
                {
                    Guid parentId = m6pb_cs.Guid.Convert(inspectionDetail.GetField(parentField).Build().ValueGuid);

                    // A detail whose parent inspection is not in the map belongs to no
                    // subcontractor; it reports "parent not found" once in every subcontractor
                    // pass.
                    if (inspectionIdToSubIdMap.ContainsKey(parentId))
                    {
                        Guid parentSubId = inspectionIdToSubIdMap[parentId];

                        if (subcontractorId.Equals(parentSubId))
                        {
                            Field.Builder fb_status = inspectionDetail.GetField(statusField);

                            // Matching ignores case, so "PASSED" counts as Passed; any other
                            // status text is not counted at all.
                            if ("Passed".Equals(fb_status.ValueString, StringComparison.CurrentCultureIgnoreCase))
                            {
                                passedDetailsForSub++;
                            }
                            else if ("Failed".Equals(fb_status.ValueString, StringComparison.CurrentCultureIgnoreCase))
                            {
                                failedDetailsForSub++;
                            }
                            else if ("Failed QC".Equals(fb_status.ValueString, StringComparison.CurrentCultureIgnoreCase))
                            {
                                failedQCDetailsForSub++;
                            }
                            else if ("Rejected".Equals(fb_status.ValueString, StringComparison.CurrentCultureIgnoreCase))
                            {
                                rejectedDetailsForSub++;
                            }
                        }
                    }
                    else
                    {
                        updateReportsProgress("parent not found", parentId.ToString());
                    }
                }

                if (populateWorksheetCells)
                {
                    // POPULATE ROW WITH REPORT DATA
                    Excel.Range nameCell = chartSheet.Cells[currentRow, 1] as Excel.Range;
                    nameCell.Value2 = subName;

                    Excel.Range rejectCell = chartSheet.Cells[currentRow, 2] as Excel.Range;
                    rejectCell.set_Value(Type.Missing, rejectedDetailsForSub);

                    Excel.Range failCell = chartSheet.Cells[currentRow, 3] as Excel.Range;
                    failCell.set_Value(Type.Missing, failedDetailsForSub);

                    Excel.Range passCell = chartSheet.Cells[currentRow, 4] as Excel.Range;
                    passCell.set_Value(Type.Missing, passedDetailsForSub);
                }



                // A subcontractor with no counted details gets no chart and does not move the
                // layout, but still takes a worksheet row.
                if (createPieCharts && (failedDetailsForSub + failedQCDetailsForSub + passedDetailsForSub + rejectedDetailsForSub) > 0)
                {
                    // CREATE CHART
                    int[] statusCounts = new int[] { rejectedDetailsForSub, failedDetailsForSub, passedDetailsForSub };
                    // statusCounts follows statusNames order: Rejected, Failed, Passed.
                    this.createPieChart(currentRow, chartY, chartX, subName, CHART_WIDTH, CHART_HEIGHT, statusNames, statusCounts);

                    // chartCount counts charts placed in the first two rows, totalChartCount those
                    // placed after them.
                    if (chartColNum < 2)
                    {
                        chartCount++;
                    }
                    else
                    {
                        totalChartCount++;
                    }
                    // update charts counters, x,y
                    if (chartColNum < 2)
                    {

                        // With five charts per row tmp is 3. Trace: charts 1 to 3 get lefts 380,
                        // 560, 740 at top 20; chart 4 begins a row at top 160; after chart 6
                        // chartColNum reaches 2 and chart 7 starts at left 20, top 300, below the
                        // totals chart.
                        int tmp = CHARTS_PER_ROW - 2;
                        if (tmp < 0) tmp = 0;
                        if (chartCount % tmp == 0)
                        {
                            // start new row
                            chartY = 380;
                            // chartX, used as the top, moves down 140 per row, and chartColNum
                            // counts completed rows.
                            chartX = chartX + 140;
                            chartColNum++;
                            if (chartColNum == 2)
                            {
                                chartY = CHARTS_X_START;
                            }
                        }
                        else
                        {
                            chartY = chartY + 180;
                        }
                    }
                    else
                    {
                        // From the third row on, five charts fit per row at lefts 20, 200, 380,
                        // 560, 740; totalChartCount reaching a multiple of 5 moves to the next
                        // row.
                        if (totalChartCount % CHARTS_PER_ROW == 0)
                        {
                            // start new column
                            chartY = CHARTS_X_START;
                            chartX = chartX + 140;
                            chartColNum++;
                        }
                        else
                        {
                            chartY = chartY + 180;
                        }
                    }
                }

                // The row advances for each subcontractor, so with cells enabled the totals row
                // lands directly below the last subcontractor.
                currentRow++;

                rejectedSum += rejectedDetailsForSub;
                failedSum += failedDetailsForSub;
                passedSum += passedDetailsForSub;
            }
            // The totals row repeats the column layout of the subcontractor rows, in bold.
            if (populateWorksheetCells)
            {
                // POPULATE ROW WITH REPORT DATA
                Excel.Range nameCell = chartSheet.Cells[currentRow, 1] as Excel.Range;
                nameCell.Value2 = "Project TOTALS:";
                nameCell.Font.Bold = true;

                Excel.Range rejectCell = chartSheet.Cells[currentRow, 2] as Excel.Range;
                rejectCell.set_Value(Type.Missing, rejectedSum);
                rejectCell.Font.Bold = true;

                Excel.Range failCell = chartSheet.Cells[currentRow, 3] as Excel.Range;
                failCell.set_Value(Type.Missing, failedSum);
                failCell.Font.Bold = true;

                Excel.Range passCell = chartSheet.Cells[currentRow, 4] as Excel.Range;
                passCell.set_Value(Type.Missing, passedSum);
                passCell.Font.Bold = true;
            }

            if (createPieCharts)
            {
                // create project totals chart
                int[] statusCounts = new int[] { rejectedSum, failedSum, passedSum };
                // The totals chart is drawn whenever charts are enabled, even if all sums are
                // zero, at left 20, top 20, 350 by 270, the space the first two chart rows leave
                // free.
                this.createPieChart(currentRow, CHARTS_X_START, CHARTS_X_START, "Project TOTALS", 350, 270, statusNames, statusCounts);
            }

            // reportComplete then clears the lists so a later Start begins empty.
            this.updateReportsProgress("Done", chartSheet.Name);

            // clean up
            this.reportComplete();
        }


        /// <summary>
        /// chart helper method
        /// </summary>
        private void createPieChart(int currentRow, int chartX, int chartY, string chartTitle, double chartWidth, double chartHeight, string[] statusNames, int[] statusCounts)
        {
            // create chart
            Excel.ChartObjects chartObjects = (Excel.ChartObjects)this.chartSheet.ChartObjects(Type.Missing);
            // ChartObjects.Add takes left, top, width and height, so the chartX parameter is the
            // left edge and chartY the top; currentRow is not used.
            Excel.ChartObject chartObj = chartObjects.Add(chartX, chartY, chartWidth, chartHeight);

            // set chart data
            Excel.Range chartDataRange = chartSheet.get_Range(chartSheet.Cells[1, 1], chartSheet.Cells[NUM_STATUSES + 1, 2]);
            // A fixed range A1:B4 is bound first so the chart has a first series; that series'
            // values and categories are then replaced with statusCounts and statusNames, so the
            // cells do not decide the slices.
            chartObj.Chart.SetSourceData(chartDataRange, Excel.XlRowCol.xlColumns);
            chartObj.Chart.ChartType = Excel.XlChartType.xlPie;
            chartObj.Chart.HasTitle = true;
            chartObj.Chart.ChartTitle.Text = chartTitle;
            chartObj.Chart.ChartTitle.Font.Size = 10;

            Excel.Series s = chartObj.Chart.SeriesCollection(1) as Excel.Series;
            s.Values = statusCounts;
            s.XValues = statusNames;
            
            if (chartObj.Chart.HasLegend)
            {
                chartObj.Chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionBottom;
            }
            // Labels first show only values, so a zero-count slice's label text begins with "0".
            chartObj.Chart.ApplyDataLabels(Excel.XlDataLabelsType.xlDataLabelsShowValue);

            Excel.DataLabels dataLabels = s.DataLabels(Type.Missing) as Excel.DataLabels;
            foreach (Excel.DataLabel dl in dataLabels)
            {
                dl.Position = Excel.XlDataLabelPosition.xlLabelPositionBestFit;

                dl.Separator = ",  ";
                // Zero slices get no value or percentage; all other slices show both, joined by
                // the separator, in 9-point text.
                if (dl.Text.StartsWith("0"))
                {
                    dl.ShowValue = false;
                    dl.ShowPercentage = false;
                }
                else
                {
                    dl.ShowValue = true;
                    dl.ShowPercentage = true;
                    dl.Font.Size = 9;
                }
            }
        }
    }
}
