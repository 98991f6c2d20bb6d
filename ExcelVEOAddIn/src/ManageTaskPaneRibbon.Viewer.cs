/*
 * Forwards the Viewer group's buttons to the static helpers ExcelViewerHelper and
 * VisualReportHelper, and manages one viewer task pane. The set-column buttons relabel themselves
 * from the header text the helper returns. The pane and its control are created on the first
 * toggle and reused afterwards, and the pane's VisibleChanged event keeps the toggle button in
 * step with it.
 */
using System;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using m6pb_cs;
using Guid = System.Guid;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The Viewer group's commands: the local viewer tools of ExcelViewerHelper, the visual report of
    /// VisualReportHelper, and the viewer task pane (TaskPaneControl), made the first time it is shown.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        /// <summary>
        /// Both fields stay null until the first toggle; SetAutoSelect and SetAutoFrame in the main
        /// ribbon file check viewerPaneControl for null for this reason.
        /// </summary>
        private TaskPaneControl viewerPaneControl;
        private CustomTaskPane viewerPane;

        private void buttonSelectTag_Click(object sender, RibbonControlEventArgs e)
        {
            ExcelViewerHelper.ConvertSelectedCellToTagAndSelectInViewer();
        }

        private void buttonTagSelected_Click(object sender, RibbonControlEventArgs e)
        {
            ExcelViewerHelper.TagSelected();
        }

        private void buttonBatchAutoTag_Click(object sender, RibbonControlEventArgs e)
        {
            ExcelViewerHelper.BatchAutoTag();
        }

        private void buttonAuditIdentifiers_Click(object sender, RibbonControlEventArgs e)
        {
            ExcelViewerHelper.AuditIdentifiers();
        }

        /// <summary>The set-column buttons show the chosen column's header.</summary>
        private void buttonSetReportIdColumn_Click(object sender, RibbonControlEventArgs e)
        {
            // A null or empty header from the helper puts the prompt "Set ID Column" back on the
            // button.
            buttonSetReportIdColumn.Label = ColumnLabel("ID", VisualReportHelper.HandleClick_SetReportIdColumn());
        }

        private void buttonSetReportColorColumn_Click(object sender, RibbonControlEventArgs e)
        {
            buttonSetReportColorColumn.Label = ColumnLabel("Color", VisualReportHelper.HandleClick_SetReportColorColumn());
        }

        private static string ColumnLabel(string column, string header)
        {
            // ("Color", "Zone") gives "Color Column: Zone"; ("ID", null) gives "Set ID Column".
            return string.IsNullOrEmpty(header) ? "Set " + column + " Column" : column + " Column: " + header;
        }

        private void buttonCreateVisualReport_Click(object sender, RibbonControlEventArgs e)
        {
            VisualReportHelper.HandleClick_CreateVisualReport();
        }

        /// <summary>Shows or hides the viewer task pane, with the active project and the auto select/frame settings.</summary>
        private void toggleButtonViewerPane_Click(object sender, RibbonControlEventArgs e)
        {
            // Only the first click creates the pane; later clicks update the same pane and
            // control.
            if (viewerPane == null)
            {
                viewerPaneControl = new TaskPaneControl();
                viewerPane = Globals.ThisAddIn.CustomTaskPanes.Add(viewerPaneControl, "VEO Viewer");
                // Closing the pane by its own close button changes Visible, so this handler
                // unchecks the toggle to match.
                viewerPane.VisibleChanged += (s, a) => toggleButtonViewerPane.Checked = viewerPane.Visible;
                // The settings are copied once at creation; later changes reach the pane through
                // SetAutoSelect and SetAutoFrame.
                viewerPaneControl.SetAutoSelect(Globals.ThisAddIn.AutoSelect);
                viewerPaneControl.SetAutoFrame(Globals.ThisAddIn.AutoFrame);
            }
            ProjectInfo project = Globals.ThisAddIn.ActiveVEOProject;
            // A project whose id converts to the empty Guid counts as no project, just like null.
            bool open = project != null && !m6pb_cs.Guid.Convert(project.ProjectId).Equals(Guid.Empty);
            viewerPaneControl.label_ActiveProject.Text = open ? project.ProjectName : "<none>";
            viewerPaneControl.button_SelectVeoObjects.Enabled = open;
            // Office has already flipped Checked before Click runs, so the pane follows the
            // toggle's new state.
            viewerPane.Visible = toggleButtonViewerPane.Checked;
        }
    }
}
