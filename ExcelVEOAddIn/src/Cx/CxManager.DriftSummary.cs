/*
 * Builds a new "Drift Fix Summary" worksheet in the active workbook from the results of a Cx Item
 * metadata drift fix. The fixer supplies six warning lists, and the caller supplies three
 * changelog dictionaries for Cx Items, Issues and Checklists. Each non-empty source becomes one
 * section: a bold title row, a bold header row, then one row per entry. Each entry string is split
 * on tabs (line breaks count as tabs), packed into a 2D array by ExcelUtil.To2dArray, and written
 * to the sheet with a single Value2 assignment. A running excelRow counter links the sections.
 * Screen updating and events are switched off for the whole build and switched back on in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Google.ProtocolBuffers;
using Google.ProtocolBuffers.Collections;
using M6;
using Evdevo.ProtocolBuffers;
using log4net;
using Microsoft.Office.Tools.Excel;
using CxLibrary.Reports;
using CxLibrary.Comparison;
using MySql.Data.MySqlClient;
using System.Reflection;
using Scaffold_CSharp;
using System.Data.Odbc;
using CxLibrary;

namespace ExcelVEOAddIn.Cx {
    partial class CxManager : IntelPivotTableHelper.DataSource
    {
        #region Drift Fix
        
        // Generates a worksheet that lists the results of a Cx Item Metatdata
        // Drift Fix operation.
        private void createFixCxItemMetadataDriftSummarySheet(CxItemMetadataDriftFixer driftFixer,
            Dictionary<Guid, StringBuilder> changelogCxItems, 
            Dictionary<Guid, StringBuilder> changelogIssues, 
            Dictionary<Guid, StringBuilder> changelogChecklists)
        {
            // The try/finally makes sure ScreenUpdating and EnableEvents are switched back on even
            // when a COM call or a row conversion throws partway through. Without it, Excel would
            // stay frozen and without event handling after a failure.
            try
            {
                // Logs only the method name, found through reflection, as a marker that a summary
                // build has started.
                logger.Info(MethodBase.GetCurrentMethod().Name);

                // Halt screen updates to make this faster and less flakey.
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                // Events are switched off before the sheet is added, so any sheet-creation and
                // cell-change events raised while the summary is written do not reach event
                // handlers.
                Globals.ThisAddIn.Application.EnableEvents = false;

                // Add a sheet.
                Excel.Workbook xlWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                // Worksheets.Add with no arguments inserts the new sheet ahead of the active
                // sheet, so the summary always goes into whichever workbook is active when this
                // runs.
                Excel.Worksheet xlWorksheet = xlWorkbook.Worksheets.Add() as Excel.Worksheet;
                // The timestamp is taken once and used only in the title row. It records when the
                // summary build began, in local time formatted by the current culture.
                DateTime processingStartedDateTime = DateTime.Now;
                // The sheet is named only after it has been added; the naming rules themselves
                // live in ExcelUtil.ApplyNameToWorksheet.
                ExcelUtil.ApplyNameToWorksheet("Drift Fix Summary", xlWorksheet);

                // Start off at the top left of the worksheet.
                int excelRow = 1;

                // Assigning a two-element string array to this one-row, two-column range puts the
                // label in A1 and the timestamp text in B1.
                Excel.Range cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 2]);
                cell.Value2 = new string[]{ "Summary for Cx Item Metadata Drift Fix processed at ", processingStartedDateTime.ToString() };
                cell.Font.Bold = true;

                // Skipping two rows leaves row 2 blank, so the first section with content starts
                // on row 3.
                excelRow += 2;

                // Identify any Cx Items with no phases.
                if (driftFixer.CxItemWithNoPhasesWarnings.Count > 0)
                {
                    // Every section below follows the same pattern, and excelRow always points at
                    // the next free row. A section whose source is empty is skipped entirely,
                    // header included, so an all-empty result leaves only the title row.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    cell.Value2 = "Cx Item with no phases:";
                    cell.Font.Bold = true;
                    // The note goes in column B of the title row, before excelRow moves on, so the
                    // title and the note share one line.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 2], xlWorksheet.Cells[excelRow, 2]);
                    cell.Value2 = "(This is just a warning.  No attempt will be made to change this.)";
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Cx Item GUID", "Cx Item ID" };
                    // The end column works out to 1 + Length - 1 = Length. For these two headers
                    // the bold header band covers A and B of this row.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    foreach (string cxItemWithNoPhasesWarning in driftFixer.CxItemWithNoPhasesWarnings)
                    {
                        // Each warning string becomes one row. Turning CRLF into a tab makes
                        // line-broken and tab-separated strings split the same way. Example:
                        // "g1\tID-7\r\n" becomes "g1\tID-7\t".
                        string normalizedTabDelimitedString = cxItemWithNoPhasesWarning.Replace("\r\n", "\t");
                        // RemoveEmptyEntries drops empty fields, so the trailing tab in the
                        // example above yields just ["g1", "ID-7"]. It also drops an empty middle
                        // field, which moves every later value one column left, because cells are
                        // placed purely by position.
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    // ExcelUtil.To2dArray turns the list of rows into a rectangular array. Its two
                    // dimension lengths, read below, set the size of the range that gets written.
                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    // The range is sized to match the array exactly. With excelRow at 5 and three
                    // rows of two values, it covers A5:B7. The block is as wide as the array, not
                    // as wide as the header.
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // A single Value2 assignment of the whole array writes the block in one COM
                    // call, which is much faster than writing cells one at a time.
                    outputRange.Value2 = valuesToPrint;

                    // Advancing by the number of warnings moves excelRow to the first row after
                    // the block: row 8 in the example above.
                    excelRow += valueObjectRows.Count;

                    // The extra two rows put the next section title on row 10 in that example,
                    // leaving rows 8 and 9 blank as a gap.
                    excelRow += 2;
                }

                // Identify any Cx Items with No status or incorrect status.
                if (driftFixer.CxItemStatusMismatchWarnings.Count > 0)
                {
                    // This section has no "just a warning" note in column B, unlike the no-phase
                    // and orphan sections.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    cell.Value2 = "Status mismatches between Cx Item and phases:";
                    cell.Font.Bold = true;
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Cx Item GUID", "Cx Item ID", "description", "Current Status", "Expected Status" };
                    // Five headers span columns A to E. Each mismatch string must carry its fields
                    // in that order, because values are matched to headers only by position.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    // Splitting follows the same rules as the no-phase section, empty fields
                    // removed included.
                    foreach (string cxItemStatusMismatchWarning in driftFixer.CxItemStatusMismatchWarnings)
                    {
                        string normalizedTabDelimitedString = cxItemStatusMismatchWarning.Replace("\r\n", "\t");
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // If a warning splits into more than five values, the array is wider than the
                    // header, and the extra values land beyond column E under no heading.
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }

                // Date mismatches are checked after status mismatches, so when both exist this
                // section sits below the status section.
                if (driftFixer.CxItemDateMismatchWarnings.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    cell.Value2 = "Date mismatches between Cx Item and final phase:";
                    cell.Font.Bold = true;
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Cx Item GUID", "Cx Item ID", "description" };
                    // Three headers cover columns A to C on the header row.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    // Each date-mismatch string yields one row, in the order the fixer's list
                    // holds them.
                    foreach (string cxItemDateMismatchWarning in driftFixer.CxItemDateMismatchWarnings)
                    {
                        string normalizedTabDelimitedString = cxItemDateMismatchWarning.Replace("\r\n", "\t");
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // The block starts in column A on the row right after the header, with its
                    // width taken from the array.
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    // The same two-row gap separates this section from the next one, as in every
                    // section.
                    excelRow += 2;
                }

                // Identify orphaned Issues.
                if (driftFixer.OrphanedIssuesWarnings.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // Orphaned Issues are listed as a warning only; no Issue is changed for this
                    // section.
                    cell.Value2 = "Issues not linked to any Cx Item:";
                    cell.Font.Bold = true;
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 2], xlWorksheet.Cells[excelRow, 2]);
                    cell.Value2 = "(This is just a warning.  No attempt will be made to change this.)";
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Issue GUID", "Issue ID" };
                    // Issue sections use Issue GUID and Issue ID in columns A and B instead of Cx
                    // Item fields.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    foreach (string orphanedIssuesWarning in driftFixer.OrphanedIssuesWarnings)
                    {
                        // Each orphaned-Issue string is normalised and split exactly as the Cx
                        // Item warnings above are.
                        string normalizedTabDelimitedString = orphanedIssuesWarning.Replace("\r\n", "\t");
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // The data block begins directly under the two-column header.
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }

                // Detect multiple Cx Items linked to a single Issue.
                if (driftFixer.MultipleCxItemsToIssueWarnings.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // Rows in this section can differ in length, because each one carries as many
                    // linked Cx Items as the fixer reported.
                    cell.Value2 = "Multiple Cx Items Linked to a Single Issue:";
                    cell.Font.Bold = true;
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 2], xlWorksheet.Cells[excelRow, 2]);
                    cell.Value2 = "(This is just a warning.  No attempt will be made to change this.)";
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { 
                            "Issue GUID", 
                            "Issue ID", 
                            "Cx Item GUID 1", 
                            "Cx Item ID 1", 
                            "Cx Item GUID 2", 
                            "Cx Item ID 2", 
                            "Cx Item GUID 3", 
                            "Cx Item ID 3", 
                            "Cx Item GUID 4", 
                            "Cx Item ID 4", 
                            "", 
                            "", 
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "" };
                    // The 24-entry header makes the bold band span A to X. Four GUID/ID pairs are
                    // labelled in C-D, E-F, G-H and I-J, so a fifth linked Cx Item would land in K
                    // and L under blank but bold headers.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    foreach (string multipleCxItemsToIssueWarning in driftFixer.MultipleCxItemsToIssueWarnings)
                    {
                        string normalizedTabDelimitedString = multipleCxItemsToIssueWarning.Replace("\r\n", "\t");
                        // Because empty fields are removed, an Issue linked to three Cx Items
                        // produces eight values and fills columns A through H.
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    // The block is as wide as the array, so a long row can run past column X
                    // beyond the header band.
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }


                // Identify orphaned Checklists.
                if (driftFixer.OrphanedChecklistsWarnings.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // Orphaned Checklists are also listed as a warning only, with the same
                    // two-column layout as orphaned Issues.
                    cell.Value2 = "Checklists not linked to any Cx Item:";
                    cell.Font.Bold = true;
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 2], xlWorksheet.Cells[excelRow, 2]);
                    cell.Value2 = "(This is just a warning.  No attempt will be made to change this.)";
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Checklist GUID", "Checklist ID" };
                    // Checklist GUID and Checklist ID fill columns A and B of the header row.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    foreach (string orphanedChecklistsWarning in driftFixer.OrphanedChecklistsWarnings)
                    {
                        // Each orphaned-Checklist string splits the same way, with empty fields
                        // dropped.
                        string normalizedTabDelimitedString = orphanedChecklistsWarning.Replace("\r\n", "\t");
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }
                // Detect multiple Cx Items linked to a single Checklist.
                if (driftFixer.MultipleCxItemsToChecklistWarnings.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // This section uses the same layout as the Issue one, with a Checklist GUID
                    // and ID leading each row instead.
                    cell.Value2 = "Multiple Cx Items Linked to a Single Checklist:";
                    cell.Font.Bold = true;
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 2], xlWorksheet.Cells[excelRow, 2]);
                    cell.Value2 = "(This is just a warning.  No attempt will be made to change this.)";
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { 
                            "Checklist GUID", 
                            "Checklist ID", 
                            "Cx Item GUID 1", 
                            "Cx Item ID 1", 
                            "Cx Item GUID 2", 
                            "Cx Item ID 2", 
                            "Cx Item GUID 3", 
                            "Cx Item ID 3", 
                            "Cx Item GUID 4", 
                            "Cx Item ID 4", 
                            "", 
                            "", 
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "" };
                    // As with Issues, the 24 headers cover A to X: four labelled Cx Item pairs
                    // followed by fourteen blank bold cells.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    List<List<object>> valueObjectRows = new List<List<object>>();
                    foreach (string multipleCxItemsToChecklistWarning in driftFixer.MultipleCxItemsToChecklistWarnings)
                    {
                        // Each row's length follows the number of Cx Items linked to that
                        // Checklist.
                        string normalizedTabDelimitedString = multipleCxItemsToChecklistWarning.Replace("\r\n", "\t");
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        List<object> data = new List<object>(splitValues);
                        valueObjectRows.Add(data);
                    }

                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // The block is written in one assignment; its width comes from the widest row
                    // as returned by To2dArray.
                    outputRange.Value2 = valuesToPrint;

                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }


                // Print the changes to Cx Items.
                if (changelogCxItems.Count > 0)
                {
                    // The three diff sections read the changelog dictionaries passed in by the
                    // caller, not the driftFixer warning lists.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    cell.Value2 = "Cx Item Diffs:";
                    cell.Font.Bold = true;
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Cx Item GUID", "Cx Item ID", "Diff 1", "Diff 2", "Diff 3", "Diff 4", "Diff 5", "Diff 6", "Diff 7", "Diff 8", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                    // GUID and ID take columns A and B, Diff 1 to Diff 8 take C to J, and fourteen
                    // blank headers extend the bold band to column X.
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    // Create a list of arrays, each representing a row.
                    List<List<object>> valueObjectRows = new List<List<object>>();
                    // Rows come out in the dictionary's enumeration order; the code does not sort
                    // them. The Guid key itself is not written: every cell comes from the
                    // StringBuilder text.
                    foreach (Guid cxItemId in changelogCxItems.Keys)
                    {
                        // Split each diff by tabs.
                        string normalizedTabDelimitedString = changelogCxItems[cxItemId].ToString().Replace("\r\n", "\t");
                        // Unlike the warning sections, empty fields are kept here, so positions
                        // stay fixed. Example: "g\tID\tdiff1\r\n" becomes "g\tID\tdiff1\t" and
                        // splits into four values, the last an empty string written to column D.
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' });

                        // Convert each array into a list.
                        List<object> data = new List<object>(splitValues);

                        // Add each array to a list.
                        valueObjectRows.Add(data);
                    }

                    // Convert List<List<object>> to object[,].
                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    // Do the equivalent of printing object[,] to Excel.
                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    // The range height equals the number of changed Cx Items, and its width equals
                    // the widest row in the array.
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    outputRange.Value2 = valuesToPrint;

                    // Advance excelRow by the number of rows that we printed.
                    excelRow += valueObjectRows.Count;

                    // The two-row gap is added after this section too, so the Issue diffs start
                    // below it.
                    excelRow += 2;
                }

                // Print the changes to Issues.
                if (changelogIssues.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // Issue diffs use the same layout and column positions as Cx Item diffs, keyed
                    // by Issue Guid.
                    cell.Value2 = "Issue Diffs:";
                    cell.Font.Bold = true;
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Issue GUID", "Issue ID", "Diff 1", "Diff 2", "Diff 3", "Diff 4", "Diff 5", "Diff 6", "Diff 7", "Diff 8", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    // Create a list of arrays, each representing a row.
                    List<List<object>> valueObjectRows = new List<List<object>>();
                    // Rows follow the changelogIssues key order, one row per changed Issue.
                    foreach (Guid issueId in changelogIssues.Keys)
                    {
                        // Split each diff by tabs.
                        string normalizedTabDelimitedString = changelogIssues[issueId].ToString().Replace("\r\n", "\t");
                        // Empty fields are kept here as well, so an empty diff field shows up as
                        // an empty cell instead of shifting later values left.
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' });

                        // Convert each array into a list.
                        List<object> data = new List<object>(splitValues);

                        // Add each array to a list.
                        valueObjectRows.Add(data);
                    }

                    // Convert List<List<object>> to object[,].
                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    // Do the equivalent of printing object[,] to Excel.
                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // Written in one assignment, starting in column A on the row below the Issue
                    // header.
                    outputRange.Value2 = valuesToPrint;

                    // Advance excelRow by the number of rows that we printed.
                    excelRow += valueObjectRows.Count;

                    excelRow += 2;
                }

                // Print the changes to Checklists.
                if (changelogChecklists.Count > 0)
                {
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1]);
                    // Checklist diffs come last, so on a sheet with every section present they sit
                    // at the bottom.
                    cell.Value2 = "Checklist Diffs:";
                    cell.Font.Bold = true;
                    excelRow++;

                    // Print a header row.
                    string[] columnHeaders = new string[] { "Checklist GUID", "Checklist ID", "Diff 1", "Diff 2", "Diff 3", "Diff 4", "Diff 5", "Diff 6", "Diff 7", "Diff 8", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                    cell = xlWorksheet.get_Range(xlWorksheet.Cells[excelRow, 1], xlWorksheet.Cells[excelRow, 1 + columnHeaders.Length - 1]);
                    cell.Value2 = columnHeaders;
                    cell.Font.Bold = true;
                    excelRow++;

                    // Create a list of arrays, each representing a row.
                    List<List<object>> valueObjectRows = new List<List<object>>();
                    // One row per changed Checklist, in the dictionary's enumeration order.
                    foreach (Guid checklistId in changelogChecklists.Keys)
                    {
                        // Split each diff by tabs.
                        string normalizedTabDelimitedString = changelogChecklists[checklistId].ToString().Replace("\r\n", "\t");
                        // Splitting keeps empty fields, matching the other two diff sections.
                        string[] splitValues = normalizedTabDelimitedString.Split(new char[] { '\t' });

                        // Convert each array into a list.
                        List<object> data = new List<object>(splitValues);

                        // Add each array to a list.
                        valueObjectRows.Add(data);
                    }

                    // Convert List<List<object>> to object[,].
                    object[,] valuesToPrint = ExcelUtil.To2dArray(valueObjectRows);

                    // Do the equivalent of printing object[,] to Excel.
                    int startRow = excelRow;
                    int numberOfRows = valuesToPrint.GetLength(0);
                    int numberOfColumns = valuesToPrint.GetLength(1);
                    Excel.Range outputRange = xlWorksheet.get_Range(xlWorksheet.Cells[startRow, 1], xlWorksheet.Cells[startRow + numberOfRows - 1, numberOfColumns]);
                    // The range covers exactly the Checklist rows, and its width follows the
                    // array.
                    outputRange.Value2 = valuesToPrint;

                    // Advance excelRow by the number of rows that we printed.
                    excelRow += valueObjectRows.Count;

                    // After the last gap, the columns of the used range are auto-fitted so widths
                    // reflect every section written. The summary sheet is then activated so it is
                    // the one shown.
                    excelRow += 2;
                }

                // Autofit columns.
                xlWorksheet.UsedRange.Columns.AutoFit();

                // Activate the summary sheet.
                xlWorksheet.Activate();
            }
            finally
            {
                // Allow screen updates again.
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                // Both flags end up true whatever their earlier values, because the finally block
                // sets them directly rather than restoring saved values.
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }
        #endregion // Drift Fix
    }
}
