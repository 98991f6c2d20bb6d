using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelVEOAddIn.Cx {
    public partial class TaskPaneControl_CxDependencies : UserControl {

        public TaskPaneControl_CxDependencies() {
            InitializeComponent();
        }


        #region Public Methods

        /// <summary>
        /// Shows the predecessors and successors of the Cx item on the selected row, with the same
        /// rules as the Cx Phase Summary pane: only while the pane is visible, only for the Cx item
        /// table, and only for a single data row.
        /// </summary>
        public void HandleSheetSelectionChange(VEOTable veoTable, Microsoft.Office.Interop.Excel.Range selectedRange) {

            if (!Globals.ThisAddIn.TaskPane_CxDependencies.Visible)
                return; // nobody cares

            try {
                if (!IntelCxItemRecord.RecordMetadataId.Equals(veoTable.TableId))
                    return;

                if (selectedRange.Areas.Count != 1 || selectedRange.Row == 1 || selectedRange.Rows.Count != 1) {
                    syncSelection(null);
                    return;
                }

                var cell = (Microsoft.Office.Interop.Excel.Range)veoTable.Worksheet.Cells[selectedRange.Row, veoTable.ColumnIndexUsedForInstanceId];
                if (cell == null) {
                    MessageBox.Show("Error determining instance id of selected cell.");
                    return;
                }
                var instanceId = new System.Guid(cell.Value2.ToString());

                var cxItem = veoTable.getRecordWithInstanceId(instanceId) as IntelCxItemRecord;
                if (cxItem == null) {
                    MessageBox.Show("Error locating selected record.");
                    return;
                }
                syncSelection(cxItem);

            } catch (Exception ex) {
                syncSelection(null);
                this.labelSelectedCxItem.Text = ex.Message;
            }
        }

        #endregion

        #region Populating and watching the list views

        private void syncSelection(IntelCxItemRecord cxItem) {
            if (cxItem == null) {
                this.labelSelectedCxItem.Text = "<select a single Cx item row>";
                populateListView(this.listView_Predecessors, null);
                populateListView(this.listView_Successors, null);
                return;
            }

            string cxItemId = CxManager.getCxItemId(cxItem);
            this.labelSelectedCxItem.Text = cxItemId;
            populateListView(this.listView_Predecessors, Globals.ThisAddIn.CxManager.GetPredecessorsForCxItem(cxItemId));
            populateListView(this.listView_Successors, Globals.ThisAddIn.CxManager.GetSuccessorsForCxItem(cxItemId));
        }

        /// <summary>
        /// One row per Cx item id, with the description of the first loaded item with that id.
        /// </summary>
        private void populateListView(ListView listView, string[] cxItemIds) {
            listView.Items.Clear();
            if (cxItemIds == null)
                return;

            foreach (string cxItemId in cxItemIds) {
                var listViewItem = listView.Items.Add(cxItemId);
                List<IntelCxItemRecord> cxItems = Globals.ThisAddIn.CxManager.getCxItemsWithCxItemId(cxItemId);
                var description = cxItems.Count > 0 ? cxItems[0].GetField(IntelCxItemRecord.FMD_CX_ITEM_DESCRIPTION).ValueString : "";
                listViewItem.SubItems.Add(description);
                listViewItem.ToolTipText = cxItemId + "\r\n" + description;
            }
        }

        /// <summary>
        /// Selects the clicked item in the Cx item table; that selection change then shows its own
        /// dependencies here.
        /// </summary>
        private void listView_Dependencies_Click(object sender, EventArgs e) {
            var listView = (ListView)sender;
            if (listView.SelectedItems.Count == 0)
                return;

            try {
                Globals.ThisAddIn.CxManager.SelectCxItem(listView.SelectedItems[0].Text);
            } catch (Exception ex) {
                this.labelSelectedCxItem.Text = ex.Message;
            }
        }

        #endregion

    }
}
