namespace ExcelVEOAddIn.Cx
{
    partial class TaskPaneControl_CxDependencies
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
            this.labelSelectedCxItem = new System.Windows.Forms.Label();
            this.labelPredecessors = new System.Windows.Forms.Label();
            this.listView_Predecessors = new System.Windows.Forms.ListView();
            this.columnHeaderPredecessorId = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderPredecessorDescription = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.labelSuccessors = new System.Windows.Forms.Label();
            this.listView_Successors = new System.Windows.Forms.ListView();
            this.columnHeaderSuccessorId = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeaderSuccessorDescription = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // labelSelectedCxItem
            // 
            this.labelSelectedCxItem.AutoSize = true;
            this.labelSelectedCxItem.Location = new System.Drawing.Point(8, 8);
            this.labelSelectedCxItem.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSelectedCxItem.Name = "labelSelectedCxItem";
            this.labelSelectedCxItem.Size = new System.Drawing.Size(275, 26);
            this.labelSelectedCxItem.TabIndex = 0;
            this.labelSelectedCxItem.Text = "Dependencies for selected item";
            // 
            // labelPredecessors
            // 
            this.labelPredecessors.AutoSize = true;
            this.labelPredecessors.Location = new System.Drawing.Point(14, 50);
            this.labelPredecessors.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelPredecessors.Name = "labelPredecessors";
            this.labelPredecessors.Size = new System.Drawing.Size(267, 26);
            this.labelPredecessors.TabIndex = 1;
            this.labelPredecessors.Text = "Predecessors (click to select)";
            // 
            // listView_Predecessors
            // 
            this.listView_Predecessors.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Predecessors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderPredecessorId,
            this.columnHeaderPredecessorDescription});
            this.listView_Predecessors.FullRowSelect = true;
            this.listView_Predecessors.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Predecessors.Location = new System.Drawing.Point(6, 85);
            this.listView_Predecessors.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.listView_Predecessors.MultiSelect = false;
            this.listView_Predecessors.Name = "listView_Predecessors";
            this.listView_Predecessors.ShowItemToolTips = true;
            this.listView_Predecessors.Size = new System.Drawing.Size(1024, 320);
            this.listView_Predecessors.TabIndex = 2;
            this.listView_Predecessors.UseCompatibleStateImageBehavior = false;
            this.listView_Predecessors.View = System.Windows.Forms.View.Details;
            this.listView_Predecessors.Click += new System.EventHandler(this.listView_Dependencies_Click);
            // 
            // columnHeaderPredecessorId
            // 
            this.columnHeaderPredecessorId.Text = "Cx Item";
            this.columnHeaderPredecessorId.Width = 200;
            // 
            // columnHeaderPredecessorDescription
            // 
            this.columnHeaderPredecessorDescription.Text = "Description";
            this.columnHeaderPredecessorDescription.Width = 600;
            // 
            // labelSuccessors
            // 
            this.labelSuccessors.AutoSize = true;
            this.labelSuccessors.Location = new System.Drawing.Point(14, 430);
            this.labelSuccessors.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSuccessors.Name = "labelSuccessors";
            this.labelSuccessors.Size = new System.Drawing.Size(245, 26);
            this.labelSuccessors.TabIndex = 3;
            this.labelSuccessors.Text = "Successors (click to select)";
            // 
            // listView_Successors
            // 
            this.listView_Successors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Successors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSuccessorId,
            this.columnHeaderSuccessorDescription});
            this.listView_Successors.FullRowSelect = true;
            this.listView_Successors.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Successors.Location = new System.Drawing.Point(6, 465);
            this.listView_Successors.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.listView_Successors.MultiSelect = false;
            this.listView_Successors.Name = "listView_Successors";
            this.listView_Successors.ShowItemToolTips = true;
            this.listView_Successors.Size = new System.Drawing.Size(1024, 347);
            this.listView_Successors.TabIndex = 4;
            this.listView_Successors.UseCompatibleStateImageBehavior = false;
            this.listView_Successors.View = System.Windows.Forms.View.Details;
            this.listView_Successors.Click += new System.EventHandler(this.listView_Dependencies_Click);
            // 
            // columnHeaderSuccessorId
            // 
            this.columnHeaderSuccessorId.Text = "Cx Item";
            this.columnHeaderSuccessorId.Width = 200;
            // 
            // columnHeaderSuccessorDescription
            // 
            this.columnHeaderSuccessorDescription.Text = "Description";
            this.columnHeaderSuccessorDescription.Width = 600;
            // 
            // TaskPaneControl_CxDependencies
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView_Successors);
            this.Controls.Add(this.labelSuccessors);
            this.Controls.Add(this.listView_Predecessors);
            this.Controls.Add(this.labelPredecessors);
            this.Controls.Add(this.labelSelectedCxItem);
            this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.Name = "TaskPaneControl_CxDependencies";
            this.Size = new System.Drawing.Size(1040, 821);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelSelectedCxItem;
        private System.Windows.Forms.Label labelPredecessors;
        private System.Windows.Forms.ListView listView_Predecessors;
        private System.Windows.Forms.ColumnHeader columnHeaderPredecessorId;
        private System.Windows.Forms.ColumnHeader columnHeaderPredecessorDescription;
        private System.Windows.Forms.Label labelSuccessors;
        private System.Windows.Forms.ListView listView_Successors;
        private System.Windows.Forms.ColumnHeader columnHeaderSuccessorId;
        private System.Windows.Forms.ColumnHeader columnHeaderSuccessorDescription;

    }
}
