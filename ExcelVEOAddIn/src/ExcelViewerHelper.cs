/*
 * Turns worksheet cells into tag name/value pairs and sends them to a local viewer through
 * ExternalRequestHelper. Tag names come from row-1 header text, or from the schema's field display
 * names when the sheet is linked to a VEO table; values come from the selected rows. TagSelected
 * sends one request for a selection. BatchAutoTag sends one request per selected row, keyed by the
 * schema's unique-id field. AuditIdentifiers asks the viewer how many objects carry each value in
 * a column and colors each cell by the answer. Results go to the add-in status line or to message
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Google.ProtocolBuffers;
using M6Geometry;
using M6Geometry.ObjectProperties;
using Microsoft.Office.Interop.Excel;
using VeoGeneral;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using DateTime = System.DateTime;
using M6Geometry.Utility;

namespace ExcelVEOAddIn
{
    public class ExcelViewerHelper
    {

        /// <summary>
        /// The active cell's value and the header in row 1 of its column form a single tag. Empty
        /// cells or headers become empty strings and are sent anyway. The project id stays
        /// Guid.Empty when no VEO project is active.
        /// </summary>
        public static void ConvertSelectedCellToTagAndSelectInViewer()
        {
            Range currCell = Globals.ThisAddIn.Application.ActiveCell;
            string tagValue = currCell.Value2 == null ? "" : currCell.Value2.ToString();


            Worksheet currSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            Range tagHeaderCell = (Range)currSheet.Cells[1, currCell.Column];
            string tagName = tagHeaderCell.Value2 == null ? "" : tagHeaderCell.Value2.ToString();

            TagNameValuePair tag = new TagNameValuePair(tagName, tagValue);
            string viewerUrl = Globals.ThisAddIn.GetLocalViewerURL();
            bool autoframe = Globals.ThisAddIn.AutoFrame;

            System.Guid veoProjectId = System.Guid.Empty;
            if (Globals.ThisAddIn.ActiveVEOProject != null)
            {
                veoProjectId = m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId);
            }
            ExternalRequestHelper.RequestSelectTag(tag, viewerUrl, System.Guid.Empty.ToString(), autoframe, veoProjectId, System.Guid.Empty);
        }

        internal static void TagSelected()
        {
            Range selectedCells = (Range)Globals.ThisAddIn.Application.Selection;
            // useVeoColumns is fixed to true, so the header-based branch below runs only when the
            // sheet has no linked VEO table.
            bool useVeoColumns = true;

            List<TagNameValuePair> tags = new List<TagNameValuePair>();

            Worksheet currSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            RecordMetadata rmd = null;
            System.Guid sheetId = Globals.ThisAddIn.GetTableId(currSheet);
            VEOTable vt = Globals.ThisAddIn.getVeoTable(sheetId);
            // With a linked table, only the first row of the selection is read. Tags come from the
            // schema's auto-tag columns, not from the selected columns.
            if (useVeoColumns && vt != null)
            {

                rmd = vt.ActiveMetadata;
                System.Guid schemaId = m6pb_cs.Guid.Convert(rmd.Id);


                int altSelectedRow = selectedCells.Row;
                List<int> autoTagFieldList = getAutoTagFieldList(rmd);
                foreach (int fieldIndex in autoTagFieldList)
                {
                    m6pb_cs.FieldMetadata tagFmd = rmd.FieldMetadataList[fieldIndex];

                    string tagName = Record.GetDefaultFieldDisplayName(schemaId, tagFmd);
                    int tagColumn =vt.GetColumn(tagFmd);
                    // GetColumn returns -1 for fields that have no column on the sheet, and those
                    // fields are skipped.
                    if (tagColumn > -1)
                    {
                        Range cell = ((Range)((Worksheet)currSheet).Cells[altSelectedRow, tagColumn]);
                        string tagValue = cell.Value2 == null ? "" : cell.Value2.ToString();

                        // A single value over 255 characters aborts the whole command before any
                        // request is sent.
                        if (tagValue.Length > 255)
                        {
                            MessageBox.Show(String.Format("The tag value {0} is longer than the maximum allow tag value (255 characters)", tagValue));
                            return;
                        }
                        // Pairs with an empty name or value are dropped.
                        if (tagName.Length > 0 && tagValue.Length > 0)
                        {
                            TagNameValuePair tag = new TagNameValuePair(tagName, tagValue);
                            tags.Add(tag);
                        }
                    }
                }
            }

            if (!useVeoColumns || vt == null)
            {
                // Without a linked table, each area contributes its selected columns from its
                // first row only. For example, selecting B5:D7 yields values from B5, C5 and D5,
                // named by B1, C1 and D1.
                foreach (Range area in selectedCells.Areas)
                {
                    int selectedRow = area.Row;
                    int firstColumn = area.Column;
                    int areaColumns = area.Columns.Count;
                    for (int col = firstColumn; col < firstColumn + areaColumns; ++col)
                    {
                        Range cell = ((Range)((Worksheet)currSheet).Cells[1, col]);
                        string tagName = cell.Value2 == null ? "" : cell.Value2.ToString();

                        cell = ((Range)((Worksheet)currSheet).Cells[selectedRow, col]);
                        string tagValue = cell.Value2 == null ? "" : cell.Value2.ToString();

                        if (tagName.Length > 0 && tagValue.Length > 0)
                        {
                            TagNameValuePair tag = new TagNameValuePair(tagName, tagValue);
                            tags.Add(tag);
                        }
                    }
                }

            }

            // If no pair survived, nothing is sent and a message explains that no tags were found.
            if (tags.Count > 0)
            {
                string viewerUrl = Globals.ThisAddIn.GetLocalViewerURL();
                System.Guid veoProjectId = System.Guid.Empty;
                if (Globals.ThisAddIn.ActiveVEOProject != null)
                {
                    veoProjectId = m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId);
                }
                // Autoframe is always true here, unlike the single-cell command, which uses the
                // add-in's AutoFrame setting.
                ExternalRequestHelperResult resp = ExternalRequestHelper.RequestTagSelected(tags, viewerUrl, System.Guid.Empty.ToString(), true, veoProjectId, System.Guid.Empty);
                if (resp.Success)
                {
                    Globals.ThisAddIn.ReportStatus(resp.Response);
                }
                else
                {
                    MessageBox.Show(resp.ErrorMessage);
                }
            }
            else
            {
                MessageBox.Show("Unable to determine tag name/value(s)");
            }
        }

        internal static void BatchAutoTag()
        {
            Globals.ThisAddIn.ReportStatus("starting Batch Auto Tag...");
            System.DateTime startTime = System.DateTime.Now;
            Worksheet currSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            System.Guid sheetId = Globals.ThisAddIn.GetTableId(currSheet);
            VEOTable vt = Globals.ThisAddIn.getVeoTable(sheetId);
            if (vt == null)
            {
                return;
            }

            RecordMetadata rmd = vt.ActiveMetadata;
            System.Guid schemaId = m6pb_cs.Guid.Convert(rmd.Id);

            FieldMetadata uniqueIdFmd = null;
            // The unique-id field is the first unique-id tag in RecordTableInfo. Schemas without
            // RecordTableInfo fall back to DEPRECATEDAssetTagField, where a negative value means
            // none. With neither, the batch stops.
            if (rmd.HasRecordTableInfo)
            {
                RecordTableInfo rtiPass2 = rmd.RecordTableInfo;
                if (rtiPass2.UniqueIdTagCount == 0)
                {
                    MessageBox.Show("This schema (\"" + rmd.RecordTypeName + "\") does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFmd = rmd.FieldMetadataList[rtiPass2.UniqueIdTagList[0]];
            }
            else
            {
                int uidi = rmd.DEPRECATEDAssetTagField;
                if (uidi < 0)
                {
                    MessageBox.Show("This schema (\"" + rmd.RecordTypeName + "\") has no RecordTableInfo and does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFmd = rmd.FieldMetadataList[uidi];
            }

            string autoTagName = Record.GetDefaultFieldDisplayName(schemaId, uniqueIdFmd);

            // The unique-id field must have a column on this sheet, because every row's key value
            // is read from it.
            int uidColumn = vt.GetColumn(uniqueIdFmd);
            if (uidColumn == -1)
            {
                MessageBox.Show("Cannot determine Unique ID column.", "Error");
                return;
            }

            Range selectedCells = (Range)Globals.ThisAddIn.Application.Selection;
            List<string> missingTags = new List<string>();

            // Every row of every selected area is sent as its own request, keyed by that row's
            // unique-id cell.
            foreach (Range area in selectedCells.Areas)
            {
                foreach (Range areaRow in area.Rows)
                {
                    int selectedRow = areaRow.Row;
                    Range autoTagCell = ((Range)((Worksheet)currSheet).Cells[selectedRow, uidColumn]);
                    string autoTagValue = autoTagCell.Value2 == null ? "" : autoTagCell.Value2.ToString();
                    TagNameValuePair autoTagPair = new TagNameValuePair(autoTagName, autoTagValue);
                    List<TagNameValuePair> attributeTags = new List<TagNameValuePair>();
                    List<int> autoTagFieldList = getAutoTagFieldList(rmd);
                    foreach (int fieldIndex in autoTagFieldList)
                    {
                        m6pb_cs.FieldMetadata tagFmd = rmd.FieldMetadataList[fieldIndex];

                        // The unique-id field is excluded from the attributes because it is sent
                        // separately as autoTagPair, even though getAutoTagFieldList includes it.
                        if (tagFmd.Index != uniqueIdFmd.Index)
                        {
                            string tagName = Record.GetDefaultFieldDisplayName(schemaId, tagFmd);
                            int tagColumn = vt.GetColumn(tagFmd);
                            if (tagColumn > -1)
                            {
                                Range cell = ((Range)((Worksheet)currSheet).Cells[selectedRow, tagColumn]);
                                string tagValue = cell.Value2 == null ? "" : cell.Value2.ToString();

                                if (tagValue.Length > 255)
                                {
                                    MessageBox.Show(String.Format("The tag value {0} is longer than the maximum allow tag value (255 characters)", tagValue));
                                    return;
                                }
                                // Unlike TagSelected, empty values are kept here; only fields with
                                // no display name are dropped.
                                if (tagName.Length > 0)
                                {
                                    TagNameValuePair tag = new TagNameValuePair(tagName, tagValue);
                                    attributeTags.Add(tag);
                                }
                            }
                        }
                    }
                    // A row whose schema fields have no columns on the sheet sends no request.
                    if (attributeTags.Count > 0)
                    {
                        string viewerUrl = Globals.ThisAddIn.GetLocalViewerURL();
                        var autoFrame = true;
                        ExternalRequestHelperResult resp = ExternalRequestHelper.RequestBatchAutoTag(autoTagPair, attributeTags, autoFrame, viewerUrl, System.Guid.Empty.ToString(), Globals.ThisAddIn.ActiveVEOProject == null ? System.Guid.Empty : m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), System.Guid.Empty);
                        if (resp.Success)
                        {
                            Globals.ThisAddIn.ReportStatus(resp.Response);
                        }
                        else if (resp.ErrorMessage.StartsWith("UNIQUE ID TAG NOT FOUND:"))
                        {
                            // This error prefix marks a row whose unique id the viewer did not
                            // find. The text after the prefix is collected, and the batch moves on
                            // to the next row.
                            missingTags.Add(resp.ErrorMessage.Substring("UNIQUE ID TAG NOT FOUND:".Length));
                        }
                        else
                        {
                            // Any other error stops the batch. Rows handled before it have already
                            // been sent.
                            MessageBox.Show(resp.ErrorMessage);
                            return;
                        }
                    }
                }
            }

            // The end time is taken before the skipped-rows dialog, so time spent reading it is
            // not counted.
            System.DateTime endTime = System.DateTime.Now;
            if (missingTags.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Skipped the following due to missing unique ids:");
                for (int i = 0; i < missingTags.Count; i++)
                {
                    sb.Append("    ");
                    sb.AppendLine(missingTags[i]);
                }
                MessageBox.Show(sb.ToString());
            }

            long elapsedTicks = endTime.Ticks - startTime.Ticks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double ms = elapsedSpan.TotalMilliseconds;

            Globals.ThisAddIn.ReportStatus("Batch Complete in " + ms + " ms");

        }

        public static void AuditIdentifiers()
        {

            DateTime start = System.DateTime.Now;

            Worksheet currSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

            Range selectedCells = (Range)Globals.ThisAddIn.Application.Selection;
            Range usedRange = currSheet.UsedRange;

            // Exactly one area is required. Within it, only the first column of the selection is
            // audited.
            if (selectedCells.Areas.Count != 1)
            {
                MessageBox.Show("Please select one cell in a single column.");
                return;
            }

            int columnToTest = selectedCells.Column;
            Range testColumnHeader = ((Worksheet)currSheet).Cells[1, columnToTest] as Range;
            // The header in row 1 becomes the tag name queried for every value in the column.
            if (testColumnHeader.Value2 == null)
            {
                MessageBox.Show("Current column does not have any header text.");
                return;
            }

            string testColumnName = testColumnHeader.Value2 as string;
            string viewerUrl = Globals.ThisAddIn.GetLocalViewerURL();
            StringBuilder failedTagValues = new StringBuilder();
            int failedCount = 0;

            // Rows are visited from 2 up to the used range's row count, skipping the header row.
            for (int i = 2; i <= usedRange.Rows.Count; i++)
            {
                Range thisCell = ((Worksheet)currSheet).Cells[i, columnToTest] as Range;
                // Text is the cell's displayed text, so values are queried as formatted on the
                // sheet. Blank cells are skipped.
                string tagValue = thisCell.Text == null ? "" : thisCell.Text as string;
                if (tagValue == "")
                {
                    continue;
                }

                TagNameValuePair tag = new TagNameValuePair(testColumnName, tagValue);
                bool missing = false;

                ExternalRequestHelperResult resp = ExternalRequestHelper.RequestNumObjectsForTag(tag, viewerUrl, System.Guid.Empty.ToString());
                if (resp.Success)
                {
                    // A successful response is expected to read "NUM TAGS: " followed by a count.
                    // A count of zero or less counts as missing, and a non-numeric remainder makes
                    // ToInt32 throw.
                    string numCnt = resp.Response.Substring("NUM TAGS: ".Length);
                    int cnt = System.Convert.ToInt32(numCnt);
                    missing = (cnt <= 0);
                }
                else if (resp.ErrorMessage.StartsWith("TAG NOT FOUND"))
                {
                    // A "TAG NOT FOUND" error also counts as missing. Any other error ends the
                    // audit, leaving the cells already checked with their new colors.
                    missing = true;
                }
                else
                {
                    MessageBox.Show(resp.ErrorMessage);
                    return;
                }

                if (missing)
                {
                    failedCount++;
                    // Missing values turn red and are listed. Found values are reset to black, so
                    // a rerun clears marks from an earlier audit.
                    thisCell.Font.Color = VeoUtil.GetExcelColor(255, 0, 0);
                    failedTagValues.AppendLine(tag.TagValue);
                }
                else
                {
                    thisCell.Font.Color = VeoUtil.GetExcelColor(0, 0, 0);
                }
            }
            DateTime end = System.DateTime.Now;
            long elapsedTicks = end.Ticks - start.Ticks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double ms = elapsedSpan.TotalMilliseconds;
            Globals.ThisAddIn.ReportStatus("Audit Complete in: " + ms + " ms");

            if (failedCount == 0)
            {
                MessageBox.Show("No missing Unique ID tags.", "Result");
            }
            else
            {
                // The missing values, one per line, replace the clipboard contents.
                System.Windows.Forms.Clipboard.SetText(failedTagValues.ToString());
                MessageBox.Show("Found " + failedCount + " missing Unique ID tags.  (Values copied to clipboard)", "Result");
            }


        }


        /// <summary>
        /// Returns field indexes to tag: RecordTableInfo's auto-tag fields plus the first unique-id
        /// field if it is not already listed. For example, auto-tag [2, 5] and unique id 0 give [2,
        /// 5, 0]. Schemas without RecordTableInfo use the deprecated list alone, and duplicates
        /// within the source list are kept.
        /// </summary>
        private static List<int> getAutoTagFieldList(RecordMetadata rmd)
        {
            List<int> ret = new List<int>();
            if (rmd.HasRecordTableInfo)
            {
                ret.AddRange(rmd.RecordTableInfo.AutoTagFieldList);
                if (rmd.RecordTableInfo.UniqueIdTagCount > 0)
                {
                    int uniqueIdTag = rmd.RecordTableInfo.UniqueIdTagList[0];
                    if (!ret.Contains(uniqueIdTag))
                    {
                        ret.Add(uniqueIdTag);
                    }
                }
            }
            else
            {
                ret.AddRange(rmd.DEPRECATEDAutoTagFieldList);
            }
            return ret;
        }
    }

}
