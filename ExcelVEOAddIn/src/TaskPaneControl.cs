/*
 * Implements the add-in's task pane. Buttons and check boxes wired up in InitializeComponent call
 * handlers that read the active sheet, cell or selection, turn cell contents into tag name/value
 * pairs, and send them to the local viewer through ExternalRequestHelper. Tag names come from the
 * row-1 header of a column or, when the sheet maps to a VEO table, from that table's record
 * metadata and column mapping. Batch tagging and the unique-ID audit share the same steps to find
 * the schema's unique-ID field and its column, then work row by row. Results go to the output text
 * box via Log or to message boxes, and the two check boxes copy their state into
 * Globals.ThisAddIn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RecordsRelatedObjectIds = System.Collections.Generic.List<System.Guid>;
using TagNameValuesType = System.Collections.Generic.List<M6Geometry.TagNameValuePair>;
using Google.ProtocolBuffers;
using M6Geometry.Utility;
using ExcelVEOAddIn.COBie_Tables;


// Provide public interface methods to support both COBie and VEO.

namespace ExcelVEOAddIn
{
    public partial class TaskPaneControl : UserControl
    {

        #region Fields
        /// <summary>
        /// Signature used by Log to re-enter itself on the dispatcher thread when it is called from
        /// a thread that does not own the text box.
        /// </summary>
        private delegate void logDelegate(String s);

        #endregion Fields

        #region Constructors

        public TaskPaneControl()
        {
            // Creates and lays out every child control and wires their events. Log writes to
            // textBoxOut, so it can only be used once this has run.
            InitializeComponent();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the latest message in the output box, replacing the previous text rather than
        /// appending to it, and forwards the same text to the add-in's own Log.
        /// </summary>
        public void Log(String s)
        {
            // InvokeRequired is true when the caller is not on the thread that created the text
            // box. In that case the call is re-dispatched instead of touching the control
            // directly.
            if (textBoxOut.InvokeRequired)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(
                    new logDelegate(Log), s);
            }
            else
            {
                textBoxOut.Text = s;
            }
            Globals.ThisAddIn.Log(s);
        }

        private void button_COBie_Click(object sender, EventArgs e)
        {
            Globals.ThisAddIn.GoCOBie();
        }

        /// <summary>
        /// Prefers the VEO table for the active sheet. It falls back to a COBie table only when
        /// there is no VEO table, and does nothing when neither exists.
        /// </summary>
        private void button_SelectVeoObjects_Click(object sender, EventArgs e)
        {
            VEOTable t = Globals.ThisAddIn.GetActiveVeoTable();
            if (null == t)
            {
                COBieTable ct = Globals.ThisAddIn.GetActiveCOBieTable();
                if (null == ct)
                {
                    return;
                }
                ct.RequestSelectObjectsInViewer();
            }
            else
            {
                t.RequestSelectObjectsOrTagInViewer();
            }
        }

        private void button_Query_Click(object sender, EventArgs e)
        {
            Globals.ThisAddIn.QueryObjectProperties();
        }

        private void btnQueryTags_Click(object sender, EventArgs e)
        {
            Globals.ThisAddIn.QuerySceneGraphNodes();
        }

        private void createCobieDeliverable_Click(object sender, EventArgs e)
        {
            Globals.ThisAddIn.CreateCobieDeliverable();
        }

        /// <summary>
        /// Asks the viewer which object is selected and writes its id into the active cell. Zero or
        /// several selected objects produce a message box instead, and the cell is left unchanged.
        /// </summary>
        private void btnGetObjectId_Click(object sender, EventArgs e)
        {
            RecordsRelatedObjectIds recordsRelatedObjectIds;
            string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
            // Guid.Empty is passed as the string argument, and the selected ids come back through
            // the out list.
            ExternalRequestHelperResult res = ExternalRequestHelper.RequestGetSelectedVeoId(viewerURL, Guid.Empty.ToString(), out recordsRelatedObjectIds);
            if (!res.Success)
            {
                System.Windows.Forms.MessageBox.Show(res.ErrorMessage);
                return;
            }
            // With no ids returned, the request still succeeded, so the viewer's response text is
            // shown as the explanation.
            if (recordsRelatedObjectIds.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(res.Response);
                return;
            }
            if (recordsRelatedObjectIds.Count > 1)
            {
                System.Windows.Forms.MessageBox.Show("Multiple objects selected in VEO.  Please select a single object.");
                return;
            }
            Microsoft.Office.Interop.Excel.Range r = Globals.ThisAddIn.Application.ActiveCell;
            // Guid.ToString() gives the 36-character hyphenated form, so adding braces writes a
            // 38-character value such as {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx} into the cell.
            r.Value2 = "{" + recordsRelatedObjectIds[0].ToString() + "}";
        }

        private void btnGetObjectTags_Click(object sender, EventArgs e)
        {
            string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
            // On success, the viewer's reply is shown in the output box through Log. Errors go to
            // a message box.
            ExternalRequestHelperResult res = ExternalRequestHelper.RequestGetSelectedTags(viewerURL, Guid.Empty.ToString());
            if (res.Success)
            {
                this.Log(res.Response);
                return;
            }
            System.Windows.Forms.MessageBox.Show(res.ErrorMessage);
        }

        private void btnSelectTag_Click(object sender, EventArgs e)
        {
            ConvertSelectedCellToTagAndSelectInViewer();
        }

        /// <summary>
        /// Uses the column name (of the selected cell) as the tag name and the value in that cell as the tag value.
        /// Search in the viewer for that tag.
        /// </summary>

        public static void ConvertSelectedCellToTagAndSelectInViewer()
        {
            // Example: active cell C5 holds P-101 and C1 holds Asset Tag, so the request searches
            // for the tag Asset Tag = P-101. Empty cells become empty strings here, and are not
            // rejected.
            Microsoft.Office.Interop.Excel.Range cell = Globals.ThisAddIn.Application.ActiveCell;
            string value = cell.Value2 == null ? "" : cell.Value2.ToString();
            Microsoft.Office.Interop.Excel.Worksheet ws = (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            // Row 1 of the active cell's column is treated as the header that supplies the tag
            // name.
            Microsoft.Office.Interop.Excel.Range h = (Microsoft.Office.Interop.Excel.Range)ws.Cells[1, cell.Column];
            string tagName = h.Value2 == null ? "" : h.Value2.ToString();
            M6Geometry.TagNameValuePair tagNameValuePair = new M6Geometry.TagNameValuePair(tagName, value);
            string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
            // The Auto frame check box state, copied into the add-in by its CheckedChanged
            // handler, is passed through to the select request.
            bool autoFrame = Globals.ThisAddIn.AutoFrame;
            // Stays Guid.Empty when no VEO project is active. Otherwise it is the active project's
            // id, converted from its protobuf form.
            Guid projectGuid = Guid.Empty;
            if (null != Globals.ThisAddIn.ActiveVEOProject)
            {
                projectGuid = m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId);
            }
            // The result of the request is not inspected, so failures from this call are not shown
            // to the user.
            ExternalRequestHelper.RequestSelectTag(tagNameValuePair, viewerURL, Guid.Empty.ToString(), autoFrame, projectGuid, Guid.Empty);
        }


        private void btnTagSelected_Click(object sender, EventArgs e)
        {
            this.TagSelected();
        }

        /// <summary>
        /// Sends the tag pairs found in the current selection to the viewer so they are applied to
        /// the object selected there.
        /// </summary>
        internal void TagSelected()
        {
            Microsoft.Office.Interop.Excel.Range selection = (Microsoft.Office.Interop.Excel.Range)Globals.ThisAddIn.Application.Selection;
            // Fixed at true, so the path taken depends only on whether the active sheet maps to a
            // VEO table.
            bool autoTag = true;
            TagNameValuesType tagNameValues = new TagNameValuesType();
            Microsoft.Office.Interop.Excel.Worksheet ws =
                (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            m6pb_cs.RecordMetadata recordMetaData = null;
            // The worksheet is resolved to a table id and then to a VEO table. A null table means
            // the header-row fallback below is used.
            Guid tableId = Globals.ThisAddIn.GetTableId(ws);
            VEOTable table = Globals.ThisAddIn.getVeoTable(tableId);
            if (autoTag && table != null)
            {
                recordMetaData = table.ActiveMetadata;
                Guid scheamaId = m6pb_cs.Guid.Convert(recordMetaData.Id);
                {
                    // Selection.Row is the top row of the first selected area, so only that single
                    // row supplies values in the metadata path.
                    int cellRow = selection.Row;

                    // Metadata path: each auto-tag field, plus the unique-ID field, gets its tag
                    // name from the schema's default display name and its cell from the column the
                    // table maps to that field.
                    List<int> fieldIndices = getAutoTagFieldList(recordMetaData);
                    foreach (int fieldIndex in fieldIndices)
                    {
                        m6pb_cs.FieldMetadata fieldMetaData = recordMetaData.FieldMetadataList[fieldIndex];
                        string tagName = M6Geometry.ObjectProperties.Record.GetDefaultFieldDisplayName(
                            scheamaId, fieldMetaData);
                        int cellColumn = table.GetColumn(fieldMetaData);
                        // GetColumn returns -1 for fields that have no column on the sheet, and
                        // those fields are skipped.
                        if (cellColumn > -1)
                        {
                            Microsoft.Office.Interop.Excel.Range h = (Microsoft.Office.Interop.Excel.Range)ws.Cells[cellRow, cellColumn];
                            string tagValue = h.Value2 == null ? "" : h.Value2.ToString();
                            // A pair is added only when both the name and the value are non-empty,
                            // so blank cells in the row add nothing.
                            if (tagName.Length > 0 && tagValue.Length > 0)
                            {
                                M6Geometry.TagNameValuePair tagNameValuePair = new M6Geometry.TagNameValuePair(tagName, tagValue);
                                tagNameValues.Add(tagNameValuePair);
                            }
                        }
                    }
                }
            }

            // Header-row path: each area contributes its first row only, and every column in that
            // area takes its tag name from row 1. Example: a selection of B3:D6 reads B3, C3 and
            // D3, with names from B1, C1 and D1.
            if (!(autoTag && table != null))
            {
                //Don't know what column to associate with value in cell
                foreach (Microsoft.Office.Interop.Excel.Range area in selection.Areas)
                {
                    int firstRow = area.Row;
                    int firstColumn = area.Column;
                    int numColumns = area.Columns.Count;
                    for (int n = firstColumn; n < (firstColumn + numColumns); n++)
                    {
                        Microsoft.Office.Interop.Excel.Range h = (Microsoft.Office.Interop.Excel.Range)ws.Cells[1, n];
                        string tagName = h.Value2 == null ? "" : h.Value2.ToString();
                        Microsoft.Office.Interop.Excel.Range c = (Microsoft.Office.Interop.Excel.Range)ws.Cells[firstRow, n];
                        string tagValue = c.Value2 == null ? "" : c.Value2.ToString();
                        if (tagName.Length > 0 && tagValue.Length > 0)
                        {
                            M6Geometry.TagNameValuePair tagNameValuePair = new M6Geometry.TagNameValuePair(tagName, tagValue);
                            tagNameValues.Add(tagNameValuePair);
                        }
                    }
                }
            }
            // Every pair gathered from either path goes out in one request. If no non-empty pair
            // was found, nothing is sent and the user is told so.
            if (tagNameValues.Count > 0)
            {
                string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
                Guid projectGuid = Guid.Empty;
                if (null != Globals.ThisAddIn.ActiveVEOProject)
                {
                    projectGuid = m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId);
                }
                ExternalRequestHelperResult res = ExternalRequestHelper.RequestTagSelected(tagNameValues, viewerURL, Guid.Empty.ToString(), true, projectGuid, Guid.Empty);
                if (res.Success)
                {
                    this.Log(res.Response);
                    return;
                }
                System.Windows.Forms.MessageBox.Show(res.ErrorMessage);
                return;

            }
            System.Windows.Forms.MessageBox.Show("Unable to determine tag name/value(s)");
        }

        private void btnBatchAutoTag_Click(object sender, EventArgs e)
        {
            BatchAutoTag();
        }

        /// <summary>
        /// Tags viewer objects row by row. For each row of the selection, the unique-ID cell
        /// identifies the object, and the row's auto-tag columns supply the tags to apply.
        /// </summary>
        internal void BatchAutoTag()
        {
            Log("starting Batch Auto Tag...");
            DateTime start = DateTime.Now;
            Microsoft.Office.Interop.Excel.Worksheet ws =
                (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            Guid tableId = Globals.ThisAddIn.GetTableId(ws);
            VEOTable table = Globals.ThisAddIn.getVeoTable(tableId);
            // Returns without a message when the sheet has no VEO table. Only the starting log
            // line shows in that case.
            if (null == table)
            {
                return;
            }
            m6pb_cs.RecordMetadata recordMetaData = table.ActiveMetadata;
            Guid assetSchemaId = m6pb_cs.Guid.Convert(recordMetaData.Id);
            m6pb_cs.FieldMetadata uniqueIdFieldMetaData = null;
            // The unique-ID field is found in one of two ways. Newer schemas list field indices in
            // RecordTableInfo.UniqueIdTagList, and only the first entry is used. Older schemas
            // store a single index in the deprecated field, where a negative value means none.
            if (recordMetaData.HasRecordTableInfo)
            {
                m6pb_cs.RecordTableInfo rti = recordMetaData.RecordTableInfo;
                if (rti.UniqueIdTagCount == 0)
                {
                    System.Windows.Forms.MessageBox.Show("This schema (\"" + recordMetaData.RecordTypeName + "\") does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFieldMetaData = recordMetaData.FieldMetadataList[rti.UniqueIdTagList[0]];
            }
            else
            {
                int uniqueIdTagIdx = recordMetaData.DEPRECATEDAssetTagField;
                if (uniqueIdTagIdx < 0)
                {
                    System.Windows.Forms.MessageBox.Show("This schema (\"" + recordMetaData.RecordTypeName + "\") has no RecordTableInfo and does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFieldMetaData = recordMetaData.FieldMetadataList[uniqueIdTagIdx];
            }
            string uniqueIdFieldDefaultDisplayName = M6Geometry.ObjectProperties.Record.GetDefaultFieldDisplayName(assetSchemaId, uniqueIdFieldMetaData);

            // -1 means the unique-ID field has no column on this sheet. Without that column no row
            // can be matched, so the batch stops.
            int uniqueIdColumn = table.GetColumn(uniqueIdFieldMetaData);
            if (-1 == uniqueIdColumn)
            {
                System.Windows.Forms.MessageBox.Show("Cannot determine Unique ID column.", "Error");
                return;
            }
            Microsoft.Office.Interop.Excel.Range selection = (Microsoft.Office.Interop.Excel.Range)Globals.ThisAddIn.Application.Selection;
            List<string> missingIds = new List<string>();
            // Every row of every selected area is visited, including row 1 if it is selected.
            // Example: a selection of A2:F4 plus A10 visits rows 2, 3, 4 and 10.
            foreach (Microsoft.Office.Interop.Excel.Range area in selection.Areas)
            {
                foreach (Microsoft.Office.Interop.Excel.Range h in area.Rows)
                {
                    int cellRow = h.Row;
                    Microsoft.Office.Interop.Excel.Range c = (Microsoft.Office.Interop.Excel.Range)ws.Cells[cellRow, uniqueIdColumn];
                    // An empty unique-ID cell is still sent, with an empty string as its value.
                    string uniqueIdTagValue = c.Value2 == null ? "" : c.Value2.ToString();
                    M6Geometry.TagNameValuePair uniqueIdTagNameValue = new M6Geometry.TagNameValuePair(uniqueIdFieldDefaultDisplayName, uniqueIdTagValue);
                    TagNameValuesType autoTagNameValues = new TagNameValuesType();
                    {
                        // The field list depends only on the metadata, so every row gets the same
                        // list. The unique-ID field is then excluded from it by comparing Index
                        // values.
                        List<int> fieldIndices = getAutoTagFieldList(recordMetaData);
                        foreach (int fieldIndex in fieldIndices)
                        {
                            m6pb_cs.FieldMetadata fieldMetaData = recordMetaData.FieldMetadataList[fieldIndex];
                            if (fieldMetaData.Index != uniqueIdFieldMetaData.Index)
                            {
                                string tagName = M6Geometry.ObjectProperties.Record.GetDefaultFieldDisplayName(assetSchemaId, fieldMetaData);
                                int cellColumn = table.GetColumn(fieldMetaData);
                                if (cellColumn > -1)
                                {
                                    Microsoft.Office.Interop.Excel.Range t = (Microsoft.Office.Interop.Excel.Range)ws.Cells[cellRow, cellColumn];
                                    string tagValue = t.Value2 == null ? "" : t.Value2.ToString();
                                    // Unlike TagSelected, only the tag name must be non-empty
                                    // here. Empty cell values are sent, so the viewer receives the
                                    // empty value for that tag.
                                    if (tagName.Length > 0)
                                    {
                                        M6Geometry.TagNameValuePair tagNameValuePair = new M6Geometry.TagNameValuePair(tagName, tagValue);
                                        autoTagNameValues.Add(tagNameValuePair);
                                    }
                                }
                            }
                        }
                        // A row is skipped without a request when none of its auto-tag fields has
                        // a mapped column.
                        if (autoTagNameValues.Count > 0)
                        {
                            string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
                            ExternalRequestHelperResult res = ExternalRequestHelper.RequestBatchAutoTag(uniqueIdTagNameValue, autoTagNameValues, true, viewerURL, Guid.Empty.ToString(), Globals.ThisAddIn.ActiveVEOProject == null ? Guid.Empty : m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), Guid.Empty);
                            if (res.Success)
                            {
                                this.Log(res.Response);
                            }
                            else if (res.ErrorMessage.StartsWith("UNIQUE ID TAG NOT FOUND:"))
                            {
                                missingIds.Add(res.ErrorMessage.Substring("UNIQUE ID TAG NOT FOUND:".Length));
                            }
                            else
                            {
                                // Any other error stops the whole batch at once. Later rows are
                                // not sent, and neither the skipped-ID summary nor the completion
                                // log line appears.
                                System.Windows.Forms.MessageBox.Show(res.ErrorMessage);
                                return;
                            }
                        }
                    }
                }
            }
            DateTime end = DateTime.Now;
            if (missingIds.Count > 0)
            {
                // Lists each skipped ID on its own line, indented by four spaces, under a heading
                // line.
                StringBuilder s = new StringBuilder();
                s.AppendLine("Skipped the following due to missing unique ids:");
                for (int n = 0; n < missingIds.Count; n++)
                {
                    s.Append("    ");
                    s.AppendLine(missingIds[n]);
                }
                System.Windows.Forms.MessageBox.Show(s.ToString());
            }

            // A DateTime tick is 100 ns. For example, a difference of 25,000,000 ticks gives 2500
            // ms in the log line.
            long timeDelta = end.Ticks - start.Ticks;
            TimeSpan ts = new TimeSpan(timeDelta);
            double elapsedMSec = ts.TotalMilliseconds;
            Log("Batch Complete in " + elapsedMSec + " ms");

        }

        #region Audit
        private void btnAuditLAX_Click(object sender, EventArgs e)
        {
            AuditIdentifiers();
        }
        /// <summary>
        /// Checks every data row of the used range and asks the viewer how many objects carry that
        /// row's unique-ID value. Rows with no match are colored and collected. The missing values
        /// are copied to the clipboard at the end.
        /// </summary>
        public void AuditIdentifiers()
        {
            DateTime start = DateTime.Now;
            Microsoft.Office.Interop.Excel.Worksheet ws =
                (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            Guid tableId = Globals.ThisAddIn.GetTableId(ws);
            VEOTable table = Globals.ThisAddIn.getVeoTable(tableId);
            if (null == table)
            {
                System.Windows.Forms.MessageBox.Show("Active worksheet not associated with VEO.", "Error");
                return;
            }
            m6pb_cs.RecordMetadata recordMetaData = table.ActiveMetadata;
            Guid assetSchemaId = m6pb_cs.Guid.Convert(recordMetaData.Id);
            m6pb_cs.FieldMetadata uniqueIdFieldMetaData = null;
            // Finds the unique-ID field the same way as BatchAutoTag, with the same error messages
            // and the same early returns.
            if (recordMetaData.HasRecordTableInfo)
            {
                m6pb_cs.RecordTableInfo rti = recordMetaData.RecordTableInfo;
                if (rti.UniqueIdTagCount == 0)
                {
                    System.Windows.Forms.MessageBox.Show("This schema (\"" + recordMetaData.RecordTypeName + "\") does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFieldMetaData = recordMetaData.FieldMetadataList[rti.UniqueIdTagList[0]];
            }
            else
            {
                int uniqueIdTagIdx = recordMetaData.DEPRECATEDAssetTagField;
                if (uniqueIdTagIdx < 0)
                {
                    System.Windows.Forms.MessageBox.Show("This schema (\"" + recordMetaData.RecordTypeName + "\") has no RecordTableInfo and does not specify a unique identifier tag/column.", "Error");
                    return;
                }
                uniqueIdFieldMetaData = recordMetaData.FieldMetadataList[uniqueIdTagIdx];
            }
            string uniqueIdFieldDefaultDisplayName = M6Geometry.ObjectProperties.Record.GetDefaultFieldDisplayName(assetSchemaId, uniqueIdFieldMetaData);

            int uniqueIdColumn = table.GetColumn(uniqueIdFieldMetaData);
            if (-1 == uniqueIdColumn)
            {
                System.Windows.Forms.MessageBox.Show("Cannot determine Unique ID column.", "Error");
                return;
            }
            // Holds the row numbers of missing IDs, but only its count is used below. The values
            // themselves are gathered separately in valueList.
            List<int> missingIds = new List<int>();
            StringBuilder valueList = new StringBuilder();
            string viewerURL = Globals.ThisAddIn.GetLocalViewerURL();
            // UsedRange bounds the scan to the occupied area of the sheet rather than the
            // selection. Row numbers in it are absolute sheet rows.
            Microsoft.Office.Interop.Excel.Range r = ws.UsedRange;
            foreach (Microsoft.Office.Interop.Excel.Range area in r.Areas)
            {
                foreach (Microsoft.Office.Interop.Excel.Range h in area.Rows)
                {
                    int cellRow = h.Row;
                    // Row 1 is the header row and is never audited, even when the used range
                    // starts there.
                    if (cellRow > 1)
                    {
                        Microsoft.Office.Interop.Excel.Range c = (Microsoft.Office.Interop.Excel.Range)ws.Cells[cellRow, uniqueIdColumn];
                        string uniqueIdTagValue = c.Value2 == null ? "" : c.Value2.ToString();
                        M6Geometry.TagNameValuePair uniqueIdTagNameValue = new M6Geometry.TagNameValuePair(uniqueIdFieldDefaultDisplayName, uniqueIdTagValue);
                        bool missing = false;
                        // One request is made per row, so the audit time grows with the number of
                        // data rows.
                        ExternalRequestHelperResult res = ExternalRequestHelper.RequestNumObjectsForTag(uniqueIdTagNameValue, viewerURL, Guid.Empty.ToString());
                        if (res.Success)
                        {
                            const string prefix = "NUM TAGS: ";
                            // The first prefix.Length characters are dropped without checking
                            // their text, and the rest is parsed. For example, NUM TAGS: 3 gives
                            // 3, so the row counts as found. A non-numeric rest makes
                            // Convert.ToInt32 throw.
                            String numTagsStr = res.Response.Substring(prefix.Length);
                            int numTags = Convert.ToInt32(numTagsStr);
                            missing = (numTags > 0) ? (false) : (true);
                        }
                        else if (res.ErrorMessage.StartsWith("TAG NOT FOUND"))
                        {
                            missing = true;
                        }
                        else
                        {
                            // Any other error ends the audit at once. Font colors already set on
                            // earlier rows stay, and no summary is shown.
                            System.Windows.Forms.MessageBox.Show(res.ErrorMessage);
                            return;
                        }
                        if (missing)
                        {
                            missingIds.Add(cellRow);
                            // Missing rows get the (255, 0, 0) color on the unique-ID cell. Found
                            // rows get (0, 0, 0), so marks left by an earlier audit are cleared
                            // when an ID now resolves.
                            c.Font.Color = VeoGeneral.VeoUtil.GetExcelColor(255, 0, 0);
                            // One line per missing value. An empty ID still adds a line break, so
                            // the text is never empty when at least one ID is missing.
                            valueList.AppendLine(uniqueIdTagNameValue.TagValue);
                        }
                        else
                        {
                            c.Font.Color = VeoGeneral.VeoUtil.GetExcelColor(0, 0, 0);//black
                        }
                    }
                }
            }

            {
                DateTime end = DateTime.Now;
                long timeDelta = end.Ticks - start.Ticks;
                TimeSpan ts = new TimeSpan(timeDelta);
                double elapsedMSec = ts.TotalMilliseconds;
                Log("Audit Complete in: " + elapsedMSec + " ms");

                if (0 == missingIds.Count)
                {
                    System.Windows.Forms.MessageBox.Show("No missing Unique ID tags.", "Result");
                }
                else
                {

                    // The clipboard receives the newline-separated missing values for pasting
                    // elsewhere.
                    System.Windows.Forms.Clipboard.SetText(valueList.ToString());
                    System.Windows.Forms.MessageBox.Show("Found " + missingIds.Count + " missing Unique ID tags.  (Values copied to clipboard)", "Result");
                }
            }
        }

        #endregion Audit


        /// <summary>
        /// Builds the list of field indices to auto-tag. With RecordTableInfo, it is the auto-tag
        /// list plus the first unique-ID index if that index is not already present; otherwise it
        /// is the deprecated list alone. Example: auto-tag [2, 5] with unique ID [0] gives [2, 5,
        /// 0], and with unique ID [5] stays [2, 5].
        /// </summary>
        private List<int> getAutoTagFieldList(m6pb_cs.RecordMetadata rmd)
        {
            List<int> l = new List<int>();
            if (rmd.HasRecordTableInfo)
            {
                l.AddRange(rmd.RecordTableInfo.AutoTagFieldList);
                if (rmd.RecordTableInfo.UniqueIdTagCount > 0)
                {
                    int index = rmd.RecordTableInfo.UniqueIdTagList[0];
                    // Only the added unique-ID index is checked for duplicates. Repeats already
                    // inside the auto-tag list are kept.
                    if (!l.Contains(index))
                    {
                        l.Add(index);
                    }
                }
            }
            else
            {
                l.AddRange(rmd.DEPRECATEDAutoTagFieldList);
            }
            return l;
        }

        #endregion Methods

        #region ExcelVEOAddIn API for Tag Support
        /// <summary>
        /// Setting Checked raises CheckedChanged only when the value actually changes. That handler
        /// then writes the same value back to Globals.ThisAddIn.AutoSelect.
        /// </summary>
        internal void SetAutoSelect(bool autoSelect)
        {
            this.checkBox_AutoSelectVeoObjects.Checked = autoSelect;
        }

        private void checkBox_AutoSelectVeoObjects_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the check box state into the add-in whenever the user or SetAutoSelect
            // changes it.
            Globals.ThisAddIn.AutoSelect = checkBox_AutoSelectVeoObjects.Checked;
        }

        internal void SetAutoFrame(bool autoFrame)
        {
            // As with SetAutoSelect, the change reaches Globals.ThisAddIn.AutoFrame through the
            // CheckedChanged handler only when the value differs.
            this.checkBox_AutoFrameVeoObjects.Checked = autoFrame;
        }

        private void checkBox_AutoFrameVeoObjects_CheckedChanged(object sender, EventArgs e)
        {
            // ConvertSelectedCellToTagAndSelectInViewer reads this add-in value when it builds a
            // select request.
            Globals.ThisAddIn.AutoFrame = checkBox_AutoFrameVeoObjects.Checked;
        }
        #endregion ExcelVEOAddIn API for Tag Support

    }
}
