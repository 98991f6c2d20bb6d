/*
 * Adds two bulk operations and an import-summary writer to CxManager. Checklist automapping and
 * metadata-drift fixing both hold bulkOperationMutex from entry until a wrapper callback runs, so
 * every exit path must call that wrapper. Each operation checks write permission and pending
 * diffs, then runs a QueryTask over its record tables. After the data loads, it stages record
 * diffs: automapping asks ChecklistManager for new checklists, responses and links, while drift
 * fixing fetches checklist question responses, runs CxItemMetadataDriftFixer and writes a summary.
 * createUploadFileImportSummarySheet writes an Upload File importer's warnings, new items and
 * changelog to a new worksheet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CxLibrary.Reports;
using Excel = Microsoft.Office.Interop.Excel;
using log4net;
using M6Geometry;
using M6Geometry.ObjectProperties;
using m6pb = m6pb_cs;
using M6ProtocolBuffers;
using Scaffold_CSharp;
using SharedUI_CSharp;



namespace ExcelVEOAddIn.Cx {
    partial class CxManager : IntelPivotTableHelper.DataSource
    {
        /// <summary>
        /// Writes a new "UF Summary" sheet with up to three blocks: warnings, new Cx items and
        /// diffs. A block is skipped when its source list or dictionary is empty, so an import with
        /// no warnings starts directly with the new-items block at row 3.
        /// </summary>
        private void createUploadFileImportSummarySheet(
            IntelUploadFileImporter           importer,
            Dictionary<Guid, StringBuilder>   changelog
            ) {
            try {
                logger.Info(MethodBase.GetCurrentMethod().Name);
                // Both settings are turned off for the bulk cell writes, and the finally block
                // turns them back on even if an Excel call throws. They are set to true, not back
                // to their earlier values.
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Excel.Workbook theWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                // With no Before or After argument, Excel inserts the new sheet before the active
                // sheet, and that sheet becomes the target for every write below.
                Excel.Worksheet theWorksheet = (Excel.Worksheet)theWorkbook.Worksheets.Add(
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value
                    );
                DateTime now = DateTime.Now;
                ExcelUtil.ApplyNameToWorksheet("UF Summary", theWorksheet);

                int currentRow = 1;
                Excel.Range aRange = theWorksheet.Range[
                    theWorksheet.Cells[currentRow, 1],
                    theWorksheet.Cells[currentRow, 2]
                    ];
                // The two-element array fills A1:B1, with the label in A1 and the timestamp in B1,
                // formatted by DateTime.ToString() in the current culture.
                aRange.Value2 = new string[] {
                    "Summary for Upload File import processed at ",
                    now.ToString()
                };
                aRange.Font.Bold = true;
                // Leaves row 2 blank, so the first block's title lands on row 3.
                currentRow += 2;

                if (importer.WarningStringList.Count > 0) {
                    aRange = theWorksheet.Range[
                        theWorksheet.Cells[currentRow, 1],
                        theWorksheet.Cells[currentRow, 1]
                        ];
                    aRange.Value2 = "Warnings:";
                    aRange.Font.Bold = true;
                    ++currentRow;

                    List<List<object>> warningRows = new List<List<object>>();
                    foreach (string row in importer.WarningStringList) {
                        // A warning may span several CRLF-separated lines, and turning CRLF into
                        // tabs flattens it into one row of cells. RemoveEmptyEntries drops empty
                        // fields, so "a\t\tb" yields two cells and b shifts left into column B.
                        string replace = row.Replace("\r\n", "\t");
                        string[] cells = replace.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> rowOfObjectsReadyForExportToExcelRange = new List<object>(cells);
                        warningRows.Add(rowOfObjectsReadyForExportToExcelRange);
                    }
                    // The target range is sized from the array's dimensions so one Value2
                    // assignment writes the whole block. For example, a 3-by-4 array starting at
                    // row 4 fills A4:D6.
                    object[,] warningSummaryArray = ExcelUtil.To2dArray(warningRows);
                    int startRow = currentRow;
                    int rows = warningSummaryArray.GetLength(0);
                    int cols = warningSummaryArray.GetLength(1);
                    Excel.Range output = theWorksheet.Range[
                        theWorksheet.Cells[startRow, 1],
                        theWorksheet.Cells[startRow + rows - 1, cols]
                        ];
                    output.Value2 = warningSummaryArray;
                    // After rows 4 to 6 are written, currentRow becomes 7, and adding 2 leaves
                    // rows 7 and 8 blank before the next title on row 9.
                    currentRow += warningRows.Count;
                    currentRow += 2;
                }

                if (importer.NewCxItemList.Count > 0) {
                    aRange = theWorksheet.Range[
                        theWorksheet.Cells[currentRow, 1],
                        theWorksheet.Cells[currentRow, 1]
                        ];
                    aRange.Value2 = "New Cx Items Added this import:";
                    aRange.Font.Bold = true;
                    ++currentRow;

                    List<List<object>> newItemRows = new List<List<object>>();
                    foreach (IntelCxItemRecord newItem in importer.NewCxItemList) {
                        // Each new item becomes a two-column row: its FMD_CX_ITEM_ID string value
                        // and its InstanceId GUID.
                        string id      = newItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                        string guidStr = newItem.InstanceId.ToString();
                        List<object> rowOfObjectsReadyForExportToExcelRange = new List<object> { id, guidStr };
                        newItemRows.Add(rowOfObjectsReadyForExportToExcelRange);
                    }
                    object[,] newItemListArray = ExcelUtil.To2dArray(newItemRows);
                    int startRow = currentRow;
                    int rows = newItemListArray.GetLength(0);
                    int cols = newItemListArray.GetLength(1);
                    Excel.Range output = theWorksheet.Range[
                        theWorksheet.Cells[startRow, 1],
                        theWorksheet.Cells[startRow + rows - 1, cols]
                        ];
                    output.Value2 = newItemListArray;
                    currentRow += newItemRows.Count;
                    currentRow += 2;
                }

                if (changelog.Count > 0) {
                    aRange = theWorksheet.Range[
                        theWorksheet.Cells[currentRow, 1],
                        theWorksheet.Cells[currentRow, 1]
                        ];
                    aRange.Value2 = "Diffs:";
                    aRange.Font.Bold = true;
                    ++currentRow;
                    // The header row spans diffHeaders.Length columns. The trailing empty strings
                    // stretch the bold header range past the labelled columns so that wider diff
                    // rows also fall under bold formatting.
                    string[] diffHeaders = new string[] {
                        "Item GUID",
                        "Item ID",
                        "Diff 1 (or phase name)",
                        "Diff 2 (or phase name)",
                        "Diff 3 (or phase name)",
                        "Diff 4 (or phase name)",
                        "Diff 5 (or phase name)",
                        "Diff 6 (or phase name)",
                        "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                    aRange = theWorksheet.Range[
                        theWorksheet.Cells[currentRow, 1],
                        theWorksheet.Cells[currentRow, diffHeaders.Length]
                        ];
                    aRange.Value2 = diffHeaders;
                    aRange.Font.Bold = true;
                    ++currentRow;

                    List<List<object>> diffRows = new List<List<object>>();
                    foreach (Guid guid in changelog.Keys) {
                        // Diff text is flattened the same way as warnings but split without
                        // RemoveEmptyEntries. Empty fields therefore keep their cells and columns
                        // stay in place, and a trailing CRLF yields a trailing empty cell.
                        string s = changelog[guid].ToString().Replace("\r\n", "\t");
                        string[] cells = s.Split('\t');
                        List<object> rowOfObjectsReadyForExportToExcelRange = new List<object>(cells);
                        diffRows.Add(rowOfObjectsReadyForExportToExcelRange);
                    }
                    object[,] diffSummaryArray = ExcelUtil.To2dArray(diffRows);
                    int startRow = currentRow;
                    int rows = diffSummaryArray.GetLength(0);
                    int cols = diffSummaryArray.GetLength(1);
                    Excel.Range output = theWorksheet.Range[
                        theWorksheet.Cells[startRow, 1],
                        theWorksheet.Cells[startRow + rows - 1, cols]
                        ];
                    output.Value2 = diffSummaryArray;
                    // No blank rows are added after the diff block because it is the last block.
                    currentRow += diffRows.Count;
                }

                // AutoFit runs once after all blocks are written, and Activate brings the new
                // sheet into view.
                theWorksheet.UsedRange.Columns.AutoFit();
                theWorksheet.Activate();
            } finally {
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }




        /// <summary>
        /// Blocks until bulkOperationMutex is acquired. preFlight releases it and calls the
        /// caller's callback. Every path must call it exactly once: the permission and pending-diff
        /// exits here, and every return in automapChecklists_postFlight. A missing call keeps the
        /// mutex held and the caller's dialog open.
        /// </summary>
        public void AutomapChecklistsForSelectedCxItems(Action callback)
        {
            // callback will be invoked when this Action completes.
            // This Action (or anything down the chain) shall not forget to invoke the SelectCxItemsForChecklist dialog's callback, otherwise that window will remain open!
            bulkOperationMutex.WaitOne();
            Action preFlight = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            // When the user cannot write, this method returns without a message of its own.
            if (!Globals.ThisAddIn.CanUserWriteToProject())
            {
                preFlight();
                return;
            }

            // Automapping only runs when no project diffs are pending; otherwise the user is asked
            // to publish first.
            if (Globals.ThisAddIn.ProjectDiffManager.HasPendingProjectDiffs)
            {
                MessageBox.Show("Please publish pending updates before automapping checklists.", "Warning");
                preFlight();
                return;
            }

            logger.Info(MethodBase.GetCurrentMethod().Name);

            automapChecklists_preFlight(preFlight);
        }

        // also queries CX Items and CX Item Phases for this Add-In
        private void automapChecklists_preFlight(Action callback)
        {
            // Collects each of the six tables that exists in the project and has not yet been
            // queried in this run. A table absent from existingTableIdList is skipped rather than
            // treated as an error.
            List<Guid> tablesToQuery = new List<Guid>(); 
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemPhaseRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemPhaseRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(ChecklistTemplateRecord.RecordMetadataId) && existingTableIdList.Contains(ChecklistTemplateRecord.RecordMetadataId))
            {
                tablesToQuery.Add(ChecklistTemplateRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelChecklistRecord.RecordMetadataId) && existingTableIdList.Contains(IntelChecklistRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelChecklistRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(ChecklistQuestionRecord.RecordMetadataId) && existingTableIdList.Contains(ChecklistQuestionRecord.RecordMetadataId))
            {
                tablesToQuery.Add(ChecklistQuestionRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(ItemLinkRecord.RecordMetadataId) && existingTableIdList.Contains(ItemLinkRecord.RecordMetadataId))
            {
                tablesToQuery.Add(ItemLinkRecord.RecordMetadataId);
            }
            logger.InfoFormat("automapChecklists_preFlight(): tablesToQuery.Count: {0}",tablesToQuery.Count);

            // Tables are marked as queried before the query starts. postFlight clears the set on
            // the no-questions abort and on successful completion; it does not clear it when
            // ChecklistManager returns no new checklists.
            if (tablesToQuery.Count> 0) {
                foreach (var table in tablesToQuery) {
                    tablesWeHaveAlreadyQueried.Add(table);
                }
                QueryTask queryTask;
                // The completion lambda ignores the task id and continues to postFlight with the
                // same callback. The per-table handlers below load each table's records.
                queryTask = new QueryTask(Globals.ThisAddIn, tablesToQuery, (taskId) => { automapChecklists_postFlight(callback); });
                queryTask.SetActionForTable(actionHandleCxItem      , IntelCxItemRecord        .RecordMetadataId);
                queryTask.SetActionForTable(actionHandleCxItemPhase , IntelCxItemPhaseRecord   .RecordMetadataId);
                queryTask.SetActionForTable(actionHandleChecklistTemplates      , ChecklistTemplateRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleIntelChecklists         , IntelChecklistRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleChecklistQuestions      , ChecklistQuestionRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleItemLink    , ItemLinkRecord.RecordMetadataId);
                // The task is registered under its TaskId before Go() starts it.
                queryRequestIdToQueryTaskMap[queryTask.TaskId] = queryTask;
                queryTask.Go();
            } else {
                // When every needed table is already queried or absent, postFlight runs
                // synchronously on this call.
                automapChecklists_postFlight(callback);
            }
        }
        /// <summary>
        /// Runs once the tables are loaded. It asks ChecklistManager for new checklists and builds
        /// question responses for each one. Record diffs are created only after every checklist has
        /// produced responses, so an abort stages nothing. It then stages diffs for checklists,
        /// then responses, then phase-to-checklist links.
        /// </summary>
        private void automapChecklists_postFlight(Action callback)
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);
            // NOTE: currently no support for adding new templates to a project!
            //       if support is added, this method will need to be changed
            //       to account for that (i.e. that new templates will not have child questions)

            List<IntelChecklistRecord> newChecklistList = Globals.ThisAddIn.ChecklistManager.AutomapChecklistsForSelectedCxItems();
            // A null or empty result means nothing to map, and calling callback releases the
            // mutex.
            if (newChecklistList == null || newChecklistList.Count == 0) {
                callback();     // <--- callback invoked!
                return;
            }

            List<ChecklistQuestionResponseRecord> allResponses = new List<ChecklistQuestionResponseRecord>();
            foreach (IntelChecklistRecord checklist in newChecklistList) {
                List<ChecklistQuestionResponseRecord> newResponseList = Globals.ThisAddIn.ChecklistManager.CreateChecklistQuestionResponses(checklist);
                // A checklist with zero responses aborts the whole run. Responses already built
                // for earlier checklists in allResponses are discarded, and no diffs have been
                // created yet.
                if (newResponseList.Count == 0) {
                    logger.ErrorFormat("No checklist questions found for template ID: {0}", checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID).ValueGuid);
                    MessageBox.Show(
                        String.Format("No checklist questions found for template ID: {0}" +
                            "\nChecklist auto-mapping aborting. Please verify that the template has questions and try again." +
                            "\nContact Northwind Support (support@northwind.example) for assistance", 
                            checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID).ValueGuid),
                            "Error creating checklist questions responses"
                        );
                    // Clearing the set makes the next automap run re-query all six tables.
                    tablesWeHaveAlreadyQueried.Clear();
                    callback();     // <--- callback invoked!
                    return;
                }
                allResponses.AddRange(newResponseList);
            }
            // The typed lists are cast to Record because createRecordDiffsForNewRecords takes a
            // List<Record>.
            createRecordDiffsForNewRecords(
                IntelChecklistRecord.RecordMetadata,
                new List<Record>(newChecklistList.Cast<Record>())
                );
            createRecordDiffsForNewRecords(
                ChecklistQuestionResponseRecord.RecordMetadata,
                new List<Record>(allResponses.Cast<Record>())
                );

            List<ItemLinkRecord> newPhaseToChecklistItemLinkList = Globals.ThisAddIn.ChecklistManager.CreatePhaseToChecklistLinks();
            createRecordDiffsForNewRecords(
                ItemLinkRecord.RecordMetadata,
                new List<Record>(newPhaseToChecklistItemLinkList.Cast<Record>())
                );
            tablesWeHaveAlreadyQueried.Clear();
            logger.Info("Checklist Automapping complete");
            callback(); // <--- callback invoked!
        }

        /// <summary>
        /// Uses the same mutex pattern as automapping. done releases bulkOperationMutex and calls
        /// callback, and every exit, including ERROR or CANCEL from the fixer, goes through it.
        /// </summary>
        internal void FixCxItemMetadataDrift(Action callback) {
            bulkOperationMutex.WaitOne();
            Action done = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            if (!Globals.ThisAddIn.CanUserWriteToProject()) {
                done();
                return;
            }

            logger.Info(MethodBase.GetCurrentMethod().Name);
            if (Globals.ThisAddIn.ProjectDiffManager.HasPendingProjectDiffs) {
                MessageBox.Show("Please publish pending updates before fixing Cx Item metadata drift.", "Warning");
                done();
                return;
            }

            // Only Cancel aborts. With OKCancel buttons, closing the box also returns Cancel.
            DialogResult confirm = MessageBox.Show(
                "This tool will examine all Issues and Checklists, and verify that their metadata matches the linked Cx Item.",
                "Fix Cx Item Metadata Drift?", 
                MessageBoxButtons.OKCancel
                );
            if (DialogResult.Cancel == confirm) {
                done();
                return;
            }

            List<Guid> requiredTables = new List<Guid>();
            requiredTables.Add(IntelCxItemRecord.RecordMetadataId);
            requiredTables.Add(IntelCxItemPhaseRecord.RecordMetadataId);
            requiredTables.Add(IntelCxItemPhaseSetRecord.RecordMetadataId);
            requiredTables.Add(ItemLinkRecord.RecordMetadataId);
            requiredTables.Add(TrackedIssueRecord.RecordMetadataId);
            requiredTables.Add(TrackedIssueHistoryRecord.RecordMetadataId);
            requiredTables.Add(IssueOpenStatusConfigurationRecord.RecordMetadataId);
            requiredTables.Add(IntelChecklistRecord.RecordMetadataId);

            // Except yields the required table ids missing from the project, and each one is
            // listed on its own line. For example, a project without the tracked-issue-history
            // table gets that single GUID in the message.
            if (requiredTables.Except(existingTableIdList).Any()) {
                MessageBox.Show(String.Format("Project is missing required table to run this operation:\n\r\t{0}",
                    String.Join("\n\r\t", requiredTables.Except(existingTableIdList).Select(g => g.ToString()).ToArray())));
                done();
                return;
            }

            // The Guid argument is unused. After the eight tables load, this reads the keys of
            // checklistQuestionResponseIdToIssueIdListMap, fetches those responses, and only in
            // that response callback builds and runs the fixer.
            Action<Guid> queryTaskSuccessCB = delegate(Guid g) {
                Action<List<m6pb.Record>> responseSuccessCB = delegate(List<m6pb.Record> responseRecords) {
                    // Responses are processed before the fixer is constructed, so the fixer runs
                    // after this manager has absorbed them.
                    processChecklistQuestionResponseRecords(responseRecords);

                    CxItemMetadataDriftFixer fixer = new CxItemMetadataDriftFixer(this);
                    CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult result = fixer.Go();
                    // ERROR or CANCEL stages no diffs and writes no sheet.
                    if (CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult.ERROR == result
                        || CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult.CANCEL == result) {
                        done();
                        return;
                    }

                    Dictionary<Guid, System.Text.StringBuilder> cxItemChangeLog = new Dictionary<Guid, System.Text.StringBuilder>();
                    // The REPORT_AND_FIX result and the other non-error result differ only in the
                    // first boolean passed to createRecordDiffsForUpdatedRecords. Cx items pass
                    // true for the last two flags, while issues and checklists pass false. Each
                    // record type fills its own changelog dictionary for the summary sheet.
                    if (CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult.REPORT_AND_FIX == result) {
                        createRecordDiffsForUpdatedRecords(IntelCxItemRecord.RecordMetadata, fixer.UpdatedCxItemList, cxItemChangeLog, true, true, true);
                    } else {
                        createRecordDiffsForUpdatedRecords(IntelCxItemRecord.RecordMetadata, fixer.UpdatedCxItemList, cxItemChangeLog, false, true, true);
                    }
                    Dictionary<Guid, System.Text.StringBuilder> issueChangeLog = new Dictionary<Guid, System.Text.StringBuilder>();
                    if (CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult.REPORT_AND_FIX == result) {
                        createRecordDiffsForUpdatedRecords(TrackedIssueRecord.RecordMetadata, fixer.UpdatedIssueList, issueChangeLog, true, false, false);
                    } else {
                        createRecordDiffsForUpdatedRecords(TrackedIssueRecord.RecordMetadata, fixer.UpdatedIssueList, issueChangeLog, false, false, false);
                    }
                    Dictionary<Guid, System.Text.StringBuilder> checklistChangeLog = new Dictionary<Guid, System.Text.StringBuilder>();
                    if (CxItemMetadataDriftFixer.CxItemMetadataDriftFixerResult.REPORT_AND_FIX == result) {
                        createRecordDiffsForUpdatedRecords(IntelChecklistRecord.RecordMetadata, fixer.UpdatedChecklistList, checklistChangeLog, true, false, false);
                    } else {
                        createRecordDiffsForUpdatedRecords(IntelChecklistRecord.RecordMetadata, fixer.UpdatedChecklistList, checklistChangeLog, false, false, false);
                    }

                    // The summary is written before done, so the mutex stays held until the sheet
                    // exists.
                    createFixCxItemMetadataDriftSummarySheet(fixer, cxItemChangeLog, issueChangeLog, checklistChangeLog);
                    done();
                };

                // The map's System.Guid keys are converted to m6pb.Guid for the response request.
                List<m6pb.Guid> checklistQuestionResponseIdList
                    = checklistQuestionResponseIdToIssueIdListMap.Keys
                    .Select(x => m6pb.Guid.Convert(x))
                    .ToList();
                getChecklistQuestionResponses(checklistQuestionResponseIdList, responseSuccessCB);
            };

            // Lists the same eight tables as requiredTables. Unlike automapping, drift fixing
            // queries them every time and neither reads nor updates tablesWeHaveAlreadyQueried.
            List<Guid> tableGuids = new List<Guid>();
            tableGuids.Add(IntelCxItemRecord.RecordMetadataId);
            tableGuids.Add(IntelCxItemPhaseRecord.RecordMetadataId);
            tableGuids.Add(IntelCxItemPhaseSetRecord.RecordMetadataId);
            tableGuids.Add(ItemLinkRecord.RecordMetadataId);
            tableGuids.Add(TrackedIssueRecord.RecordMetadataId);
            tableGuids.Add(TrackedIssueHistoryRecord.RecordMetadataId);
            tableGuids.Add(IssueOpenStatusConfigurationRecord.RecordMetadataId);
            tableGuids.Add(IntelChecklistRecord.RecordMetadataId);

            if (tableGuids.Count > 0) {
                // queryTaskSuccessCB is the task's completion callback, and each table gets a
                // handler that loads its records before that callback runs.
                QueryTask queryTask = new QueryTask(Globals.ThisAddIn, tableGuids, queryTaskSuccessCB);
                queryTask.SetActionForTable(actionHandleCxItem, IntelCxItemRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleCxItemPhase, IntelCxItemPhaseRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleCxItemPhaseSet, IntelCxItemPhaseSetRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleItemLink, ItemLinkRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleTrackedIssues, TrackedIssueRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleTrackedIssueHistories, TrackedIssueHistoryRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleIssueOpenStatusConfiguration, IssueOpenStatusConfigurationRecord.RecordMetadataId);
                queryTask.SetActionForTable(actionHandleIntelChecklists, IntelChecklistRecord.RecordMetadataId);
                queryRequestIdToQueryTaskMap[queryTask.TaskId] = queryTask;
                queryTask.Go();
            } else {
                queryTaskSuccessCB(System.Guid.Empty);
            }
        }
    }
}
