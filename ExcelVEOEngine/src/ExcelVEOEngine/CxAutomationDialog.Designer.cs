namespace ExcelVEOEngine
{
    partial class CxAutomationDialog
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

        private void InitializeComponent()
        {
            this.comboBoxTemplate = new System.Windows.Forms.ComboBox();
            this.groupBoxTemplate = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxCategory = new System.Windows.Forms.GroupBox();
            this.comboBoxCat = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxParentCat = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBoxQuestion = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.comboBoxResolution = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.comboBoxInputRange = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBoxQuestionType = new System.Windows.Forms.ComboBox();
            this.comboBoxQuestion = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBoxTemplate.SuspendLayout();
            this.groupBoxCategory.SuspendLayout();
            this.groupBoxQuestion.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxTemplate
            // 
            this.comboBoxTemplate.FormattingEnabled = true;
            this.comboBoxTemplate.Location = new System.Drawing.Point(154, 19);
            this.comboBoxTemplate.Name = "comboBoxTemplate";
            this.comboBoxTemplate.Size = new System.Drawing.Size(160, 21);
            this.comboBoxTemplate.TabIndex = 0;
            this.comboBoxTemplate.SelectedIndexChanged += new System.EventHandler(this.comboBoxTemplate_SelectedIndexChanged);
            // 
            // groupBoxTemplate
            // 
            this.groupBoxTemplate.Controls.Add(this.label1);
            this.groupBoxTemplate.Controls.Add(this.comboBoxTemplate);
            this.groupBoxTemplate.Location = new System.Drawing.Point(12, 12);
            this.groupBoxTemplate.Name = "groupBoxTemplate";
            this.groupBoxTemplate.Size = new System.Drawing.Size(320, 46);
            this.groupBoxTemplate.TabIndex = 1;
            this.groupBoxTemplate.TabStop = false;
            this.groupBoxTemplate.Text = "Checklist Template";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Choose Template";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(176, 280);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(257, 280);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBoxCategory
            // 
            this.groupBoxCategory.Controls.Add(this.comboBoxCat);
            this.groupBoxCategory.Controls.Add(this.label3);
            this.groupBoxCategory.Controls.Add(this.comboBoxParentCat);
            this.groupBoxCategory.Controls.Add(this.label2);
            this.groupBoxCategory.Location = new System.Drawing.Point(12, 65);
            this.groupBoxCategory.Name = "groupBoxCategory";
            this.groupBoxCategory.Size = new System.Drawing.Size(320, 74);
            this.groupBoxCategory.TabIndex = 4;
            this.groupBoxCategory.TabStop = false;
            this.groupBoxCategory.Text = "Checklist Question Category";
            // 
            // comboBoxCat
            // 
            this.comboBoxCat.Enabled = false;
            this.comboBoxCat.FormattingEnabled = true;
            this.comboBoxCat.Location = new System.Drawing.Point(154, 46);
            this.comboBoxCat.Name = "comboBoxCat";
            this.comboBoxCat.Size = new System.Drawing.Size(160, 21);
            this.comboBoxCat.TabIndex = 3;
            this.comboBoxCat.SelectedIndexChanged += new System.EventHandler(this.comboBoxCat_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Choose Category";
            // 
            // comboBoxParentCat
            // 
            this.comboBoxParentCat.Enabled = false;
            this.comboBoxParentCat.FormattingEnabled = true;
            this.comboBoxParentCat.Location = new System.Drawing.Point(154, 19);
            this.comboBoxParentCat.Name = "comboBoxParentCat";
            this.comboBoxParentCat.Size = new System.Drawing.Size(160, 21);
            this.comboBoxParentCat.TabIndex = 1;
            this.comboBoxParentCat.SelectedIndexChanged += new System.EventHandler(this.comboBoxParentCat_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(122, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Choose Parent Category";
            // 
            // groupBoxQuestion
            // 
            this.groupBoxQuestion.Controls.Add(this.label7);
            this.groupBoxQuestion.Controls.Add(this.comboBoxResolution);
            this.groupBoxQuestion.Controls.Add(this.label6);
            this.groupBoxQuestion.Controls.Add(this.comboBoxInputRange);
            this.groupBoxQuestion.Controls.Add(this.label5);
            this.groupBoxQuestion.Controls.Add(this.comboBoxQuestionType);
            this.groupBoxQuestion.Controls.Add(this.comboBoxQuestion);
            this.groupBoxQuestion.Controls.Add(this.label4);
            this.groupBoxQuestion.Location = new System.Drawing.Point(13, 146);
            this.groupBoxQuestion.Name = "groupBoxQuestion";
            this.groupBoxQuestion.Size = new System.Drawing.Size(319, 127);
            this.groupBoxQuestion.TabIndex = 5;
            this.groupBoxQuestion.TabStop = false;
            this.groupBoxQuestion.Text = "Checklist Question";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 104);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(131, 13);
            this.label7.TabIndex = 7;
            this.label7.Text = "Choose Resolution Criteria";
            // 
            // comboBoxResolution
            // 
            this.comboBoxResolution.Enabled = false;
            this.comboBoxResolution.FormattingEnabled = true;
            this.comboBoxResolution.Location = new System.Drawing.Point(153, 100);
            this.comboBoxResolution.Name = "comboBoxResolution";
            this.comboBoxResolution.Size = new System.Drawing.Size(160, 21);
            this.comboBoxResolution.TabIndex = 6;
            this.comboBoxResolution.SelectedIndexChanged += new System.EventHandler(this.comboBoxResolution_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 76);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(105, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Choose Input Range";
            // 
            // comboBoxInputRange
            // 
            this.comboBoxInputRange.Enabled = false;
            this.comboBoxInputRange.FormattingEnabled = true;
            this.comboBoxInputRange.Location = new System.Drawing.Point(153, 73);
            this.comboBoxInputRange.Name = "comboBoxInputRange";
            this.comboBoxInputRange.Size = new System.Drawing.Size(160, 21);
            this.comboBoxInputRange.TabIndex = 4;
            this.comboBoxInputRange.SelectedIndexChanged += new System.EventHandler(this.comboBoxInputRange_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(115, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "Choose Question Type";
            // 
            // comboBoxQuestionType
            // 
            this.comboBoxQuestionType.Enabled = false;
            this.comboBoxQuestionType.FormattingEnabled = true;
            this.comboBoxQuestionType.Location = new System.Drawing.Point(153, 46);
            this.comboBoxQuestionType.Name = "comboBoxQuestionType";
            this.comboBoxQuestionType.Size = new System.Drawing.Size(160, 21);
            this.comboBoxQuestionType.TabIndex = 2;
            this.comboBoxQuestionType.SelectedIndexChanged += new System.EventHandler(this.comboBoxQuestionType_SelectedIndexChanged);
            // 
            // comboBoxQuestion
            // 
            this.comboBoxQuestion.Enabled = false;
            this.comboBoxQuestion.FormattingEnabled = true;
            this.comboBoxQuestion.Location = new System.Drawing.Point(153, 19);
            this.comboBoxQuestion.Name = "comboBoxQuestion";
            this.comboBoxQuestion.Size = new System.Drawing.Size(160, 21);
            this.comboBoxQuestion.TabIndex = 1;
            this.comboBoxQuestion.SelectedIndexChanged += new System.EventHandler(this.comboBoxQuestion_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Choose Question Text";
            // 
            // CxAutomationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 315);
            this.Controls.Add(this.groupBoxQuestion);
            this.Controls.Add(this.groupBoxCategory);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBoxTemplate);
            this.Name = "CxAutomationDialog";
            this.Text = "Cx Automation";
            this.groupBoxTemplate.ResumeLayout(false);
            this.groupBoxTemplate.PerformLayout();
            this.groupBoxCategory.ResumeLayout(false);
            this.groupBoxCategory.PerformLayout();
            this.groupBoxQuestion.ResumeLayout(false);
            this.groupBoxQuestion.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox comboBoxTemplate;
        private System.Windows.Forms.GroupBox groupBoxTemplate;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxCategory;
        private System.Windows.Forms.ComboBox comboBoxCat;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxParentCat;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBoxQuestion;
        private System.Windows.Forms.ComboBox comboBoxQuestion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox comboBoxResolution;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboBoxInputRange;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBoxQuestionType;
    }
}
