namespace ExcelVEOAddIn.Cx
{
    partial class TaskPaneControl_CxPhaseSummary
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView_Phases = new System.Windows.Forms.ListView();
            this.columnHeader_Phase = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader_Status = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderOpenIssues = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderForecastDate = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderActualDate = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderBaseline = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderResponsiblePerson = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.listView_Issues = new System.Windows.Forms.ListView();
            this.columnHeaderIssueId = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderIssueStatus = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderIssueSummary = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderDueDate = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderActual = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderSubcontractor = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderAssignedTo = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.labelSelectedCxItem = new System.Windows.Forms.Label();
            this.labelCxItemStatusValue = new System.Windows.Forms.Label();
            this.labelIssuesForSelectedPhase = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listView_Phases
            // 
            this.listView_Phases.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Phases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Phase,
            this.columnHeader_Status,
            this.columnHeaderOpenIssues,
            this.columnHeaderForecastDate,
            this.columnHeaderBaseline,
            this.columnHeaderActualDate,
            this.columnHeaderResponsiblePerson});
            this.listView_Phases.FullRowSelect = true;
            this.listView_Phases.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Phases.Location = new System.Drawing.Point(6, 85);
            this.listView_Phases.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.listView_Phases.MultiSelect = false;
            this.listView_Phases.Name = "listView_Phases";
            this.listView_Phases.ShowItemToolTips = true;
            this.listView_Phases.Size = new System.Drawing.Size(1024, 344);
            this.listView_Phases.TabIndex = 2;
            this.listView_Phases.UseCompatibleStateImageBehavior = false;
            this.listView_Phases.View = System.Windows.Forms.View.Details;
            this.listView_Phases.SelectedIndexChanged += new System.EventHandler(this.listView_Phases_SelectedIndexChanged);
            this.listView_Phases.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_Phases_MouseDoubleClick);
            // 
            // columnHeader_Phase
            // 
            this.columnHeader_Phase.Text = "Phase";
            this.columnHeader_Phase.Width = 120;
            // 
            // columnHeader_Status
            // 
            this.columnHeader_Status.Text = "Status";
            this.columnHeader_Status.Width = 120;
            // 
            // columnHeaderOpenIssues
            // 
            this.columnHeaderOpenIssues.Text = "Open Issues";
            this.columnHeaderOpenIssues.Width = 140;
            // 
            // columnHeaderForecastDate
            // 
            this.columnHeaderForecastDate.Text = "Forecast";
            this.columnHeaderForecastDate.Width = 125;
            // 
            // columnHeaderActualDate
            // 
            this.columnHeaderActualDate.Text = "Actual";
            this.columnHeaderActualDate.Width = 125;
            // 
            // columnHeaderBaseline
            // 
            this.columnHeaderBaseline.Text = "Baseline";
            this.columnHeaderBaseline.Width = 125;
            // 
            // columnHeaderResponsiblePerson
            // 
            this.columnHeaderResponsiblePerson.Text = "Responsible Person";
            this.columnHeaderResponsiblePerson.Width = 200;
            // 
            // listView_Issues
            // 
            this.listView_Issues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Issues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderIssueId,
            this.columnHeaderIssueStatus,
            this.columnHeaderIssueSummary,
            this.columnHeaderDueDate,
            this.columnHeaderActual,
            this.columnHeaderSubcontractor,
            this.columnHeaderAssignedTo});
            this.listView_Issues.FullRowSelect = true;
            this.listView_Issues.GridLines = true;
            this.listView_Issues.Location = new System.Drawing.Point(6, 490);
            this.listView_Issues.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.listView_Issues.MultiSelect = false;
            this.listView_Issues.Name = "listView_Issues";
            this.listView_Issues.ShowItemToolTips = true;
            this.listView_Issues.Size = new System.Drawing.Size(1024, 322);
            this.listView_Issues.TabIndex = 3;
            this.listView_Issues.UseCompatibleStateImageBehavior = false;
            this.listView_Issues.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderIssueId
            // 
            this.columnHeaderIssueId.Text = "Id";
            this.columnHeaderIssueId.Width = 140;
            // 
            // columnHeaderIssueStatus
            // 
            this.columnHeaderIssueStatus.Text = "Status";
            this.columnHeaderIssueStatus.Width = 120;
            // 
            // columnHeaderIssueSummary
            // 
            this.columnHeaderIssueSummary.Text = "Summary";
            this.columnHeaderIssueSummary.Width = 200;
            // 
            // columnHeaderDueDate
            // 
            this.columnHeaderDueDate.Text = "Due";
            this.columnHeaderDueDate.Width = 125;
            // 
            // columnHeaderActual
            // 
            this.columnHeaderActual.Text = "Actual";
            this.columnHeaderActual.Width = 125;
            // 
            // columnHeaderSubcontractor
            // 
            this.columnHeaderSubcontractor.Text = "Subcontractor";
            this.columnHeaderSubcontractor.Width = 180;
            // 
            // columnHeaderAssignedTo
            // 
            this.columnHeaderAssignedTo.Text = "Assigned To";
            this.columnHeaderAssignedTo.Width = 180;
            // 
            // labelSelectedCxItem
            // 
            this.labelSelectedCxItem.AutoSize = true;
            this.labelSelectedCxItem.Location = new System.Drawing.Point(8, 8);
            this.labelSelectedCxItem.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSelectedCxItem.Name = "labelSelectedCxItem";
            this.labelSelectedCxItem.Size = new System.Drawing.Size(251, 26);
            this.labelSelectedCxItem.TabIndex = 4;
            this.labelSelectedCxItem.Text = "Phases for selected item";
            // 
            // labelCxItemStatusValue
            // 
            this.labelCxItemStatusValue.AutoSize = true;
            this.labelCxItemStatusValue.Location = new System.Drawing.Point(14, 40);
            this.labelCxItemStatusValue.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelCxItemStatusValue.Name = "labelCxItemStatusValue";
            this.labelCxItemStatusValue.Size = new System.Drawing.Size(167, 26);
            this.labelCxItemStatusValue.TabIndex = 5;
            this.labelCxItemStatusValue.Text = "status summary";
            // 
            // labelIssuesForSelectedPhase
            // 
            this.labelIssuesForSelectedPhase.AutoSize = true;
            this.labelIssuesForSelectedPhase.Location = new System.Drawing.Point(14, 456);
            this.labelIssuesForSelectedPhase.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelIssuesForSelectedPhase.Name = "labelIssuesForSelectedPhase";
            this.labelIssuesForSelectedPhase.Size = new System.Drawing.Size(258, 26);
            this.labelIssuesForSelectedPhase.TabIndex = 6;
            this.labelIssuesForSelectedPhase.Text = "Issues for selected phase";
            // 
            // TaskPaneControl_CxPhaseSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelIssuesForSelectedPhase);
            this.Controls.Add(this.labelCxItemStatusValue);
            this.Controls.Add(this.labelSelectedCxItem);
            this.Controls.Add(this.listView_Issues);
            this.Controls.Add(this.listView_Phases);
            this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.Name = "TaskPaneControl_CxPhaseSummary";
            this.Size = new System.Drawing.Size(1040, 821);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listView_Phases;
        private System.Windows.Forms.ColumnHeader columnHeader_Phase;
        private System.Windows.Forms.ColumnHeader columnHeader_Status;
        private System.Windows.Forms.ListView listView_Issues;
        private System.Windows.Forms.Label labelSelectedCxItem;
        private System.Windows.Forms.Label labelCxItemStatusValue;
        private System.Windows.Forms.Label labelIssuesForSelectedPhase;
        private System.Windows.Forms.ColumnHeader columnHeaderIssueId;
        private System.Windows.Forms.ColumnHeader columnHeaderIssueStatus;
        private System.Windows.Forms.ColumnHeader columnHeaderIssueSummary;
        private System.Windows.Forms.ColumnHeader columnHeaderOpenIssues;
        private System.Windows.Forms.ColumnHeader columnHeaderForecastDate;
        private System.Windows.Forms.ColumnHeader columnHeaderActualDate;
        private System.Windows.Forms.ColumnHeader columnHeaderBaseline;
        private System.Windows.Forms.ColumnHeader columnHeaderResponsiblePerson;
        private System.Windows.Forms.ColumnHeader columnHeaderDueDate;
        private System.Windows.Forms.ColumnHeader columnHeaderActual;
        private System.Windows.Forms.ColumnHeader columnHeaderSubcontractor;
        private System.Windows.Forms.ColumnHeader columnHeaderAssignedTo;

    }
}
