using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ExcelVEOAddIn.Checklists;
using ExcelVEOAddIn.Cx;
using ExcelVEOEngine;
using Microsoft.Office.Tools.Ribbon;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The Intel Cx tab: the commissioning commands of the CxManager, the checklist template tool,
    /// the item deleter, the spatial hierarchy editor and the two Cx task panes. The commands that
    /// publish leave their changes pending; Save on the VEO tab sends them.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        /// <summary>
        /// Runs a CxManager bulk command once the add-in is connected. The command calls back when
        /// it is done, also on its early returns; the status bar then says so.
        /// </summary>
        private void runCxCommand(object sender, Action<Action> command)
        {
            if (!Globals.ThisAddIn.preConnectionCheck())
            {
                return;
            }
            string label = ((RibbonControl)sender).Label;
            command(() => Globals.ThisAddIn.ReportStatus(label + " done."));
        }

        private void buttonCxStandardQueries_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.DoStandardCxQueries);
        }

        private void buttonCreatePhaseSets_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.CreatePhaseSets);
        }

        private void buttonCreateWorkspacePickList_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.CreateWorkspacePickList);
        }

        private void buttonCreateWorkflowRules_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.CreateWorkflowRules);
        }

        private void buttonSetCxItemDependencies_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.SetCxItemDependencies);
        }

        private void buttonImportVPlanner_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.ImportVPlanner);
        }

        private void buttonImportUploadFile_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.ImportIntelUploadFile);
        }

        private void buttonAutomapChecklists_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.AutomapChecklistsForSelectedCxItems);
        }

        private void btnFixCxItemPhaseDrift_Click(object sender, RibbonControlEventArgs e)
        {
            runCxCommand(sender, Globals.ThisAddIn.CxManager.FixCxItemMetadataDrift);
        }

        /// <summary>
        /// Gathers the records the GUIDs selected in a Cx item, checklist or issue sheet take with
        /// them, from what the CxManager has loaded, lists them in the "Deletion Summary" sheet and,
        /// when the user agrees, queues their removal.
        /// </summary>
        private void btnItemDeleter_Click(object sender, RibbonControlEventArgs e)
        {
            if (!Globals.ThisAddIn.preConnectionCheck() || !Globals.ThisAddIn.CanUserWriteToProject())
            {
                return;
            }
            ItemDeleter_v2 deleter = new ItemDeleter_v2(Globals.ThisAddIn.CxManager);
            deleter.Go(() =>
            {
                if (deleter.Status != ItemDeleter_v2.ItemDeleterStatus.Done || deleter.RecordsToDelete.Count == 0)
                {
                    return;
                }
                deleter.Report();
                if (MessageBox.Show("Delete the records listed in the Deletion Summary sheet?", "Item Deleter", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    deleter.Fix();
                }
            });
        }

        /// <summary>
        /// Maps the active sheet's columns to the template tool's inputs in the Cx Automation
        /// dialog, then builds the template, category and question data sheets (or the ERROR sheet).
        /// </summary>
        private void buttonChecklistTemplateTool_Click(object sender, RibbonControlEventArgs e)
        {
            if (!Globals.ThisAddIn.preConnectionCheck())
            {
                return;
            }
            string[] headers = VEOExcelUtil.GetHeaderNames();
            Dictionary<string, int> columnMap;
            using (CxAutomationDialog dialog = new CxAutomationDialog())
            {
                dialog.ExcelHeaders = headers;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                columnMap = dialog.ColumnMap;
            }

            ChecklistTemplateTool.Initialize();
            ChecklistTemplateTool.TemplateNames = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_TEMPLATE]);
            ChecklistTemplateTool.PCatNames = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_PARENT]);
            ChecklistTemplateTool.CatNames = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_CATEGORY]);
            ChecklistTemplateTool.QuestionTexts = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_QUESTION]);
            ChecklistTemplateTool.QuestionTypes = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_TYPE]);
            ChecklistTemplateTool.QuestionInputs = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_INPUT]);
            ChecklistTemplateTool.QuestionCriterias = VEOExcelUtil.GetColumnStringsExcludingHeader(columnMap[CxAutomationDialog.STRING_CRITERIA]);
            if (!ChecklistTemplateTool.PreGenerationCheck(headers))
            {
                return;
            }
            ChecklistTemplateTool.Preprocess();
            ChecklistTemplateTool.GenerateData();
        }

        /// <summary>Queues the generated templates, categories and questions as new records.</summary>
        private void buttonImportChecklists_Click(object sender, RibbonControlEventArgs e)
        {
            if (!ChecklistTemplateTool.PreImportCheck())
            {
                MessageBox.Show("Generate the checklist data with the Checklist Template Tool first.", "Import Checklists");
                return;
            }
            ChecklistTemplateTool.ImportChecklistTemplate();
            ChecklistTemplateTool.ImportChecklistQuestionCategory();
            ChecklistTemplateTool.ImportChecklistQuestion();
            ChecklistTemplateTool.FinalizeImport();
        }

        private void buttonShowSpatialHierarchyEditor_Click(object sender, RibbonControlEventArgs e)
        {
            if (!Globals.ThisAddIn.preConnectionCheck())
            {
                return;
            }
            using (SpatialHierarchyEditor editor = new SpatialHierarchyEditor(Globals.ThisAddIn.SpatialHierarchyManager))
            {
                editor.ShowDialog();
            }
        }

        private void toggleButtonCxPhaseSummary_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.TaskPane_CxPhaseSummary.Visible = toggleButtonCxPhaseSummary.Checked;
        }

        private void toggleButtonCxDependencies_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.TaskPane_CxDependencies.Visible = toggleButtonCxDependencies.Checked;
        }
    }
}
