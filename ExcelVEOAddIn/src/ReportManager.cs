/*
 * Keeps report objects in a map keyed by fixed Guids, fills the ribbon's date-range drop-down, and
 * tracks the single active report. A drop-down change calls ReportDateModeChanged to compute start
 * and end times. UserRequestedReport then starts the chosen report with that range, and later
 * record query responses are forwarded to it. The report stays active until Reset, which
 * AbstractReport.reportComplete calls through Globals.ThisAddIn.ReportManager.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel; 
using log4net;
using Microsoft.Office.Tools.Excel.Extensions;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Windows.Forms;

using Microsoft.Office.Tools.Ribbon;
using ExcelVEOAddIn.Reports;

using m6pb_cs;
using Guid = System.Guid;
using DateTime = System.DateTime;

namespace ExcelVEOAddIn
{
    public class ReportManager
    {
        #region public constants

        /// <summary>
        /// Fixed report ids: the constructor registers one report object under each, and
        /// UserRequestedReport takes one of them to choose a report.
        /// </summary>
        public static Guid REPORT_ID_INSPECTION_STATS_BY_GROUP = new Guid("{888491AC-0AB4-4BDB-9058-DDEBDB3DE808}");

        public static Guid REPORT_ID_INSPECTION_STATS_BY_GROUP_PIE = new Guid("{0CFCB2E8-828C-4891-AD8C-82B4E8C17348}");

        public static Guid REPORT_ID_ISSUE_STATS_BY_GROUP = new Guid("{4C8A7D3E-E5C9-4DCF-9345-461CA487CD07}");

        public static Guid REPORT_ID_ISSUE_STATS_BY_GROUP_PIE = new Guid("{182CAEC0-48E1-4D9E-8EC8-0D3A7F611200}");

        #endregion

        #region data members

        // the currently active report, or null if none
        AbstractReport activeReport = null;


        // this dictionary correlates report ids to report objects
        Dictionary<Guid, AbstractReport> reportMap = new Dictionary<Guid, AbstractReport>();



        //-------------------- selected report date range ---------------

        protected enum DateRangeMode
        {
            ALL = 0,
            TODAY = 1,
            THIS_WEEK = 2,
            LAST_7_DAYS = 3,
            THIS_MONTH = 4,
            PREV_MONTH = 5,
            LAST_30_DAYS = 6,
            LAST_90_DAYS = 7
        }

        /// <summary>
        /// Labels go into the drop-down in this order, so each label's index equals its
        /// DateRangeMode value, which ReportDateModeChanged relies on; the two lists must stay in
        /// the same order.
        /// </summary>
        protected String[] DateRangeModeLabels = new String[] 
        {
            "All", "Today", "This Week", "Last 7 Days",
            "This Month", "Prev Month", "Last 30 Days", "Last 90 Days" };

        /// <summary>
        /// MinValue to MaxValue means no date limit, and AbstractReport prints this pair as "All".
        /// </summary>
        private DateTime dateRangeStart = DateTime.MinValue;
        private DateTime dateRangeEnd = DateTime.MaxValue;


        #endregion

        #region ctors

        public ReportManager()
        {
            // set to initial state based on date mode drop down
            dateRangeStart = DateTime.MinValue;
            dateRangeEnd = DateTime.MaxValue;

            // set the list of options in the data mode drop down
            Globals.Ribbons.ManageTaskPaneRibbon.dropDownReportDateMode.Items.Clear();
            foreach (String label in DateRangeModeLabels)
            {
                RibbonDropDownItem item = new RibbonDropDownItem();
                item.Label = label;
                Globals.Ribbons.ManageTaskPaneRibbon.dropDownReportDateMode.Items.Add(item);
            }
            // Index 0 is "All", matching the unbounded range set above.
            Globals.Ribbons.ManageTaskPaneRibbon.dropDownReportDateMode.SelectedItemIndex = 0;

            // INSERT NEW REPORTS HERE
            RegisterReport(REPORT_ID_INSPECTION_STATS_BY_GROUP, new Report_InspectionStatsByGroup(true, false));
            RegisterReport(REPORT_ID_INSPECTION_STATS_BY_GROUP_PIE, new Report_InspectionStatsByGroup(false, true));
            RegisterReport(REPORT_ID_ISSUE_STATS_BY_GROUP, new Report_IssueStatsByGroup(true, false));
            RegisterReport(REPORT_ID_ISSUE_STATS_BY_GROUP_PIE, new Report_IssueStatsByGroup(false, true));
        }

        #endregion

        #region public mthds

        /// <summary>
        /// Called when a report has completed or been canceled, permits new report to be selected
        /// </summary>
        public void Reset()
        {
            activeReport = null;
        }

        /// <summary>
        /// Called on a new report to register in the map of available reports
        /// </summary>
        /// <param name="id">report id (used to look up report)</param>
        /// <param name="report">report object</param>
        internal void RegisterReport(Guid id, AbstractReport report)
        {
            // Indexer assignment, so registering an id again replaces the earlier report instead
            // of throwing.
            reportMap[id] = report;
        }

        /// <summary>
        /// When client receives a new records query response, may have 
        /// report data to record
        /// </summary>
        /// <param name="rqr"></param>
        public bool handleRecordQueryResponse(Msg_RecordQueryResponse rqr)
        {
            // With no report running, the response is not consumed and false goes back to the
            // caller.
            if (activeReport == null) { return false; }

            return activeReport.handleRecordQueryResponse(rqr);
        }

        public void UserRequestedReport(Guid reportId)
        {
            // Unknown ids are ignored. A known id replaces any active report and starts with the
            // range in effect now; later drop-down changes do not reach a started report.
            if (reportMap.ContainsKey(reportId))
            {
                activeReport = reportMap[reportId];
                activeReport.Start(dateRangeStart, dateRangeEnd);
            }
        }

        #endregion

        #region UI event handlers

        /// <summary>
        /// modeIndex is the drop-down's selected index compared with DateRangeMode values; an index
        /// outside the enum leaves the previous range as it was. Most modes end at 23:59:59 of
        /// their last day.
        /// </summary>
        public void ReportDateModeChanged(int modeIndex)
        {
            if (modeIndex == (int)DateRangeMode.ALL)
            {
                dateRangeStart = DateTime.MinValue;
                dateRangeEnd = DateTime.MaxValue;
            }
            else if (modeIndex == (int)DateRangeMode.TODAY)
            {
                dateRangeStart = DateTime.Today;
                // For example, 00:00:00 to 23:59:59 of the same day.
                dateRangeEnd = dateRangeStart.AddDays(1).AddSeconds(-1);
            }
            else if (modeIndex == (int)DateRangeMode.THIS_WEEK)
            {
                DateTime today = DateTime.Today;
                int weekDay = (int)today.DayOfWeek; // Su = 0, Mo = 1, Tu = 2, etc
                // set start date to be prev Sunday
                dateRangeStart = today.AddDays(-weekDay);
                dateRangeEnd = dateRangeStart.AddDays(7);
            }

            else if (modeIndex == (int)DateRangeMode.LAST_7_DAYS)
            {
                // Six days back plus today gives seven calendar days; the 30- and 90-day modes
                // below use -29 and -89 the same way.
                dateRangeStart = DateTime.Today.AddDays(-6);
                dateRangeEnd = DateTime.Today.AddDays(1).AddSeconds(-1);
            }

            else if (modeIndex == (int)DateRangeMode.THIS_MONTH)
            {
                DateTime today = DateTime.Today;
                dateRangeStart = new DateTime(today.Year, today.Month, 1);
                // Adding a month, then removing one second, gives 23:59:59 on the month's last
                // day, whatever its length.
                dateRangeEnd = dateRangeStart.AddMonths(1).AddSeconds(-1);
            }


            else if (modeIndex == (int)DateRangeMode.PREV_MONTH)
            {
                DateTime today = DateTime.Today;
                // On the 15th of a month, start is the 1st of the previous month and end is one
                // second before this month's 1st, the previous month's last day at 23:59:59.
                // AddMonths(-1) also crosses from January into the prior year.
                dateRangeStart = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
                dateRangeEnd = new DateTime(today.Year, today.Month, 1).AddSeconds(-1);
            }

            else if (modeIndex == (int)DateRangeMode.LAST_30_DAYS)
            {
                dateRangeStart = DateTime.Today.AddDays(-29);
                dateRangeEnd = DateTime.Today.AddDays(1).AddSeconds(-1);
            }

            else if (modeIndex == (int)DateRangeMode.LAST_90_DAYS)
            {
                dateRangeStart = DateTime.Today.AddDays(-89);
                dateRangeEnd = DateTime.Today.AddDays(1).AddSeconds(-1);
            }
        }
        #endregion
    }
}
