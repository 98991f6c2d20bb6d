namespace ExcelVEOAddIn
{
    partial class ManageTaskPaneRibbon : Microsoft.Office.Tools.Ribbon.OfficeRibbon
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ManageTaskPaneRibbon()
        {
            InitializeComponent();
        }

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
            this.tabVEO = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupServer = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.buttonConnect = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.dropDownProjects = new Microsoft.Office.Tools.Ribbon.RibbonDropDown();
            this.buttonDisconnect = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.menuAdminOptions = new Microsoft.Office.Tools.Ribbon.RibbonMenu();
            this.groupTables = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.menuQueryTable = new Microsoft.Office.Tools.Ribbon.RibbonMenu();
            this.menuSavedQueries = new Microsoft.Office.Tools.Ribbon.RibbonMenu();
            this.buttonSaveQuery = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.menuCreateTable = new Microsoft.Office.Tools.Ribbon.RibbonMenu();
            this.buttonDeleteTable = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonConfigureTable = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.groupChanges = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.buttonSave = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonDiscard = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonUpdate = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.groupViewer = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.checkBoxAutoSelect = new Microsoft.Office.Tools.Ribbon.RibbonCheckBox();
            this.checkBoxAutoFrame = new Microsoft.Office.Tools.Ribbon.RibbonCheckBox();
            this.checkBoxWarnOnAutoTag = new Microsoft.Office.Tools.Ribbon.RibbonCheckBox();
            this.tabReports = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupInspectionReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.groupIssueReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.groupChecklistReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.groupReportOptions = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.dropDownReportDateMode = new Microsoft.Office.Tools.Ribbon.RibbonDropDown();
            this.labelReportsInfo1 = new Microsoft.Office.Tools.Ribbon.RibbonLabel();
            this.labelReportsInfo2 = new Microsoft.Office.Tools.Ribbon.RibbonLabel();
            this.tabIntelCx = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupCx = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.buttonChecklistTemplateTool = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonImportChecklists = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnFixCxItemPhaseDrift = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnItemDeleter = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonShowSpatialHierarchyEditor = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.tabPulse = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupPulse = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            //
            // tabVEO
            //
            this.tabVEO.Label = "VEO";
            this.tabVEO.Name = "tabVEO";
            this.tabVEO.Groups.Add(this.groupServer);
            this.tabVEO.Groups.Add(this.groupTables);
            this.tabVEO.Groups.Add(this.groupChanges);
            this.tabVEO.Groups.Add(this.groupViewer);
            //
            // groupServer
            //
            this.groupServer.Label = "Server";
            this.groupServer.Name = "groupServer";
            this.groupServer.Items.Add(this.buttonConnect);
            this.groupServer.Items.Add(this.dropDownProjects);
            this.groupServer.Items.Add(this.buttonDisconnect);
            this.groupServer.Items.Add(this.menuAdminOptions);
            this.buttonConnect.Label = "Log In";
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonConnect_Click);
            this.dropDownProjects.Label = "Project";
            this.dropDownProjects.Name = "dropDownProjects";
            this.dropDownProjects.SelectionChanged += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.dropDownProjects_SelectionChanged);
            this.buttonDisconnect.Label = "Log Out";
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonDisconnect_Click);
            this.menuAdminOptions.Label = "Admin Options";
            this.menuAdminOptions.Name = "menuAdminOptions";
            //
            // groupTables
            //
            this.groupTables.Label = "Tables";
            this.groupTables.Name = "groupTables";
            this.groupTables.Items.Add(this.menuQueryTable);
            this.groupTables.Items.Add(this.menuSavedQueries);
            this.groupTables.Items.Add(this.buttonSaveQuery);
            this.groupTables.Items.Add(this.menuCreateTable);
            this.groupTables.Items.Add(this.buttonDeleteTable);
            this.groupTables.Items.Add(this.buttonConfigureTable);
            this.menuQueryTable.Label = "Query Table";
            this.menuQueryTable.Name = "menuQueryTable";
            this.menuSavedQueries.Label = "Saved Queries";
            this.menuSavedQueries.Name = "menuSavedQueries";
            this.buttonSaveQuery.Label = "Save Query";
            this.buttonSaveQuery.Name = "buttonSaveQuery";
            this.buttonSaveQuery.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSaveQuery_Click);
            this.menuCreateTable.Label = "Create Table";
            this.menuCreateTable.Name = "menuCreateTable";
            this.buttonDeleteTable.Label = "Delete Table";
            this.buttonDeleteTable.Name = "buttonDeleteTable";
            this.buttonDeleteTable.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonDeleteTable_Click);
            this.buttonConfigureTable.Label = "Configure Table";
            this.buttonConfigureTable.Name = "buttonConfigureTable";
            this.buttonConfigureTable.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonConfigureTable_Click);
            //
            // groupChanges
            //
            this.groupChanges.Label = "Changes";
            this.groupChanges.Name = "groupChanges";
            this.groupChanges.Items.Add(this.buttonSave);
            this.groupChanges.Items.Add(this.buttonDiscard);
            this.groupChanges.Items.Add(this.buttonUpdate);
            this.buttonSave.Label = "Save";
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Enabled = false;
            this.buttonSave.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSave_Click);
            this.buttonDiscard.Label = "Discard";
            this.buttonDiscard.Name = "buttonDiscard";
            this.buttonDiscard.Enabled = false;
            this.buttonDiscard.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonDiscard_Click);
            this.buttonUpdate.Label = "Update";
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonUpdate_Click);
            //
            // groupViewer
            //
            this.groupViewer.Label = "Viewer";
            this.groupViewer.Name = "groupViewer";
            this.groupViewer.Items.Add(this.checkBoxAutoSelect);
            this.groupViewer.Items.Add(this.checkBoxAutoFrame);
            this.groupViewer.Items.Add(this.checkBoxWarnOnAutoTag);
            this.checkBoxAutoSelect.Label = "Auto Select";
            this.checkBoxAutoSelect.Name = "checkBoxAutoSelect";
            this.checkBoxAutoSelect.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.checkBoxAutoSelect_Click);
            this.checkBoxAutoFrame.Label = "Auto Frame";
            this.checkBoxAutoFrame.Name = "checkBoxAutoFrame";
            this.checkBoxAutoFrame.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.checkBoxAutoFrame_Click);
            this.checkBoxWarnOnAutoTag.Label = "Warn on Auto Tag";
            this.checkBoxWarnOnAutoTag.Name = "checkBoxWarnOnAutoTag";
            this.checkBoxWarnOnAutoTag.Checked = true;
            this.checkBoxWarnOnAutoTag.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.checkBoxWarnOnAutoTag_Click);
            //
            // tabReports
            //
            this.tabReports.Label = "Reports";
            this.tabReports.Name = "tabReports";
            this.tabReports.Groups.Add(this.groupInspectionReports);
            this.tabReports.Groups.Add(this.groupIssueReports);
            this.tabReports.Groups.Add(this.groupChecklistReports);
            this.tabReports.Groups.Add(this.groupReportOptions);
            this.groupInspectionReports.Label = "Inspections";
            this.groupInspectionReports.Name = "groupInspectionReports";
            this.groupIssueReports.Label = "Issues";
            this.groupIssueReports.Name = "groupIssueReports";
            this.groupChecklistReports.Label = "Checklists";
            this.groupChecklistReports.Name = "groupChecklistReports";
            this.groupReportOptions.Label = "Options";
            this.groupReportOptions.Name = "groupReportOptions";
            this.groupReportOptions.Items.Add(this.dropDownReportDateMode);
            this.groupReportOptions.Items.Add(this.labelReportsInfo1);
            this.groupReportOptions.Items.Add(this.labelReportsInfo2);
            this.dropDownReportDateMode.Label = "Date Range";
            this.dropDownReportDateMode.Name = "dropDownReportDateMode";
            this.labelReportsInfo1.Label = " ";
            this.labelReportsInfo1.Name = "labelReportsInfo1";
            this.labelReportsInfo2.Label = " ";
            this.labelReportsInfo2.Name = "labelReportsInfo2";
            //
            // tabIntelCx
            //
            this.tabIntelCx.Label = "Intel Cx";
            this.tabIntelCx.Name = "tabIntelCx";
            this.tabIntelCx.Groups.Add(this.groupCx);
            this.groupCx.Label = "Commissioning";
            this.groupCx.Name = "groupCx";
            this.groupCx.Items.Add(this.buttonChecklistTemplateTool);
            this.groupCx.Items.Add(this.buttonImportChecklists);
            this.groupCx.Items.Add(this.btnFixCxItemPhaseDrift);
            this.groupCx.Items.Add(this.btnItemDeleter);
            this.groupCx.Items.Add(this.buttonShowSpatialHierarchyEditor);
            this.buttonChecklistTemplateTool.Label = "Checklist Template Tool";
            this.buttonChecklistTemplateTool.Name = "buttonChecklistTemplateTool";
            this.buttonImportChecklists.Label = "Import Checklists";
            this.buttonImportChecklists.Name = "buttonImportChecklists";
            this.buttonImportChecklists.Enabled = false;
            this.btnFixCxItemPhaseDrift.Label = "Fix Metadata Drift";
            this.btnFixCxItemPhaseDrift.Name = "btnFixCxItemPhaseDrift";
            this.btnItemDeleter.Label = "Item Deleter";
            this.btnItemDeleter.Name = "btnItemDeleter";
            this.buttonShowSpatialHierarchyEditor.Label = "Spatial Hierarchy";
            this.buttonShowSpatialHierarchyEditor.Name = "buttonShowSpatialHierarchyEditor";
            //
            // tabPulse
            //
            this.tabPulse.Label = "Pulse";
            this.tabPulse.Name = "tabPulse";
            this.tabPulse.Groups.Add(this.groupPulse);
            this.groupPulse.Label = "Sensors";
            this.groupPulse.Name = "groupPulse";
            //
            // ManageTaskPaneRibbon
            //
            this.Name = "ManageTaskPaneRibbon";
            this.Tabs.Add(this.tabVEO);
            this.Tabs.Add(this.tabReports);
            this.Tabs.Add(this.tabIntelCx);
            this.Tabs.Add(this.tabPulse);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabVEO;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupServer;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonDropDown dropDownProjects;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonDisconnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuAdminOptions;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupTables;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuQueryTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuSavedQueries;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSaveQuery;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuCreateTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonDeleteTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonConfigureTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupChanges;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonDiscard;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonUpdate;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupViewer;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox checkBoxAutoSelect;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox checkBoxAutoFrame;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox checkBoxWarnOnAutoTag;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupInspectionReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupIssueReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupChecklistReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupReportOptions;
        internal Microsoft.Office.Tools.Ribbon.RibbonDropDown dropDownReportDateMode;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel labelReportsInfo1;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel labelReportsInfo2;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabIntelCx;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupCx;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonChecklistTemplateTool;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonImportChecklists;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFixCxItemPhaseDrift;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnItemDeleter;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonShowSpatialHierarchyEditor;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabPulse;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupPulse;
    }
}
