using Microsoft.Office.Tools.Ribbon;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The Reports tab: one button per report ReportManager registers, in the group of the table it
    /// reports on, and the date range drop-down that ReportManager fills.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        private void buttonInspectionStatsByGroup_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ReportManager.UserRequestedReport(ReportManager.REPORT_ID_INSPECTION_STATS_BY_GROUP);
        }

        private void buttonInspectionStatsByGroupPie_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ReportManager.UserRequestedReport(ReportManager.REPORT_ID_INSPECTION_STATS_BY_GROUP_PIE);
        }

        private void buttonIssueStatsByGroup_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ReportManager.UserRequestedReport(ReportManager.REPORT_ID_ISSUE_STATS_BY_GROUP);
        }

        private void buttonIssueStatsByGroupPie_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ReportManager.UserRequestedReport(ReportManager.REPORT_ID_ISSUE_STATS_BY_GROUP_PIE);
        }

        private void dropDownReportDateMode_SelectionChanged(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ReportManager.ReportDateModeChanged(dropDownReportDateMode.SelectedItemIndex);
        }
    }
}
