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
            this.buttonAdvanced = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonDesignTable = new Microsoft.Office.Tools.Ribbon.RibbonButton();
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
            this.buttonSelectTag = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonTagSelected = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonBatchAutoTag = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonAuditIdentifiers = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonSetReportIdColumn = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonSetReportColorColumn = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonCreateVisualReport = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.toggleButtonViewerPane = new Microsoft.Office.Tools.Ribbon.RibbonToggleButton();
            this.tabReports = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupInspectionReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.groupIssueReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.groupChecklistReports = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.buttonInspectionStatsByGroup = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonInspectionStatsByGroupPie = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonIssueStatsByGroup = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonIssueStatsByGroupPie = new Microsoft.Office.Tools.Ribbon.RibbonButton();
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
            this.buttonCxStandardQueries = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonCreatePhaseSets = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonCreateWorkspacePickList = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonCreateWorkflowRules = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonSetCxItemDependencies = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonImportVPlanner = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonImportUploadFile = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonAutomapChecklists = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.toggleButtonCxPhaseSummary = new Microsoft.Office.Tools.Ribbon.RibbonToggleButton();
            this.toggleButtonCxDependencies = new Microsoft.Office.Tools.Ribbon.RibbonToggleButton();
            this.tabPulse = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.groupPulse = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.menuPulseDatabase = new Microsoft.Office.Tools.Ribbon.RibbonMenu();
            this.buttonPulseGarvorio = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseDemo = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.editBoxPulseQueryStart = new Microsoft.Office.Tools.Ribbon.RibbonEditBox();
            this.editBoxPulseQueryFinish = new Microsoft.Office.Tools.Ribbon.RibbonEditBox();
            this.buttonPulsePollingGroups = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseGroupSensors = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseAllSensors = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseSensorData = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseAddSensors = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseRemoveSensors = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseCopyReadCommand = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseTriggerAlarm = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.buttonPulseAlarmToNormal = new Microsoft.Office.Tools.Ribbon.RibbonButton();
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
            this.menuAdminOptions.Items.Add(this.buttonAdvanced);
            this.menuAdminOptions.Items.Add(this.buttonDesignTable);
            this.buttonAdvanced.Label = "Advanced...";
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.buttonAdvanced.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonAdvanced_Click);
            this.buttonDesignTable.Label = "Design Table from Sheet...";
            this.buttonDesignTable.Name = "buttonDesignTable";
            this.buttonDesignTable.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonDesignTable_Click);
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
            this.groupViewer.Items.Add(this.buttonSelectTag);
            this.groupViewer.Items.Add(this.buttonTagSelected);
            this.groupViewer.Items.Add(this.buttonBatchAutoTag);
            this.groupViewer.Items.Add(this.buttonAuditIdentifiers);
            this.groupViewer.Items.Add(this.buttonSetReportIdColumn);
            this.groupViewer.Items.Add(this.buttonSetReportColorColumn);
            this.groupViewer.Items.Add(this.buttonCreateVisualReport);
            this.groupViewer.Items.Add(this.toggleButtonViewerPane);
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
            this.buttonSelectTag.Label = "Select Tag";
            this.buttonSelectTag.Name = "buttonSelectTag";
            this.buttonSelectTag.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSelectTag_Click);
            this.buttonTagSelected.Label = "Tag Selected";
            this.buttonTagSelected.Name = "buttonTagSelected";
            this.buttonTagSelected.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonTagSelected_Click);
            this.buttonBatchAutoTag.Label = "Batch Auto Tag";
            this.buttonBatchAutoTag.Name = "buttonBatchAutoTag";
            this.buttonBatchAutoTag.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonBatchAutoTag_Click);
            this.buttonAuditIdentifiers.Label = "Audit Unique IDs";
            this.buttonAuditIdentifiers.Name = "buttonAuditIdentifiers";
            this.buttonAuditIdentifiers.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonAuditIdentifiers_Click);
            this.buttonSetReportIdColumn.Label = "Set ID Column";
            this.buttonSetReportIdColumn.Name = "buttonSetReportIdColumn";
            this.buttonSetReportIdColumn.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSetReportIdColumn_Click);
            this.buttonSetReportColorColumn.Label = "Set Color Column";
            this.buttonSetReportColorColumn.Name = "buttonSetReportColorColumn";
            this.buttonSetReportColorColumn.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSetReportColorColumn_Click);
            this.buttonCreateVisualReport.Label = "Create Visual Report";
            this.buttonCreateVisualReport.Name = "buttonCreateVisualReport";
            this.buttonCreateVisualReport.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonCreateVisualReport_Click);
            this.toggleButtonViewerPane.Label = "Viewer Pane";
            this.toggleButtonViewerPane.Name = "toggleButtonViewerPane";
            this.toggleButtonViewerPane.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.toggleButtonViewerPane_Click);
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
            this.groupInspectionReports.Items.Add(this.buttonInspectionStatsByGroup);
            this.groupInspectionReports.Items.Add(this.buttonInspectionStatsByGroupPie);
            this.buttonInspectionStatsByGroup.Label = "Stats by Group";
            this.buttonInspectionStatsByGroup.Name = "buttonInspectionStatsByGroup";
            this.buttonInspectionStatsByGroup.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonInspectionStatsByGroup_Click);
            this.buttonInspectionStatsByGroupPie.Label = "Stats by Group (Pie)";
            this.buttonInspectionStatsByGroupPie.Name = "buttonInspectionStatsByGroupPie";
            this.buttonInspectionStatsByGroupPie.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonInspectionStatsByGroupPie_Click);
            this.groupIssueReports.Label = "Issues";
            this.groupIssueReports.Name = "groupIssueReports";
            this.groupIssueReports.Items.Add(this.buttonIssueStatsByGroup);
            this.groupIssueReports.Items.Add(this.buttonIssueStatsByGroupPie);
            this.buttonIssueStatsByGroup.Label = "Stats by Group";
            this.buttonIssueStatsByGroup.Name = "buttonIssueStatsByGroup";
            this.buttonIssueStatsByGroup.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonIssueStatsByGroup_Click);
            this.buttonIssueStatsByGroupPie.Label = "Stats by Group (Pie)";
            this.buttonIssueStatsByGroupPie.Name = "buttonIssueStatsByGroupPie";
            this.buttonIssueStatsByGroupPie.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonIssueStatsByGroupPie_Click);
            this.groupChecklistReports.Label = "Checklists";
            this.groupChecklistReports.Name = "groupChecklistReports";
            this.groupReportOptions.Label = "Options";
            this.groupReportOptions.Name = "groupReportOptions";
            this.groupReportOptions.Items.Add(this.dropDownReportDateMode);
            this.groupReportOptions.Items.Add(this.labelReportsInfo1);
            this.groupReportOptions.Items.Add(this.labelReportsInfo2);
            this.dropDownReportDateMode.Label = "Date Range";
            this.dropDownReportDateMode.Name = "dropDownReportDateMode";
            this.dropDownReportDateMode.SelectionChanged += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.dropDownReportDateMode_SelectionChanged);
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
            this.groupCx.Items.Add(this.buttonCxStandardQueries);
            this.groupCx.Items.Add(this.buttonCreatePhaseSets);
            this.groupCx.Items.Add(this.buttonCreateWorkspacePickList);
            this.groupCx.Items.Add(this.buttonCreateWorkflowRules);
            this.groupCx.Items.Add(this.buttonSetCxItemDependencies);
            this.groupCx.Items.Add(this.buttonImportVPlanner);
            this.groupCx.Items.Add(this.buttonImportUploadFile);
            this.groupCx.Items.Add(this.buttonAutomapChecklists);
            this.groupCx.Items.Add(this.buttonChecklistTemplateTool);
            this.groupCx.Items.Add(this.buttonImportChecklists);
            this.groupCx.Items.Add(this.btnFixCxItemPhaseDrift);
            this.groupCx.Items.Add(this.btnItemDeleter);
            this.groupCx.Items.Add(this.buttonShowSpatialHierarchyEditor);
            this.groupCx.Items.Add(this.toggleButtonCxPhaseSummary);
            this.groupCx.Items.Add(this.toggleButtonCxDependencies);
            this.buttonCxStandardQueries.Label = "Standard Queries";
            this.buttonCxStandardQueries.Name = "buttonCxStandardQueries";
            this.buttonCxStandardQueries.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonCxStandardQueries_Click);
            this.buttonCreatePhaseSets.Label = "Create Phase Sets";
            this.buttonCreatePhaseSets.Name = "buttonCreatePhaseSets";
            this.buttonCreatePhaseSets.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonCreatePhaseSets_Click);
            this.buttonCreateWorkspacePickList.Label = "Workspace Pick List";
            this.buttonCreateWorkspacePickList.Name = "buttonCreateWorkspacePickList";
            this.buttonCreateWorkspacePickList.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonCreateWorkspacePickList_Click);
            this.buttonCreateWorkflowRules.Label = "Workflow Rules";
            this.buttonCreateWorkflowRules.Name = "buttonCreateWorkflowRules";
            this.buttonCreateWorkflowRules.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonCreateWorkflowRules_Click);
            this.buttonSetCxItemDependencies.Label = "Item Dependencies";
            this.buttonSetCxItemDependencies.Name = "buttonSetCxItemDependencies";
            this.buttonSetCxItemDependencies.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonSetCxItemDependencies_Click);
            this.buttonImportVPlanner.Label = "Import vPlanner";
            this.buttonImportVPlanner.Name = "buttonImportVPlanner";
            this.buttonImportVPlanner.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonImportVPlanner_Click);
            this.buttonImportUploadFile.Label = "Import Upload File";
            this.buttonImportUploadFile.Name = "buttonImportUploadFile";
            this.buttonImportUploadFile.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonImportUploadFile_Click);
            this.buttonAutomapChecklists.Label = "Automap Checklists";
            this.buttonAutomapChecklists.Name = "buttonAutomapChecklists";
            this.buttonAutomapChecklists.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonAutomapChecklists_Click);
            this.buttonChecklistTemplateTool.Label = "Checklist Template Tool";
            this.buttonChecklistTemplateTool.Name = "buttonChecklistTemplateTool";
            this.buttonChecklistTemplateTool.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonChecklistTemplateTool_Click);
            this.buttonImportChecklists.Label = "Import Checklists";
            this.buttonImportChecklists.Name = "buttonImportChecklists";
            this.buttonImportChecklists.Enabled = false;
            this.buttonImportChecklists.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonImportChecklists_Click);
            this.btnFixCxItemPhaseDrift.Label = "Fix Metadata Drift";
            this.btnFixCxItemPhaseDrift.Name = "btnFixCxItemPhaseDrift";
            this.btnFixCxItemPhaseDrift.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.btnFixCxItemPhaseDrift_Click);
            this.btnItemDeleter.Label = "Item Deleter";
            this.btnItemDeleter.Name = "btnItemDeleter";
            this.btnItemDeleter.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.btnItemDeleter_Click);
            this.buttonShowSpatialHierarchyEditor.Label = "Spatial Hierarchy";
            this.buttonShowSpatialHierarchyEditor.Name = "buttonShowSpatialHierarchyEditor";
            this.buttonShowSpatialHierarchyEditor.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonShowSpatialHierarchyEditor_Click);
            this.toggleButtonCxPhaseSummary.Label = "Phase Summary Pane";
            this.toggleButtonCxPhaseSummary.Name = "toggleButtonCxPhaseSummary";
            this.toggleButtonCxPhaseSummary.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.toggleButtonCxPhaseSummary_Click);
            this.toggleButtonCxDependencies.Label = "Dependencies Pane";
            this.toggleButtonCxDependencies.Name = "toggleButtonCxDependencies";
            this.toggleButtonCxDependencies.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.toggleButtonCxDependencies_Click);
            //
            // tabPulse
            //
            this.tabPulse.Label = "Pulse";
            this.tabPulse.Name = "tabPulse";
            this.tabPulse.Groups.Add(this.groupPulse);
            this.groupPulse.Label = "Sensors";
            this.groupPulse.Name = "groupPulse";
            this.groupPulse.Items.Add(this.menuPulseDatabase);
            this.groupPulse.Items.Add(this.editBoxPulseQueryStart);
            this.groupPulse.Items.Add(this.editBoxPulseQueryFinish);
            this.groupPulse.Items.Add(this.buttonPulsePollingGroups);
            this.groupPulse.Items.Add(this.buttonPulseGroupSensors);
            this.groupPulse.Items.Add(this.buttonPulseAllSensors);
            this.groupPulse.Items.Add(this.buttonPulseSensorData);
            this.groupPulse.Items.Add(this.buttonPulseAddSensors);
            this.groupPulse.Items.Add(this.buttonPulseRemoveSensors);
            this.groupPulse.Items.Add(this.buttonPulseCopyReadCommand);
            this.groupPulse.Items.Add(this.buttonPulseTriggerAlarm);
            this.groupPulse.Items.Add(this.buttonPulseAlarmToNormal);
            this.menuPulseDatabase.Items.Add(this.buttonPulseGarvorio);
            this.menuPulseDatabase.Items.Add(this.buttonPulseDemo);
            this.menuPulseDatabase.Label = "Database";
            this.menuPulseDatabase.Name = "menuPulseDatabase";
            this.buttonPulseGarvorio.Label = "Garvorio";
            this.buttonPulseGarvorio.Name = "buttonPulseGarvorio";
            this.buttonPulseGarvorio.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseGarvorio_Click);
            this.buttonPulseDemo.Label = "Demo";
            this.buttonPulseDemo.Name = "buttonPulseDemo";
            this.buttonPulseDemo.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseDemo_Click);
            this.editBoxPulseQueryStart.Label = "From";
            this.editBoxPulseQueryStart.Name = "editBoxPulseQueryStart";
            this.editBoxPulseQueryStart.TextChanged += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.editBoxPulseQueryStart_TextChanged);
            this.editBoxPulseQueryFinish.Label = "To";
            this.editBoxPulseQueryFinish.Name = "editBoxPulseQueryFinish";
            this.editBoxPulseQueryFinish.TextChanged += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.editBoxPulseQueryFinish_TextChanged);
            this.buttonPulsePollingGroups.Label = "Polling Groups";
            this.buttonPulsePollingGroups.Name = "buttonPulsePollingGroups";
            this.buttonPulsePollingGroups.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulsePollingGroups_Click);
            this.buttonPulseGroupSensors.Label = "Group Sensors";
            this.buttonPulseGroupSensors.Name = "buttonPulseGroupSensors";
            this.buttonPulseGroupSensors.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseGroupSensors_Click);
            this.buttonPulseAllSensors.Label = "All Sensors";
            this.buttonPulseAllSensors.Name = "buttonPulseAllSensors";
            this.buttonPulseAllSensors.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseAllSensors_Click);
            this.buttonPulseSensorData.Label = "Sensor Data";
            this.buttonPulseSensorData.Name = "buttonPulseSensorData";
            this.buttonPulseSensorData.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseSensorData_Click);
            this.buttonPulseAddSensors.Label = "Add to Group";
            this.buttonPulseAddSensors.Name = "buttonPulseAddSensors";
            this.buttonPulseAddSensors.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseAddSensors_Click);
            this.buttonPulseRemoveSensors.Label = "Remove from Group";
            this.buttonPulseRemoveSensors.Name = "buttonPulseRemoveSensors";
            this.buttonPulseRemoveSensors.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseRemoveSensors_Click);
            this.buttonPulseCopyReadCommand.Label = "Copy Read Command";
            this.buttonPulseCopyReadCommand.Name = "buttonPulseCopyReadCommand";
            this.buttonPulseCopyReadCommand.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseCopyReadCommand_Click);
            this.buttonPulseTriggerAlarm.Label = "Trigger Alarm";
            this.buttonPulseTriggerAlarm.Name = "buttonPulseTriggerAlarm";
            this.buttonPulseTriggerAlarm.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseTriggerAlarm_Click);
            this.buttonPulseAlarmToNormal.Label = "Alarm to Normal";
            this.buttonPulseAlarmToNormal.Name = "buttonPulseAlarmToNormal";
            this.buttonPulseAlarmToNormal.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.buttonPulseAlarmToNormal_Click);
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
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAdvanced;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonDesignTable;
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
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSelectTag;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonTagSelected;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonBatchAutoTag;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAuditIdentifiers;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSetReportIdColumn;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSetReportColorColumn;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonCreateVisualReport;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButtonViewerPane;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupInspectionReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupIssueReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupChecklistReports;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonInspectionStatsByGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonInspectionStatsByGroupPie;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonIssueStatsByGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonIssueStatsByGroupPie;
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
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonCxStandardQueries;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonCreatePhaseSets;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonCreateWorkspacePickList;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonCreateWorkflowRules;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSetCxItemDependencies;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonImportVPlanner;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonImportUploadFile;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAutomapChecklists;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButtonCxPhaseSummary;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButtonCxDependencies;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabPulse;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupPulse;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuPulseDatabase;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseGarvorio;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseDemo;
        internal Microsoft.Office.Tools.Ribbon.RibbonEditBox editBoxPulseQueryStart;
        internal Microsoft.Office.Tools.Ribbon.RibbonEditBox editBoxPulseQueryFinish;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulsePollingGroups;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseGroupSensors;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseAllSensors;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseSensorData;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseAddSensors;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseRemoveSensors;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseCopyReadCommand;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseTriggerAlarm;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPulseAlarmToNormal;
    }
}
