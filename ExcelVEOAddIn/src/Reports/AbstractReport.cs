/*
 * Base class for the reports ReportManager runs: subclasses implement Start, which receives the
 * chosen date range, and handleRecordQueryResponse, which receives forwarded query results.
 * Protected helpers find field metadata by name, write progress text to two ribbon labels, give a
 * worksheet a unique name, and build a title line from the report name and date range.
 * reportComplete clears the manager's active report so another can be requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using log4net;
using m6pb_cs;
using Guid = System.Guid;
using DateTime = System.DateTime;

namespace ExcelVEOAddIn.Reports
{
    abstract class AbstractReport
    {
        #region constants

        protected const int REPORT_DESCRIPTION_ROW = 1;
        protected const int HEADER_ROW = 3;

        #endregion

        #region data members

        protected String reportName = "unnamed report";
        /// <summary>
        /// getDateRangeString reads these; until assigned they hold default(DateTime), which equals
        /// DateTime.MinValue.
        /// </summary>
        protected DateTime dateRangeStart;
        protected DateTime dateRangeEnd;
        
        protected List<Guid> pendingQueryList = new List<Guid>();

        #endregion

        #region ctors

        protected AbstractReport()
        {
        }

        #endregion

        #region public mthds

        public abstract void Start(DateTime dateRangeStart, DateTime dateRangeEnd);

        public abstract bool handleRecordQueryResponse(Msg_RecordQueryResponse rqr);

        #endregion

        #region protected mthds

        /// <summary>
        /// An override that skips this base call leaves the report active in the manager.
        /// </summary>
        virtual protected void reportComplete()
        {
            // this report is complete, so allows others to be generated
            Globals.ThisAddIn.ReportManager.Reset();
        }

        protected FieldMetadata getFmdByName(String fieldName, RecordMetadata rmd)
        {
            // returns null fmd if not found

            foreach(FieldMetadata fmd in rmd.FieldMetadataList)
            {
                // Case-sensitive match, and the first field with that name wins.
                if (fmd.FieldName.Equals(fieldName))
                {
                    return fmd;
                }
            }

            return null;
        }
        

        protected void updateReportsProgress(String summary, String detail)
        {
            // Null text is replaced with an underscore placeholder before it reaches the label.
            if (summary == null)
            {
                summary = "________";
            }

            if (detail == null)
            {
                detail = "________";
            }

            Globals.Ribbons.ManageTaskPaneRibbon.labelReportsInfo1.Label = summary;
            Globals.Ribbons.ManageTaskPaneRibbon.labelReportsInfo2.Label = detail;
        }


        protected void setWorksheetName(String name, Excel.Worksheet worksheet)
        {
            // this will append a "-1" or some other integer if the name has been taken

            bool done = false;
            int tryCount = 1;
            String appendString = "";
            // Trace: the bare name is tried first, then name-2, name-3 and so on up to name-99.
            // After that the loop stops and the sheet keeps its old name. Any exception from the
            // assignment counts as a taken name.
            while (!done && tryCount < 100)
            {
                try
                {
                    worksheet.Name = name + appendString;
                    done = true;
                }
                catch
                {
                    tryCount++;
                    appendString = "-" + tryCount;
                }
            }
        }


        protected String getReportLabelString()
        {
            // DateTime.Now is formatted with the current culture.
            return this.reportName + " for date range: " + getDateRangeString() + 
                "       report generated " + DateTime.Now;
        }

        private String getDateRangeString()
        {
            // MinValue to MaxValue is the pair ReportManager sets for its "All" mode.
            if (DateTime.MinValue.Equals(dateRangeStart) && DateTime.MaxValue.Equals(dateRangeEnd))
            {
                return "All";
            }
            if (DateTime.MinValue.Equals(dateRangeStart))
            {
                return "All before " + dateRangeEnd.ToShortDateString();
            }
            if (DateTime.MinValue.Equals(dateRangeEnd))
            {
                return "All after " + dateRangeEnd.ToShortDateString();
            }
            return "from " + dateRangeStart.ToShortDateString() + " to " + dateRangeEnd.ToShortDateString();
        }

        #endregion
    }
}
