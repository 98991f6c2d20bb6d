namespace ExcelVEOAddIn
{
    partial class TaskPaneControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskPaneControl));
            this.textBoxOut = new System.Windows.Forms.TextBox();
            this.labelLogo = new System.Windows.Forms.Label();
            this.button_SelectVeoObjects = new System.Windows.Forms.Button();
            this.checkBox_AutoSelectVeoObjects = new System.Windows.Forms.CheckBox();
            this.label_ActiveProjectLabel = new System.Windows.Forms.Label();
            this.label_ActiveProject = new System.Windows.Forms.Label();
            this.checkBox_AutoFrameVeoObjects = new System.Windows.Forms.CheckBox();
            this.btnAuditLAX = new System.Windows.Forms.Button();
            this.btnGetObjectId = new System.Windows.Forms.Button();
            this.btnGetObjectTags = new System.Windows.Forms.Button();
            this.btnSelectTag = new System.Windows.Forms.Button();
            this.btnTagSelected = new System.Windows.Forms.Button();
            this.btnBatchAutoTag = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxOut
            // 
            this.textBoxOut.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxOut.Location = new System.Drawing.Point(11, 52);
            this.textBoxOut.Multiline = true;
            this.textBoxOut.Name = "textBoxOut";
            this.textBoxOut.Size = new System.Drawing.Size(156, 70);
            this.textBoxOut.TabIndex = 0;
            // 
            // labelLogo
            // 
            this.labelLogo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelLogo.Image = ((System.Drawing.Image)(resources.GetObject("labelLogo.Image")));
            this.labelLogo.Location = new System.Drawing.Point(0, 625);
            this.labelLogo.MinimumSize = new System.Drawing.Size(140, 40);
            this.labelLogo.Name = "labelLogo";
            this.labelLogo.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.labelLogo.Size = new System.Drawing.Size(178, 75);
            this.labelLogo.TabIndex = 5;
            // 
            // button_SelectVeoObjects
            // 
            this.button_SelectVeoObjects.Enabled = false;
            this.button_SelectVeoObjects.Location = new System.Drawing.Point(11, 147);
            this.button_SelectVeoObjects.Name = "button_SelectVeoObjects";
            this.button_SelectVeoObjects.Size = new System.Drawing.Size(146, 23);
            this.button_SelectVeoObjects.TabIndex = 6;
            this.button_SelectVeoObjects.Text = "Select VEO objects";
            this.button_SelectVeoObjects.UseVisualStyleBackColor = true;
            this.button_SelectVeoObjects.Click += new System.EventHandler(this.button_SelectVeoObjects_Click);
            // 
            // checkBox_AutoSelectVeoObjects
            // 
            this.checkBox_AutoSelectVeoObjects.AutoSize = true;
            this.checkBox_AutoSelectVeoObjects.Location = new System.Drawing.Point(13, 172);
            this.checkBox_AutoSelectVeoObjects.Name = "checkBox_AutoSelectVeoObjects";
            this.checkBox_AutoSelectVeoObjects.Size = new System.Drawing.Size(79, 17);
            this.checkBox_AutoSelectVeoObjects.TabIndex = 7;
            this.checkBox_AutoSelectVeoObjects.Text = "Auto select";
            this.checkBox_AutoSelectVeoObjects.UseVisualStyleBackColor = true;
            this.checkBox_AutoSelectVeoObjects.CheckedChanged += new System.EventHandler(this.checkBox_AutoSelectVeoObjects_CheckedChanged);
            // 
            // label_ActiveProjectLabel
            // 
            this.label_ActiveProjectLabel.AutoSize = true;
            this.label_ActiveProjectLabel.Location = new System.Drawing.Point(8, 9);
            this.label_ActiveProjectLabel.Name = "label_ActiveProjectLabel";
            this.label_ActiveProjectLabel.Size = new System.Drawing.Size(76, 13);
            this.label_ActiveProjectLabel.TabIndex = 11;
            this.label_ActiveProjectLabel.Text = "Active Project:";
            // 
            // label_ActiveProject
            // 
            this.label_ActiveProject.AutoSize = true;
            this.label_ActiveProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ActiveProject.Location = new System.Drawing.Point(8, 27);
            this.label_ActiveProject.Name = "label_ActiveProject";
            this.label_ActiveProject.Size = new System.Drawing.Size(49, 13);
            this.label_ActiveProject.TabIndex = 12;
            this.label_ActiveProject.Text = "<none>";
            // 
            // checkBox_AutoFrameVeoObjects
            // 
            this.checkBox_AutoFrameVeoObjects.AutoSize = true;
            this.checkBox_AutoFrameVeoObjects.Location = new System.Drawing.Point(13, 188);
            this.checkBox_AutoFrameVeoObjects.Name = "checkBox_AutoFrameVeoObjects";
            this.checkBox_AutoFrameVeoObjects.Size = new System.Drawing.Size(77, 17);
            this.checkBox_AutoFrameVeoObjects.TabIndex = 16;
            this.checkBox_AutoFrameVeoObjects.Text = "Auto frame";
            this.checkBox_AutoFrameVeoObjects.UseVisualStyleBackColor = true;
            this.checkBox_AutoFrameVeoObjects.CheckedChanged += new System.EventHandler(this.checkBox_AutoFrameVeoObjects_CheckedChanged);
            // 
            // btnAuditLAX
            // 
            this.btnAuditLAX.Location = new System.Drawing.Point(11, 448);
            this.btnAuditLAX.Name = "btnAuditLAX";
            this.btnAuditLAX.Size = new System.Drawing.Size(145, 23);
            this.btnAuditLAX.TabIndex = 17;
            this.btnAuditLAX.Text = "Audit Unique IDs";
            this.btnAuditLAX.UseVisualStyleBackColor = true;
            this.btnAuditLAX.Click += new System.EventHandler(this.btnAuditLAX_Click);
            // 
            // btnGetObjectId
            // 
            this.btnGetObjectId.Location = new System.Drawing.Point(13, 315);
            this.btnGetObjectId.Name = "btnGetObjectId";
            this.btnGetObjectId.Size = new System.Drawing.Size(143, 23);
            this.btnGetObjectId.TabIndex = 18;
            this.btnGetObjectId.Text = "Get Object Id";
            this.btnGetObjectId.UseVisualStyleBackColor = true;
            this.btnGetObjectId.Click += new System.EventHandler(this.btnGetObjectId_Click);
            // 
            // btnGetObjectTags
            // 
            this.btnGetObjectTags.Location = new System.Drawing.Point(13, 344);
            this.btnGetObjectTags.Name = "btnGetObjectTags";
            this.btnGetObjectTags.Size = new System.Drawing.Size(143, 23);
            this.btnGetObjectTags.TabIndex = 19;
            this.btnGetObjectTags.Text = "Get Object Tags";
            this.btnGetObjectTags.UseVisualStyleBackColor = true;
            this.btnGetObjectTags.Click += new System.EventHandler(this.btnGetObjectTags_Click);
            // 
            // btnSelectTag
            // 
            this.btnSelectTag.Location = new System.Drawing.Point(11, 224);
            this.btnSelectTag.Name = "btnSelectTag";
            this.btnSelectTag.Size = new System.Drawing.Size(146, 23);
            this.btnSelectTag.TabIndex = 20;
            this.btnSelectTag.Text = "Select Tag";
            this.btnSelectTag.UseVisualStyleBackColor = true;
            this.btnSelectTag.Click += new System.EventHandler(this.btnSelectTag_Click);
            // 
            // btnTagSelected
            // 
            this.btnTagSelected.Location = new System.Drawing.Point(11, 253);
            this.btnTagSelected.Name = "btnTagSelected";
            this.btnTagSelected.Size = new System.Drawing.Size(146, 23);
            this.btnTagSelected.TabIndex = 21;
            this.btnTagSelected.Text = "Tag Selected";
            this.btnTagSelected.UseVisualStyleBackColor = true;
            this.btnTagSelected.Click += new System.EventHandler(this.btnTagSelected_Click);
            // 
            // btnBatchAutoTag
            // 
            this.btnBatchAutoTag.Location = new System.Drawing.Point(11, 283);
            this.btnBatchAutoTag.Name = "btnBatchAutoTag";
            this.btnBatchAutoTag.Size = new System.Drawing.Size(146, 23);
            this.btnBatchAutoTag.TabIndex = 22;
            this.btnBatchAutoTag.Text = "Batch Auto Tag";
            this.btnBatchAutoTag.UseVisualStyleBackColor = true;
            this.btnBatchAutoTag.Click += new System.EventHandler(this.btnBatchAutoTag_Click);
            // 
            // TaskPaneControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnBatchAutoTag);
            this.Controls.Add(this.btnTagSelected);
            this.Controls.Add(this.btnSelectTag);
            this.Controls.Add(this.btnGetObjectTags);
            this.Controls.Add(this.btnGetObjectId);
            this.Controls.Add(this.btnAuditLAX);
            this.Controls.Add(this.checkBox_AutoFrameVeoObjects);
            this.Controls.Add(this.label_ActiveProject);
            this.Controls.Add(this.label_ActiveProjectLabel);
            this.Controls.Add(this.checkBox_AutoSelectVeoObjects);
            this.Controls.Add(this.button_SelectVeoObjects);
            this.Controls.Add(this.labelLogo);
            this.Controls.Add(this.textBoxOut);
            this.Name = "TaskPaneControl";
            this.Size = new System.Drawing.Size(178, 700);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxOut;
        private System.Windows.Forms.Label labelLogo;
        internal System.Windows.Forms.Button button_SelectVeoObjects;
        internal System.Windows.Forms.CheckBox checkBox_AutoSelectVeoObjects;
        private System.Windows.Forms.Label label_ActiveProjectLabel;
        internal System.Windows.Forms.Label label_ActiveProject;
        internal System.Windows.Forms.CheckBox checkBox_AutoFrameVeoObjects;
        private System.Windows.Forms.Button btnAuditLAX;
        private System.Windows.Forms.Button btnGetObjectId;
        private System.Windows.Forms.Button btnGetObjectTags;
        private System.Windows.Forms.Button btnSelectTag;
        private System.Windows.Forms.Button btnTagSelected;
        private System.Windows.Forms.Button btnBatchAutoTag;
    }
}
