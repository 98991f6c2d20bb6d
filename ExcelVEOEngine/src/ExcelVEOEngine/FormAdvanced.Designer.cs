namespace ExcelVEOEngine
{
    public partial class FormAdvanced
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxUrl = new System.Windows.Forms.TextBox();
            this.buttonClear = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonApply = new System.Windows.Forms.Button();
            this.groupBoxQuery = new System.Windows.Forms.GroupBox();
            this.buttonExportQuery = new System.Windows.Forms.Button();
            this.buttonEditQuery = new System.Windows.Forms.Button();
            this.buttonDeleteQuery = new System.Windows.Forms.Button();
            this.comboBoxQuery = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxTable = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxTable = new System.Windows.Forms.GroupBox();
            this.buttonShowSchema = new System.Windows.Forms.Button();
            this.buttonExportSchema = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBoxAdminOptions = new System.Windows.Forms.GroupBox();
            this.checkBoxReadOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxPreserve = new System.Windows.Forms.CheckBox();
            this.showLocationsCheckbox = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.buttonResetPort = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxMSIX = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1.SuspendLayout();
            this.groupBoxQuery.SuspendLayout();
            this.groupBoxTable.SuspendLayout();
            this.groupBoxAdminOptions.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBoxMSIX.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxUrl);
            this.groupBox1.Controls.Add(this.buttonClear);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 68);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // textBoxUrl
            // 
            this.textBoxUrl.Location = new System.Drawing.Point(50, 13);
            this.textBoxUrl.Name = "textBoxUrl";
            this.textBoxUrl.Size = new System.Drawing.Size(204, 20);
            this.textBoxUrl.TabIndex = 1;
            this.textBoxUrl.TextChanged += new System.EventHandler(this.textBoxUrl_TextChanged);
            this.textBoxUrl.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxUrl_Validating);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClear.Location = new System.Drawing.Point(179, 39);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 23);
            this.buttonClear.TabIndex = 2;
            this.buttonClear.Text = "Reset";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "URL:";
            // 
            // buttonApply
            // 
            this.buttonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApply.Location = new System.Drawing.Point(3, 3);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(69, 22);
            this.buttonApply.TabIndex = 3;
            this.buttonApply.Text = "OK";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // groupBoxQuery
            // 
            this.groupBoxQuery.Controls.Add(this.buttonExportQuery);
            this.groupBoxQuery.Controls.Add(this.buttonEditQuery);
            this.groupBoxQuery.Controls.Add(this.buttonDeleteQuery);
            this.groupBoxQuery.Controls.Add(this.comboBoxQuery);
            this.groupBoxQuery.Controls.Add(this.label3);
            this.groupBoxQuery.Location = new System.Drawing.Point(3, 226);
            this.groupBoxQuery.Name = "groupBoxQuery";
            this.groupBoxQuery.Size = new System.Drawing.Size(260, 69);
            this.groupBoxQuery.TabIndex = 1;
            this.groupBoxQuery.TabStop = false;
            this.groupBoxQuery.Text = "Query";
            // 
            // buttonExportQuery
            // 
            this.buttonExportQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportQuery.Location = new System.Drawing.Point(98, 40);
            this.buttonExportQuery.Name = "buttonExportQuery";
            this.buttonExportQuery.Size = new System.Drawing.Size(75, 23);
            this.buttonExportQuery.TabIndex = 4;
            this.buttonExportQuery.Text = "Export";
            this.buttonExportQuery.UseVisualStyleBackColor = true;
            this.buttonExportQuery.Click += new System.EventHandler(this.buttonExportQuery_Click);
            // 
            // buttonEditQuery
            // 
            this.buttonEditQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEditQuery.Location = new System.Drawing.Point(17, 40);
            this.buttonEditQuery.Name = "buttonEditQuery";
            this.buttonEditQuery.Size = new System.Drawing.Size(75, 23);
            this.buttonEditQuery.TabIndex = 3;
            this.buttonEditQuery.Text = "Edit";
            this.buttonEditQuery.UseVisualStyleBackColor = true;
            this.buttonEditQuery.Click += new System.EventHandler(this.buttonEditQuery_Click);
            // 
            // buttonDeleteQuery
            // 
            this.buttonDeleteQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteQuery.Location = new System.Drawing.Point(179, 40);
            this.buttonDeleteQuery.Name = "buttonDeleteQuery";
            this.buttonDeleteQuery.Size = new System.Drawing.Size(75, 23);
            this.buttonDeleteQuery.TabIndex = 2;
            this.buttonDeleteQuery.Text = "Delete";
            this.buttonDeleteQuery.UseVisualStyleBackColor = true;
            this.buttonDeleteQuery.Click += new System.EventHandler(this.buttonDeleteQuery_Click);
            // 
            // comboBoxQuery
            // 
            this.comboBoxQuery.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxQuery.FormattingEnabled = true;
            this.comboBoxQuery.Location = new System.Drawing.Point(50, 13);
            this.comboBoxQuery.Name = "comboBoxQuery";
            this.comboBoxQuery.Size = new System.Drawing.Size(204, 21);
            this.comboBoxQuery.TabIndex = 1;
            this.comboBoxQuery.SelectedIndexChanged += new System.EventHandler(this.comboBoxQuery_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Query:";
            // 
            // comboBoxTable
            // 
            this.comboBoxTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTable.FormattingEnabled = true;
            this.comboBoxTable.Location = new System.Drawing.Point(49, 13);
            this.comboBoxTable.Name = "comboBoxTable";
            this.comboBoxTable.Size = new System.Drawing.Size(204, 21);
            this.comboBoxTable.TabIndex = 1;
            this.comboBoxTable.SelectedIndexChanged += new System.EventHandler(this.comboBoxTable_SelectedIndexChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(78, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 22);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBoxTable
            // 
            this.groupBoxTable.Controls.Add(this.buttonShowSchema);
            this.groupBoxTable.Controls.Add(this.buttonExportSchema);
            this.groupBoxTable.Controls.Add(this.label5);
            this.groupBoxTable.Controls.Add(this.comboBoxTable);
            this.groupBoxTable.Location = new System.Drawing.Point(3, 151);
            this.groupBoxTable.Name = "groupBoxTable";
            this.groupBoxTable.Size = new System.Drawing.Size(260, 69);
            this.groupBoxTable.TabIndex = 1;
            this.groupBoxTable.TabStop = false;
            this.groupBoxTable.Text = "Table";
            // 
            // buttonShowSchema
            // 
            this.buttonShowSchema.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowSchema.Location = new System.Drawing.Point(98, 40);
            this.buttonShowSchema.Name = "buttonShowSchema";
            this.buttonShowSchema.Size = new System.Drawing.Size(75, 23);
            this.buttonShowSchema.TabIndex = 3;
            this.buttonShowSchema.Text = "Show";
            this.buttonShowSchema.UseVisualStyleBackColor = true;
            this.buttonShowSchema.Click += new System.EventHandler(this.buttonShowSchema_Click);
            // 
            // buttonExportSchema
            // 
            this.buttonExportSchema.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportSchema.Location = new System.Drawing.Point(179, 40);
            this.buttonExportSchema.Name = "buttonExportSchema";
            this.buttonExportSchema.Size = new System.Drawing.Size(75, 23);
            this.buttonExportSchema.TabIndex = 2;
            this.buttonExportSchema.Text = "Export";
            this.buttonExportSchema.UseVisualStyleBackColor = true;
            this.buttonExportSchema.Click += new System.EventHandler(this.buttonExportSchema_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(37, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Table:";
            // 
            // groupBoxAdminOptions
            // 
            this.groupBoxAdminOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAdminOptions.AutoSize = true;
            this.groupBoxAdminOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxAdminOptions.Controls.Add(this.checkBoxReadOnly);
            this.groupBoxAdminOptions.Controls.Add(this.checkBoxPreserve);
            this.groupBoxAdminOptions.Enabled = false;
            this.groupBoxAdminOptions.Location = new System.Drawing.Point(3, 301);
            this.groupBoxAdminOptions.Name = "groupBoxAdminOptions";
            this.groupBoxAdminOptions.Size = new System.Drawing.Size(260, 85);
            this.groupBoxAdminOptions.TabIndex = 4;
            this.groupBoxAdminOptions.TabStop = false;
            this.groupBoxAdminOptions.Text = "Admin Options";
            // 
            // checkBoxReadOnly
            // 
            this.checkBoxReadOnly.AutoSize = true;
            this.checkBoxReadOnly.Location = new System.Drawing.Point(11, 49);
            this.checkBoxReadOnly.Name = "checkBoxReadOnly";
            this.checkBoxReadOnly.Size = new System.Drawing.Size(207, 17);
            this.checkBoxReadOnly.TabIndex = 1;
            this.checkBoxReadOnly.Text = "Enable modification of ReadOnly fields";
            this.checkBoxReadOnly.UseVisualStyleBackColor = true;
            // 
            // checkBoxPreserve
            // 
            this.checkBoxPreserve.AutoSize = true;
            this.checkBoxPreserve.Location = new System.Drawing.Point(11, 24);
            this.checkBoxPreserve.Name = "checkBoxPreserve";
            this.checkBoxPreserve.Size = new System.Drawing.Size(160, 17);
            this.checkBoxPreserve.TabIndex = 0;
            this.checkBoxPreserve.Text = "Preserve modification details";
            this.checkBoxPreserve.UseVisualStyleBackColor = true;
            // 
            // showLocationsCheckbox
            // 
            this.showLocationsCheckbox.AutoSize = true;
            this.showLocationsCheckbox.Location = new System.Drawing.Point(13, 24);
            this.showLocationsCheckbox.Name = "showLocationsCheckbox";
            this.showLocationsCheckbox.Size = new System.Drawing.Size(141, 17);
            this.showLocationsCheckbox.TabIndex = 2;
            this.showLocationsCheckbox.Text = "Show Location ID Fields";
            this.showLocationsCheckbox.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.textBoxPort);
            this.groupBox2.Controls.Add(this.buttonResetPort);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(3, 77);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(260, 68);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Viewer";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(50, 13);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(204, 20);
            this.textBoxPort.TabIndex = 1;
            this.textBoxPort.TextChanged += new System.EventHandler(this.textBoxPort_TextChanged);
            this.textBoxPort.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPort_Validating);
            // 
            // buttonResetPort
            // 
            this.buttonResetPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonResetPort.Location = new System.Drawing.Point(179, 39);
            this.buttonResetPort.Name = "buttonResetPort";
            this.buttonResetPort.Size = new System.Drawing.Size(75, 23);
            this.buttonResetPort.TabIndex = 2;
            this.buttonResetPort.Text = "Reset";
            this.buttonResetPort.UseVisualStyleBackColor = true;
            this.buttonResetPort.Click += new System.EventHandler(this.buttonResetPort_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Port:";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.groupBox1);
            this.flowLayoutPanel1.Controls.Add(this.groupBox2);
            this.flowLayoutPanel1.Controls.Add(this.groupBoxTable);
            this.flowLayoutPanel1.Controls.Add(this.groupBoxQuery);
            this.flowLayoutPanel1.Controls.Add(this.groupBoxAdminOptions);
            this.flowLayoutPanel1.Controls.Add(this.groupBoxMSIX);
            this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(266, 489);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // groupBoxMSIX
            // 
            this.groupBoxMSIX.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxMSIX.AutoSize = true;
            this.groupBoxMSIX.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxMSIX.Controls.Add(this.showLocationsCheckbox);
            this.groupBoxMSIX.Location = new System.Drawing.Point(3, 392);
            this.groupBoxMSIX.Name = "groupBoxMSIX";
            this.groupBoxMSIX.Size = new System.Drawing.Size(260, 60);
            this.groupBoxMSIX.TabIndex = 6;
            this.groupBoxMSIX.TabStop = false;
            this.groupBoxMSIX.Text = "M-SIX Options";
            this.groupBoxMSIX.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.buttonApply, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(112, 458);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(151, 28);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // FormAdvanced
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(266, 489);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAdvanced";
            this.ShowInTaskbar = false;
            this.Text = "VEO Excel - Advanced Settings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxQuery.ResumeLayout(false);
            this.groupBoxQuery.PerformLayout();
            this.groupBoxTable.ResumeLayout(false);
            this.groupBoxTable.PerformLayout();
            this.groupBoxAdminOptions.ResumeLayout(false);
            this.groupBoxAdminOptions.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.groupBoxMSIX.ResumeLayout(false);
            this.groupBoxMSIX.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.TextBox textBoxUrl;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBoxQuery;
        private System.Windows.Forms.Button buttonEditQuery;
        private System.Windows.Forms.Button buttonDeleteQuery;
        private System.Windows.Forms.ComboBox comboBoxQuery;
        private System.Windows.Forms.ComboBox comboBoxTable;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxTable;
        private System.Windows.Forms.Button buttonShowSchema;
        private System.Windows.Forms.Button buttonExportSchema;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonExportQuery;
        private System.Windows.Forms.GroupBox groupBoxAdminOptions;
        private System.Windows.Forms.CheckBox checkBoxReadOnly;
        private System.Windows.Forms.CheckBox checkBoxPreserve;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBoxPort;
        private System.Windows.Forms.Button buttonResetPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox showLocationsCheckbox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBoxMSIX;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private bool _validationErrorWarned = false;
    }
}
