namespace ExcelVEOEngine
{
    partial class SchemaDialogControl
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
            this.comboBoxDependency = new System.Windows.Forms.ComboBox();
            this.comboBoxStorageType = new System.Windows.Forms.ComboBox();
            this.buttonMinus = new System.Windows.Forms.Button();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.checkBoxTag = new System.Windows.Forms.CheckBox();
            this.checkBoxIdentifier = new System.Windows.Forms.CheckBox();
            this.labelHierarchy = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // comboBoxDependency
            // 
            this.comboBoxDependency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDependency.FormattingEnabled = true;
            this.comboBoxDependency.Location = new System.Drawing.Point(392, 9);
            this.comboBoxDependency.Name = "comboBoxDependency";
            this.comboBoxDependency.Size = new System.Drawing.Size(195, 21);
            this.comboBoxDependency.TabIndex = 15;
            this.comboBoxDependency.SelectedIndexChanged += new System.EventHandler(this.comboBoxDependency_SelectedIndexChanged);
            // 
            // comboBoxStorageType
            // 
            this.comboBoxStorageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStorageType.FormattingEnabled = true;
            this.comboBoxStorageType.Items.AddRange(new object[] {
            "String",
            "Short String",
            "Integer",
            "TimeStamp",
            "GUID",
            "Unsigned Integer",
            "Long Integer",
            "Float",
            "Double"});
            this.comboBoxStorageType.Location = new System.Drawing.Point(179, 9);
            this.comboBoxStorageType.Name = "comboBoxStorageType";
            this.comboBoxStorageType.Size = new System.Drawing.Size(100, 21);
            this.comboBoxStorageType.TabIndex = 11;
            this.comboBoxStorageType.SelectedIndexChanged += new System.EventHandler(this.comboBoxStorageType_SelectedIndexChanged);
            // 
            // buttonMinus
            // 
            this.buttonMinus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.buttonMinus.Location = new System.Drawing.Point(596, 9);
            this.buttonMinus.Name = "buttonMinus";
            this.buttonMinus.Size = new System.Drawing.Size(82, 21);
            this.buttonMinus.TabIndex = 17;
            this.buttonMinus.Text = "Remove Row";
            this.buttonMinus.UseVisualStyleBackColor = true;
            this.buttonMinus.Click += new System.EventHandler(this.buttonMinus_Click);
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(10, 10);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(150, 20);
            this.textBoxName.TabIndex = 10;
            this.textBoxName.LostFocus += new System.EventHandler(this.textBoxName_LostFocus);
            // 
            // checkBoxTag
            // 
            this.checkBoxTag.AutoSize = true;
            this.checkBoxTag.Location = new System.Drawing.Point(308, 12);
            this.checkBoxTag.Name = "checkBoxTag";
            this.checkBoxTag.Size = new System.Drawing.Size(15, 14);
            this.checkBoxTag.TabIndex = 12;
            this.checkBoxTag.UseVisualStyleBackColor = true;
            this.checkBoxTag.CheckedChanged += new System.EventHandler(this.checkBoxTag_CheckedChanged);
            // 
            // checkBoxIdentifier
            // 
            this.checkBoxIdentifier.AutoSize = true;
            this.checkBoxIdentifier.Location = new System.Drawing.Point(351, 12);
            this.checkBoxIdentifier.Name = "checkBoxIdentifier";
            this.checkBoxIdentifier.Size = new System.Drawing.Size(15, 14);
            this.checkBoxIdentifier.TabIndex = 14;
            this.checkBoxIdentifier.UseVisualStyleBackColor = true;
            this.checkBoxIdentifier.CheckedChanged += new System.EventHandler(this.checkBoxIdentifier_CheckedChanged);
            // 
            // labelHierarchy
            // 
            this.labelHierarchy.Location = new System.Drawing.Point(11, 11);
            this.labelHierarchy.Name = "labelHierarchy";
            this.labelHierarchy.Size = new System.Drawing.Size(590, 18);
            this.labelHierarchy.TabIndex = 18;
            this.labelHierarchy.Text = "label1";
            this.labelHierarchy.Visible = false;
            // 
            // SchemaDialogControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxIdentifier);
            this.Controls.Add(this.checkBoxTag);
            this.Controls.Add(this.buttonMinus);
            this.Controls.Add(this.comboBoxDependency);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.comboBoxStorageType);
            this.Controls.Add(this.labelHierarchy);
            this.Name = "SchemaDialogControl";
            this.Size = new System.Drawing.Size(688, 40);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxStorageType;
        private System.Windows.Forms.Button buttonMinus;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.CheckBox checkBoxTag;
        private System.Windows.Forms.CheckBox checkBoxIdentifier;
        internal System.Windows.Forms.ComboBox comboBoxDependency;
        private System.Windows.Forms.Label labelHierarchy;
    }
}
