/*
 * Shows, in an Excel task pane, the phases and tracked issues of the Cx item on the selected
 * worksheet row. HandleSheetSelectionChange acts only while the pane is visible and the sheet's
 * table is the Cx item table. It reads the row's instance id, finds the record and passes it to
 * syncSelection, which stores it in selectedCxItem, fills the phase list, and fills the issue list
 * with the issues of the item and of each of its phases. Any unusable selection clears both lists.
 * Selecting a phase row then replaces the issue list with only that phase's issues, found by
 * matching the row text against the phase names of selectedCxItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Microsoft.Office.Interop.Excel;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using ExcelVEOEngine;
using Scaffold_CSharp;

namespace ExcelVEOAddIn.Cx {
    public partial class TaskPaneControl_CxPhaseSummary : UserControl {

        /// <summary>
        /// The Cx item whose phases are shown, or null when the selection is not a single data row;
        /// getPhaseRecordFromPhaseName searches its phases, so it must be set before a phase row
        /// can be picked.
        /// </summary>
        IntelCxItemRecord selectedCxItem;
        /// <summary>
        /// Phase record for the selected phase row; null when no row is selected or no phase of the
        /// current item has that name.
        /// </summary>
        IntelCxItemPhaseRecord selectedCxItemPhase;

        public TaskPaneControl_CxPhaseSummary() {
            InitializeComponent();
        }


        #region Public Methods

        /// <summary>
        /// Receives the table of the active sheet and the new selection; returns at once, leaving
        /// the pane unchanged, when the pane is hidden or the table is not the Cx item table.
        /// </summary>
        public void HandleSheetSelectionChange(VEOTable veoTable, Microsoft.Office.Interop.Excel.Range selectedRange) {

            if (!Globals.ThisAddIn.TaskPane_CxPhaseSummary.Visible)
                return; // nobody cares

            try {
                var dynamicRmd = IntelCxItemRecord.RecordMetadataId;               
                if (!dynamicRmd.Equals(veoTable.TableId))
                    return; // we are here for dynamic events only

                // A selection of several separate areas, such as two ranges picked with Ctrl,
                // clears the pane.
                if (selectedRange.Areas.Count != 1) {
                    syncSelection(null);
                    return;
                }

                foreach (Microsoft.Office.Interop.Excel.Range subrange in selectedRange.Areas) {

                    var row = subrange.Row;
                    // Row 1 holds the table's column headers, so a selection starting there has no
                    // record behind it.
                    if (row == 1) {
                        syncSelection(null);
                        return; // on header
                    }
                    var col = subrange.Column;
                    var cols = subrange.Columns.Count;
                    var rows = subrange.Rows.Count;
                    // A selection covering several rows clears the pane; one row across any number
                    // of columns, such as A5:D5, is accepted.
                    if (rows != 1) {
                        syncSelection(null);
                        return;  // multi s selected
                    }
                    // Since rows is 1 here, this loop runs once, for the selected row.
                    for (int r = row; r < (row + rows); r++) {
                        // The instance id is read from the table's id column of that row, not from
                        // the selected cell, so a selection in any column of the row finds the
                        // same record.
                        var cell = (Microsoft.Office.Interop.Excel.Range)veoTable.Worksheet.Cells[r, veoTable.ColumnIndexUsedForInstanceId];
                        if (cell == null) {
                            MessageBox.Show("Error determining instance id of selected cell.");
                            return;
                        }
                        // The id cell must hold a GUID string; an empty or malformed value throws,
                        // and the catch below clears the pane.
                        var spiid = new System.Guid(cell.Value2.ToString());

                        var cxItem = veoTable.getRecordWithInstanceId(spiid) as IntelCxItemRecord;
                        if (cxItem == null) {
                            MessageBox.Show("Error locating selected record.");
                            return;
                        }
                        syncSelection(cxItem);
                    }
                
                }           

            } catch (Exception ex) {
                this.labelSelectedCxItem.Text = ex.Message;
                syncSelection(null);
            }  

        }

        #endregion

        #region Populating and watching listbox/view
        /// <summary>
        /// Makes cxItem current and rebuilds both lists; with null, both lists are emptied, the
        /// item label shows a prompt to select a row and the issue label reads "Issues for " with
        /// no name.
        /// </summary>
        private void syncSelection(IntelCxItemRecord cxItem) {
            selectedCxItem = cxItem;
            if (cxItem == null) {
                populatePhasesListView(null,null);
                this.labelSelectedCxItem.Text = "<select a single Cx item row>";
                populateIssuesListView("",null);
                return;
            }
            
            // populate phases
            var phaseRecords = this.getPhasesForCxItem(cxItem);
            this.listView_Issues.Items.Clear();
            this.populatePhasesListView(cxItem, phaseRecords);

            // populate trackedissue - for cxitem and phases
            var alltheIssues = new List<TrackedIssueRecord>();
            // Issues attached directly to the Cx item come first, then those of each phase in the
            // order the phases were returned; open and closed issues are both included and the
            // header reads "Issues for Cx Item".
            var cxItemIssues = Globals.ThisAddIn.CxManager.GetIssuesForCxItemOrPhase(cxItem.InstanceId);
            ;
            alltheIssues.AddRange(cxItemIssues);

            foreach (var phaseRecord in phaseRecords) {
                var phaseIssues = Globals.ThisAddIn.CxManager.GetIssuesForCxItemOrPhase(phaseRecord.InstanceId);
                alltheIssues.AddRange(phaseIssues);
            }
            this.populateIssuesListView("Cx Item", alltheIssues);
        }



        /// <summary>
        /// The order of this list sets the row order of the phase list.
        /// </summary>
        private List<IntelCxItemPhaseRecord> getPhasesForCxItem(IntelCxItemRecord cxItem) {
            return Globals.ThisAddIn.CxManager.GetPhaseRecordsForCxItem(cxItem);
        }

        /// <summary>
        /// Keeps only issues whose open-status field equals "Open" ignoring case; for three issues
        /// with statuses Open, Closed and OPEN the result has 2 entries, which fills the Open
        /// Issues column and tooltip.
        /// </summary>
        private List<TrackedIssueRecord> getOpenIssuesForPhase(IntelCxItemPhaseRecord phaseRecord) {
            var tmp = Globals.ThisAddIn.CxManager.GetIssuesForCxItemOrPhase(phaseRecord.InstanceId);
            var forphase = new List<TrackedIssueRecord>();

            foreach (var trk in tmp) {
                var status = trk.GetField(TrackedIssueRecord.FMD_OPEN_STATUS);
                if ("Open".Equals(status.ValueString, StringComparison.CurrentCultureIgnoreCase))
                    forphase.Add(trk);
            }
            return forphase; 
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected; with none, only the phase state is
        /// cleared and the issue list keeps what it showed.
        /// </summary>
        private void listView_Phases_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.listView_Phases.SelectedItems.Count == 0) {
                this.selectedCxItemPhase = null;
                return;
            }
            var item = this.listView_Phases.SelectedItems[0];
            // The first column holds the phase name, and the record is looked up again by that
            // name, so two phases with the same name both resolve to the first one.
            var phaseName = item.Text;

            // set the state member var (selectedCxItemPhase)
            selectedCxItemPhase = this.getPhaseRecordFromPhaseName(phaseName);
            // No phase of the current item has that name, so the issue list is left unchanged.
            if (selectedCxItemPhase == null) {
                selectedCxItemPhase = null;
                return;
            }

            // this shows all issues for the phase, not only open ones but closed too.
            var issuesList = Globals.ThisAddIn.CxManager.GetIssuesForCxItemOrPhase(selectedCxItemPhase.InstanceId);

            // populate the UI
            this.populateIssuesListView(phaseName, issuesList);
        }

        /// <summary>
        /// Adds one row per phase with subitems in the order status, open issue count, forecast,
        /// baseline, completed date and responsible person, matching the column order set in
        /// InitializeComponent. A null cxItem blanks both labels; a null phaseList leaves the list
        /// empty without setting the labels.
        /// </summary>
        private void populatePhasesListView(IntelCxItemRecord cxItem, List<IntelCxItemPhaseRecord> phaseList) {

            this.listView_Phases.Items.Clear();
            if (cxItem == null) {
                labelSelectedCxItem.Text = "";
                labelCxItemStatusValue.Text = "";
                return;
            }

            if (phaseList == null)
                return;

            var item_id = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID);
            labelSelectedCxItem.Text = item_id.ValueString;

            labelCxItemStatusValue.Text = Globals.ThisAddIn.CxManager.CalculateStatusForCxItem(cxItem);

            foreach (var phase in phaseList) {
                // make a listview item for each phase
                var phaseName = phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);
                var listViewItem = this.listView_Phases.Items.Add(phaseName.ValueString);
                // Without this the row's style would override the status subitem's own ForeColor.
                listViewItem.UseItemStyleForSubItems = false;

                var status = phase.GetField(IntelCxItemPhaseRecord.FMD_STATUS);
                var subitem = new ListViewItem.ListViewSubItem();
                subitem.Text = status.ValueString;
                subitem.ForeColor = CxLibrary.IntelCxItemStatusHelper.GetColorForStatus(status.ValueString);
                listViewItem.SubItems.Add(subitem);

                // Queries CxManager again for this phase's issues, on top of the query in
                // syncSelection.
                var openIssues = this.getOpenIssuesForPhase(phase);
                listViewItem.SubItems.Add(Convert.ToString(openIssues.Count));

                var forecast = phase.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST);
                var forecastDateTime = m6pb_cs.DateTime.Convert(forecast.ValueTimestamp);
                listViewItem.SubItems.Add(ExcelUtil.GetDateString(forecastDateTime));

                var baseline = phase.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE);
                var baselineDateTime = m6pb_cs.DateTime.Convert(baseline.ValueTimestamp);
                listViewItem.SubItems.Add(ExcelUtil.GetDateString(baselineDateTime));

                var dateCompleted = phase.GetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED);
                var dateCompletedDateTime = m6pb_cs.DateTime.Convert(dateCompleted.ValueTimestamp);
                listViewItem.SubItems.Add(ExcelUtil.GetDateString(dateCompletedDateTime));

                var rp = phase.GetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_PERSON);
                var rpId = m6pb_cs.Guid.Convert(rp.ValueGuid);
                var rpValue = Globals.ThisAddIn.TeamManager.GetUserNameForUserId(rpId);
                // A null user name from TeamManager is shown as empty text.
                listViewItem.SubItems.Add(rpValue==null?"":rpValue);

                // Tooltip with the key status items
                var sb = new StringBuilder();
                // The tooltip appears because ShowItemToolTips is set on this list.
                sb.AppendLine(phaseName.ValueString + "  status: " + status.ValueString);
                sb.AppendLine("Open issues: " + Convert.ToString(openIssues.Count));
                sb.AppendLine("Forecast: " + ExcelUtil.GetDateString(forecastDateTime));
                sb.AppendLine("Baseline: " + ExcelUtil.GetDateString(baselineDateTime));
                sb.AppendLine("Date Completed: " + ExcelUtil.GetDateString(dateCompletedDateTime));
                listViewItem.ToolTipText = sb.ToString();
            }

        }

        /// <summary>
        /// Header becomes "Issues for " plus phaseName; each issue's subitems are added as status,
        /// summary, due, actual, subcontractor and assigned to, matching the issue columns set in
        /// InitializeComponent. A null list leaves the issue list empty.
        /// </summary>
        private void populateIssuesListView(string phaseName, List<TrackedIssueRecord> issuesList) {

            this.labelIssuesForSelectedPhase.Text = "Issues for " + phaseName;
 
            this.listView_Issues.Items.Clear();
            if (issuesList == null)
                return;

            foreach (var issue in issuesList) {

                var id = issue.GetField(TrackedIssueRecord.FMD_SPIID);
                var listViewItem = this.listView_Issues.Items.Add(id.ValueString); // issue id

                var status = issue.GetField(TrackedIssueRecord.FMD_OPEN_STATUS);
                listViewItem.SubItems.Add(status.ValueString); // status

                var summary = issue.GetField(TrackedIssueRecord.FMD_DESCRIPTION);
                listViewItem.SubItems.Add(summary.ValueString); // description

                var dueDate = issue.GetField(TrackedIssueRecord.FMD_DUE_DATE);
                var dueDateTime = m6pb_cs.DateTime.Convert(dueDate.ValueTimestamp);
                listViewItem.SubItems.Add(ExcelUtil.GetDateString(dueDateTime)); // dueDate

                // The actual date is filled only when the status is exactly "Closed",
                // case-sensitive unlike the "Open" count, and then comes from the last-modified
                // date; otherwise DateTime.MinValue is formatted.
                var actualDateTime = System.DateTime.MinValue;
                if ("Closed".Equals(status.ValueString)) {
                    var lastModified = issue.GetField(TrackedIssueRecord.FMD_LAST_MODIFIED_DATE);
                    actualDateTime = m6pb_cs.DateTime.Convert(lastModified.ValueTimestamp);
                }
                listViewItem.SubItems.Add(ExcelUtil.GetDateString(actualDateTime)); // actual

                var subcon = issue.GetField(TrackedIssueRecord.FMD_SUBCONTRACTOR);
                var subconId = m6pb_cs.Guid.Convert(subcon.ValueGuid);
                var subconValue = Globals.ThisAddIn.TeamManager.GetGroupNameForGroupId(subconId);
                listViewItem.SubItems.Add(subconValue);

                var rp = issue.GetField(TrackedIssueRecord.FMD_RESPONSIBLE_PERSON);
                var rpId = m6pb_cs.Guid.Convert(rp.ValueGuid);
                var rpValue = Globals.ThisAddIn.TeamManager.GetUserNameForUserId(rpId);
                listViewItem.SubItems.Add(rpValue);

                var sb = new StringBuilder();
                sb.AppendLine(id.ValueString);
                sb.AppendLine(status.ValueString);
                sb.AppendLine(summary.ValueString);
                listViewItem.ToolTipText = sb.ToString();

            }
        }

        #endregion

        #region Misc support methods

        /// <summary>
        /// Linear, case-sensitive search of the current item's phases, fetched again from CxManager
        /// on each call; returns null when no name matches.
        /// </summary>
        private IntelCxItemPhaseRecord getPhaseRecordFromPhaseName(string phaseName) {
            var phases = getPhasesForCxItem(selectedCxItem);
            foreach (var phase in phases) {
                var phaseNameField = phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);
                if (phaseName.Equals(phaseNameField.ValueString)) {
                    return phase;
                }   
            }
            return null;
        }

        // for future drill down events
        private void listView_Phases_MouseDoubleClick(object sender, MouseEventArgs e) {
        }

        #endregion

    }
}
