/*
 * Binds one Excel worksheet to a record table: it fills the sheet from record lists or raw arrays,
 * and its UpdateOptimized view turns the sheet into a four-column editor (Field, Display Name,
 * Hidden, Required) for a fixed set of configurable field UI descriptors. Edits in that editor
 * reach HandleSheetChange, which rebuilds activeRuid and submits an ADD_RECORD_UI_DESCRIPTOR
 * project diff; private helpers build CREATE_RECORD, UPDATE_RECORD and DELETE_RECORD diffs from
 * sheet rows in the same way. Selection changes collect object ids from the id column and notify
 * registered listeners. The settingCellValue and currentlyProcessingUpdate flags make change
 * handling ignore cell writes made by this code, and fuidIndexs, filled by UpdateOptimized, must
 * exist before HandleSheetChange can map a row back to a descriptor. ClearPendingChange records
 * activeRuid as RollbackRuid, which Rollback restores before redrawing the editor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using M6Geometry;
using M6Geometry.ObjectProperties;
using RecordUIDescriptor = m6pb_cs.RecordUIDescriptor;
using RecordMetadata = m6pb_cs.RecordMetadata;
using FieldMetadata = m6pb_cs.FieldMetadata;
using FieldUIDescriptor = m6pb_cs.FieldUIDescriptor;
using Record = M6Geometry.ObjectProperties.Record;
using Field = m6pb_cs.Field;
using Guid = System.Guid;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using VeoGeneral;
using M6Geometry.Utility;

namespace ExcelVEOAddIn {
    /// <summary>
    /// Holds the sheet-side state for one table: which columns carry ids, where the next data row
    /// goes, the records shown keyed by instance id, and the descriptor currently shown.
    /// </summary>
    public class VEOConfigTable {
        private Guid tableId;
        private string tableName;
        private Worksheet worksheet;
        /// <summary>
        /// One-based Excel column holding each row's record id; Update moves it to the column of
        /// the instance-id field, or of FMD_PROPERTY_ID when the metadata has no instance-id field.
        /// </summary>
        private int columnIndexUsedForPropertyId = 1;
        /// <summary>
        /// One-based column of the VEO object id; -1 means none is known, and
        /// HandleSheetSelectionChange then skips id collection and listener notification.
        /// </summary>
        private int columnIndexUsedForVeoObjectId = -1;
        /// <summary>
        /// Indexed by sheet row number; each entry is the descriptor position edited on that row,
        /// or -1 for the header and rows with no editable descriptor.
        /// </summary>
        private int[] fuidIndexs;
        /// <summary>
        /// Next free sheet row for appended data; 1 means the sheet is empty and the header still
        /// has to be written.
        /// </summary>
        private int highestRow = 1;
        /// <summary>
        /// Inclusive column range autofitted by UpdateOptimized and by the array form of Update.
        /// </summary>
        private int colNumMin = 1;
        private int colNumMax = 1;
        /// <summary>
        /// Records currently on the sheet keyed by InstanceId; a repeated id replaces the earlier
        /// record, and deletions are detected by comparing this map with the ids still visible.
        /// </summary>
        private Dictionary<Guid, Record> objectPropertyMap = new Dictionary<Guid, Record>();
        /// <summary>
        /// Object id strings of the current selection, in the order first seen and without
        /// duplicates; each was checked to parse as a Guid before being added.
        /// </summary>
        private List<string> selectedVeoObjectIdStrings = new List<string>();
        private List<VEOTableListener> veoTableListenerList = new List<VEOTableListener>();

        /// <summary>
        /// Raised while this code writes cells itself so that HandleSheetChange ignores the change
        /// events those writes raise.
        /// </summary>
        private bool settingCellValue;
        /// <summary>
        /// Raised for the length of a bulk fill; HandleSheetChange returns at once while it is set.
        /// </summary>
        private bool currentlyProcessingUpdate;
        /// <summary>
        /// (row, column) pairs of every cell the user changed, recorded even when the change is
        /// rejected, so ClearPendingChange can reset their formatting; the same cell may appear
        /// more than once.
        /// </summary>
        private List<KeyValuePair<int, int>> modifiedCells = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Only descriptors whose field name is in this list get a row in the UpdateOptimized
        /// editor.
        /// </summary>
        private List<String> configurableFieldNames = new List<String> { "FMD_PERMIT_NUM", "FMD_DRAWING_NUM", "FMD_CHANGE_ORDER",
            "FMD_TIO_REF_NUM", "FMD_INCREMENT", "FMD_CSI_SPEC_SECTION", "FMD_RFI", "FMD_SPATIAL_NODE_LOCATION" };

        private RecordMetadata activeMetadata;
        private RecordUIDescriptor activeRuid;
        /// <summary>
        /// Selections wider than this many columns are treated as whole-row operations:
        /// insertNewRow adds an empty record and updateRecord refuses the edit.
        /// </summary>
        private int MAX_COLUMN_COUNT = 1000;
        /// <summary>
        /// Row count of the used range as of the last write by this class.
        /// </summary>
        private int lastKnownRowCount = 0;

        /// <summary>
        /// Takes id, name and default descriptor from the metadata, marks the sheet tab yellow, and
        /// precomputes the fill colour (RGB 255, 255, 0) used for edited cells.
        /// </summary>
        public VEOConfigTable(RecordMetadata rmd, Worksheet worksheet) {
            activeMetadata = rmd;
            tableId = m6pb_cs.Guid.Convert(rmd.Id);
            tableName = rmd.RecordTypeName;
            this.worksheet = worksheet;
            activeRuid = rmd.DefaultRuid;
            worksheet.Tab.Color = VeoUtil.GetExcelColor(Color.Yellow);
            excelColor_EditedCell = VeoUtil.GetExcelColor(255, 255, 0);
        }

        public RecordMetadata ActiveMetadata {
            get { return activeMetadata; }
            set { activeMetadata = value; }
        }

        /// <summary>
        /// Write-only; readers see the descriptor only through the editor and GetColumn.
        /// </summary>
        public RecordUIDescriptor ActiveRuid {
            set { activeRuid = value; }
        }

        /// <summary>
        /// Descriptor to return to on Rollback; set by ClearPendingChange to the descriptor in
        /// force at that moment.
        /// </summary>
        public RecordUIDescriptor RollbackRuid { get; set; }


        /// <summary>
        /// A listener already registered is not added twice, so it is notified once per selection
        /// change.
        /// </summary>
        public void AddVEOTableListener(VEOTableListener listener) {
            if (!veoTableListenerList.Contains(listener)) {
                veoTableListenerList.Add(listener);
            }
        }

        public void RemoveVEOTableListener(VEOTableListener listener) {
            veoTableListenerList.Remove(listener);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the selection held here.
        /// </summary>
        public List<string> GetSelectedVeoObjectIdList() {
            return new List<string>(selectedVeoObjectIdStrings);
        }

        /// <summary>
        /// Parses each stored id; parsing cannot fail here because HandleSheetSelectionChange only
        /// stores strings that already parsed as Guids.
        /// </summary>
        public List<System.Guid> GetSelectedGuids() {
            List<System.Guid> outList = new List<System.Guid>();
            foreach (string veoId in selectedVeoObjectIdStrings) {
                outList.Add(new System.Guid(veoId));
            }
            return outList;
        }

        public void SetColumnIndexUsedForVeoObjectId(int colIndex) {
            columnIndexUsedForVeoObjectId = colIndex;
        }

        /// <summary>
        /// Writes records one row each, starting at highestRow, with header labels in row 1. Screen
        /// updating and events are off for the whole run and are restored in finally even when a
        /// write throws. When replaceTable is false the rows are appended below existing data, and
        /// a record type seen for the first time in this call adds its labels under the labels
        /// already in row 1.
        /// </summary>
        public void Update(List<Record> objectPropertyList, bool replaceTable) {
            Cursor.Current = Cursors.WaitCursor;
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            Globals.ThisAddIn.Application.EnableEvents = false;
            currentlyProcessingUpdate = true;

            // Types whose header labels this call has already written, so a type that reappears
            // later in the list does not add its labels a second time.
            List<Guid> processedMetadataIdList = new List<Guid>();

            // The object id column is found again from the descriptors below; until then,
            // selection handling treats the sheet as having none.
            columnIndexUsedForVeoObjectId = -1;
            selectedVeoObjectIdStrings.Clear();
            try {
                if (replaceTable) {
                    worksheet.Cells.Clear();
                    objectPropertyMap.Clear();

                    columnIndexUsedForPropertyId = 1;

                    highestRow = 1;
                }
                // Type of the previous record; header and format work runs only when consecutive
                // records differ in type.
                Guid previousRecordMetadataId = Guid.Empty;
                int rowPointer = highestRow;

                // Column widths gathered from descriptors, one-based column to the largest width
                // requested by any type mapped to that column.
                int colNumberStart = 1;
                int maxColumns = 1;
                Dictionary<int, int> excelColToWidthMap = new Dictionary<int, int>();

                foreach (Record r in objectPropertyList) {
                    Guid recordMetadataId = r.GetRecordMetadataId();
                    // activeRuid follows each record's default descriptor, so after the loop it is
                    // the last record's descriptor.
                    activeRuid = r.GetDefaultRUID();

                    if (!previousRecordMetadataId.Equals(recordMetadataId)) {
                        RecordMetadata rmd = r.GetRecordMetadata();

                        // An instance-id field, when the metadata declares one, decides the id
                        // column; FMD_PROPERTY_ID is used only without it.
                        FieldMetadata fmdOfInstanceId = null;
                        if (rmd.HasFieldIndexInstanceId) {
                            fmdOfInstanceId = rmd.GetFieldMetadata(rmd.FieldIndexInstanceId);
                        }

                        int firstCol = 1;
                        for (int i = 0; i < activeRuid.FieldUiDescriptorCount; i++) {
                            FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(i);
                            FieldMetadata fmd = fuid.Fmd;
                            if (fmdOfInstanceId != null) {
                                if (fmdOfInstanceId.Equals(fmd)) {
                                    // Descriptor ColumnIndex is zero-based and Excel columns are
                                    // one-based, hence the +1 used throughout.
                                    columnIndexUsedForPropertyId = fuid.ColumnIndex + 1;
                                }
                            } else if (ObjectProperty.FMD_PROPERTY_ID.Equals(fmd)) {
                                columnIndexUsedForPropertyId = fuid.ColumnIndex + 1;
                            }

                            if (ObjectProperty.FMD_VEO_OBJECT_ID.Equals(fmd)) {
                                columnIndexUsedForVeoObjectId = fuid.ColumnIndex + 1;
                            }

                            // firstCol stays 1, so header labels always go to row 1 whatever row
                            // the data has reached.
                            Worksheet ws = worksheet;
                            Range cell = ws.Cells[firstCol, fuid.ColumnIndex + 1] as Range;

                            // With data already on the sheet the label is appended on a new line,
                            // so several types share row 1. Example: A1 holds "Name" and a second
                            // type maps "Tag" to column 0, so A1 becomes "Name\nTag".
                            if (rowPointer > 1 && firstCol == 1) {
                                // multi record types:
                                if (!processedMetadataIdList.Contains(recordMetadataId)) {
                                    string cellValue = "";
                                    if (cell.Value2 != null) {
                                        cellValue = cell.Value2.ToString();
                                    }
                                    cell.Value2 = cellValue + "\n" + fuid.FieldDisplayName;
                                }
                            } else {
                                cell.Value2 = fuid.FieldDisplayName;
                            }

                            cell.Font.Bold = true;

                            // record excel column width in ruid:
                            if (fuid.HasColumnWidth) {
                                // Keep the widest width any descriptor asks for: widths 12 then 20
                                // for the same column leave 20.
                                if (!excelColToWidthMap.ContainsKey(fuid.ColumnIndex + 1)) {
                                    excelColToWidthMap[fuid.ColumnIndex + 1] = fuid.ColumnWidth;
                                } else if (fuid.ColumnWidth > excelColToWidthMap[fuid.ColumnIndex + 1]) {
                                    excelColToWidthMap[fuid.ColumnIndex + 1] = fuid.ColumnWidth;
                                }
                            }

                            // Every INT32 field gets a date-and-time number format over its entire
                            // column, header row included.
                            if (fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.INT32)) {
                                Range cellInt = ws.Cells[missing, fuid.ColumnIndex + 1] as Range;
                                cellInt.EntireColumn.NumberFormat = "m/d/yyyy  h:mm AM/PM";
                            }

                            // maxColumns counts descriptors rather than reading ColumnIndex, and
                            // it bounds the autofit loop below.
                            if (maxColumns < i + 1) {
                                maxColumns = i + 1;
                            }
                        }

                        // The first header write moves data to row 2; later types keep the current
                        // row because their labels share row 1.
                        if (rowPointer == 1) {
                            rowPointer++;
                        }

                        previousRecordMetadataId = recordMetadataId;

                        if (!processedMetadataIdList.Contains(recordMetadataId)) {
                            processedMetadataIdList.Add(recordMetadataId);
                        }
                    }

                    // One cell per descriptor at its own column; bold and colours from the
                    // descriptor are applied per cell, not per column.
                    for (int i = 0; i < activeRuid.FieldUiDescriptorCount; i++) {
                        FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(i);
                        FieldMetadata fmd = fuid.Fmd;

                        Field.Builder fieldBuilder = r.GetField(fmd);

                        Range range = worksheet.Cells[rowPointer, fuid.ColumnIndex + 1] as Range;
                        range.Value2 = Record.GetFieldValueAsExcelObject(fieldBuilder, fuid);
                        if (fuid.IsBold) {
                            range.Font.Bold = true;
                        }
                        if (fuid.HasColorFg) {
                            range.Font.Color = getExcelColor(fuid.ColorFg);
                        }
                        if (fuid.HasColorBg) {
                            range.Interior.Color = getExcelColor(fuid.ColorBg);
                        }
                    }

                    // The map entry is what later edits and deletions are checked against.
                    objectPropertyMap[r.InstanceId] = r;
                    rowPointer++;
                    // highestRow is kept one past the last written row so the next append starts
                    // below it.
                    if (rowPointer > highestRow) {
                        highestRow = rowPointer;
                    }
                }

                // Autofit columns
                for (int col = colNumberStart; col <= maxColumns; col++) {
                    // Cells[missing, col] gives a range in column col, used only to reach its
                    // entire column.
                    Range range = worksheet.Cells[missing, col] as Range;
                    int width = -1;
                    if (excelColToWidthMap.ContainsKey(col)) {
                        width = excelColToWidthMap[col];
                    }

                    // A stored width wins; otherwise the column is autofitted, and a zero-width
                    // column is first set to width 1 so AutoFit works on a visible column.
                    if (width > -1) {
                        range.EntireColumn.ColumnWidth = width;
                    } else {
                        double a = Convert.ToDouble(range.EntireColumn.ColumnWidth);
                        if (a == 0.0) {
                            range.EntireColumn.ColumnWidth = 1;
                        }
                        range.EntireColumn.AutoFit();
                    }
                }
            } finally {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Cursor.Current = Cursors.Default;
                // Recorded after events are back on, as the row count after this fill.
                lastKnownRowCount = worksheet.UsedRange.Rows.Count;
            }
        }

        /// <summary>
        /// Redraws the sheet as the descriptor editor: header row 1, then one row per configurable
        /// descriptor with field name, display name, and Y/N for hidden and required. Any exception
        /// in the body is swallowed, and the flags and screen updating are restored after the catch
        /// in either case.
        /// </summary>
        public void UpdateOptimized() {
            Cursor.Current = Cursors.WaitCursor;
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            Globals.ThisAddIn.Application.EnableEvents = false;
            currentlyProcessingUpdate = true;

            // Descriptor positions equal to the instance-id field index or listed as primary keys
            // are left out of the editor.
            int parentIdIndex = activeMetadata.FieldIndexInstanceId;
            IList<int> primaryKeys = activeMetadata.RecordTableInfo.PrimaryKeyList;

            try {
                worksheet.Cells.Clear();
                worksheet.Cells.ClearFormats();
                objectPropertyMap.Clear();
                int rowPointer = 1;

                Range cell = worksheet.Cells[rowPointer, 1] as Range;
                cell.Value2 = "Field";
                cell.Font.Bold = true;

                cell = worksheet.Cells[rowPointer, 2] as Range;
                cell.Value2 = "Display Name";
                cell.Font.Bold = true;

                cell = worksheet.Cells[rowPointer, 3] as Range;
                cell.Value2 = "Hidden";
                cell.Font.Bold = true;

                cell = worksheet.Cells[rowPointer, 4] as Range;
                cell.Value2 = "Required";
                cell.Font.Bold = true;

                int count = activeRuid.FieldUiDescriptorCount;
                // Sized count + 2 so that every row from 0 up to the last possible editor row
                // (count + 1) can be indexed; HandleSheetChange relies on this bound.
                fuidIndexs = new int[count + rowPointer + 1];
                for (int k = 0; k < fuidIndexs.Length; k++) {
                    fuidIndexs[k] = -1;
                }

                // Editor rows start under the header, at row 2.
                int i = rowPointer + 1;
                for (int index = 0; index < count; index++) {
                    if (index != parentIdIndex && !primaryKeys.Contains(index)) {
                        FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(index);
                        FieldMetadata fmd = fuid.Fmd;
                        String fmdName = fmd.FieldName;
                        // Example: with ten descriptors where FMD_PERMIT_NUM is position 3 and
                        // FMD_RFI is position 7, row 2 maps to 3, row 3 maps to 7, and every other
                        // entry stays -1.
                        if (configurableFieldNames.Contains(fmdName)) {
                            fuidIndexs[i] = index;

                            Range range = worksheet.Cells[i, 1] as Range;
                            range.Value2 = fmdName;

                            range = worksheet.Cells[i, 2] as Range;
                            range.Value2 = fuid.FieldDisplayName;

                            range = worksheet.Cells[i, 3] as Range;
                            // Booleans are shown as Y/N text, which HandleSheetChange parses back
                            // with VeoUtil.YNToBool.
                            range.Value2 = VeoUtil.BoolToYN(fuid.Hide);

                            range = worksheet.Cells[i, 4] as Range;
                            range.Value2 = VeoUtil.BoolToYN(fuid.Required);
                            i++;
                        }
                    }
                }

                colNumMin = 1;
                colNumMax = 4;
                for (int col = colNumMin; col <= colNumMax; col++) {
                    Range range = worksheet.Cells[missing, col] as Range;
                    range.EntireColumn.AutoFit();
                }
            } catch (Exception) {
                // can be called when user is deleting. Ignore
            }

            currentlyProcessingUpdate = false;
            Globals.ThisAddIn.Application.ScreenUpdating = true;
            Globals.ThisAddIn.Application.EnableEvents = true;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Turns a .NET time pattern into Excel's: "h:mm tt" becomes "h:mm AM/PM".
        /// </summary>
        private string convertFormatStringTime(string p) {
            string newString = p.Replace("tt", "AM/PM");

            return newString;
        }

        /// <summary>
        /// Drops the single quotes .NET uses around literal text: "yyyy'-'MM" becomes "yyyy-MM".
        /// </summary>
        private string convertFormatStringDate(string p) {
            string newString = p.Replace("'", "");

            return newString;
        }

        /// <summary>
        /// Fills a records × descriptors array and assigns it in one range write instead of one
        /// call per cell. Values go to columns 1 through the descriptor count in descriptor order,
        /// not by ColumnIndex. Example: three records and five descriptors starting at row 10 fill
        /// A10:E12.
        /// </summary>
        private Range addRowsOptimized(List<Record> objectPropertyList, RecordUIDescriptor ruid, int startRow) {
            int numRecords = objectPropertyList.Count;
            int numFuids = ruid.FieldUiDescriptorCount;
            object[,] objectArray = new object[numRecords, numFuids];

            for (int i = 0; i < numRecords; i++) {
                for (int f = 0; f < numFuids; f++) {
                    FieldMetadata fmd = ruid.FieldUiDescriptorList[f].Fmd;
                    FieldUIDescriptor fuid = ruid.FieldUiDescriptorList[f];
                    Field.Builder field = objectPropertyList[i].GetField(fmd);
                    object o = Record.GetFieldValueAsExcelObject(field, fuid);
                    objectArray[i, f] = o;
                }

                // Each written record also enters objectPropertyMap, so later edits on these rows
                // pass the id check in updateRecord.
                objectPropertyMap[objectPropertyList[i].InstanceId] = objectPropertyList[i];
            }

            Range cells = worksheet.get_Range(worksheet.Cells[startRow, 1], worksheet.Cells[startRow + numRecords - 1, numFuids]);
            cells.Value2 = objectArray;
            // highestRow grows by the record count whatever startRow was.
            highestRow += objectPropertyList.Count;
            lastKnownRowCount = worksheet.UsedRange.Rows.Count;

            return cells;
        }

        /// <summary>
        /// Writes a raw value block at highestRow in one range assignment. Example: a 3×4 array on
        /// an empty sheet fills A1:D3, highestRow becomes 4 and colNumMax 5. Flags are restored in
        /// finally as in the record-list form.
        /// </summary>
        public void Update(object[,] objectArray, bool replaceTable, bool firstRowIsHeader, bool autoFitColumns) {
            Cursor.Current = Cursors.WaitCursor;

            Globals.ThisAddIn.Application.ScreenUpdating = false;
            Globals.ThisAddIn.Application.EnableEvents = false;
            currentlyProcessingUpdate = true;

            columnIndexUsedForVeoObjectId = -1;
            selectedVeoObjectIdStrings.Clear();
            try {
                if (replaceTable) {
                    worksheet.Cells.Clear();

                    columnIndexUsedForPropertyId = 1;

                    highestRow = 1;
                    colNumMin = 1;
                    colNumMax = 1;
                }
                int rowPointer = highestRow;
                // The bounds are read with GetUpperBound plus one, which counts rows and columns
                // for a zero-based array.
                int maxRows = objectArray.GetUpperBound(0) + 1;
                int maxColumns = objectArray.GetUpperBound(1) + 1;

                // colNumMax is pushed to one past the widest block, so autofit covers one extra
                // column.
                if (maxColumns >= colNumMax) {
                    colNumMax = maxColumns + 1;
                }

                if (maxRows > 0) {
                    Range range = worksheet.get_Range(
                        worksheet.Cells[rowPointer, 1],
                        worksheet.Cells[rowPointer + maxRows - 1, maxColumns]);

                    range.Value2 = objectArray;
                    highestRow += maxRows;

                    // Bolds row 1 even when this block was appended further down.
                    if (firstRowIsHeader) {
                        range = worksheet.get_Range(
                            worksheet.Cells[1, 1],
                            worksheet.Cells[1, maxColumns]);

                        range.Font.Bold = true;
                    }
                }

                // Autofit columns
                if (autoFitColumns) {
                    for (int col = colNumMin; col <= colNumMax; col++) {
                        Range range = worksheet.Cells[missing, col] as Range;
                        // A zero-width column is given width 1 before AutoFit, as in the
                        // record-list form.
                        double a = Convert.ToDouble(range.EntireColumn.ColumnWidth);
                        if (a == 0.0) {
                            range.EntireColumn.ColumnWidth = 1;
                        }
                        range.EntireColumn.AutoFit();
                    }
                }
            } finally {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Cursor.Current = Cursors.Default;
                lastKnownRowCount = worksheet.UsedRange.Rows.Count;
            }
        }

        /// <summary>
        /// Collects object ids from the id column of every selected row, notifies listeners,
        /// optionally asks the viewer to select the objects, and then caches the selected values
        /// and their record ids.
        /// </summary>
        public void HandleSheetSelectionChange(Range Target) {
            int numberRows = worksheet.UsedRange.Rows.Count;
            int range_rowCount = Target.Rows.Count;
            int range_areaCount = Target.Areas.Count;

            Range cells;
            // A single row in one area is used as is; a larger selection keeps only visible cells,
            // so rows hidden by a filter are not collected.
            if (range_rowCount == 1 && range_areaCount == 1) {
                cells = Target;
            } else {
                cells = Target.SpecialCells(XlCellType.xlCellTypeVisible, System.Type.Missing);
            }

            selectedVeoObjectIdStrings.Clear();
            if (columnIndexUsedForVeoObjectId > -1) {
                int areaCount = cells.Areas.Count;
                foreach (Range area in cells.Areas) {
                    foreach (Range row in area.Rows) {
                        Range wholeRow = row.EntireRow;
                        // The id is read from the selected row's id column, whichever columns were
                        // selected.
                        Range cell = wholeRow.Cells[1, columnIndexUsedForVeoObjectId] as Range;
                        int rowIndex = cell.Row;
                        int colIndex = cell.Column;

                        // Rows past the used range end the current area, since they hold no data.
                        if (rowIndex > numberRows) {
                            break;
                        }

                        if (cell.Value2 != null) {
                            try {
                                string veoId = cell.Value2.ToString();

                                // The parse only checks the text; an id that is not a Guid is
                                // reported with its row and column and left out.
                                System.Guid guid = new System.Guid(veoId);
                                if (!selectedVeoObjectIdStrings.Contains(veoId)) {
                                    selectedVeoObjectIdStrings.Add(veoId);
                                }
                            } catch (System.Exception e) {
                                Globals.ThisAddIn.ReportStatus(e.Message + " at row/col " + rowIndex + "/" + colIndex);
                            }
                        }
                    }
                }

                Globals.ThisAddIn.ReportStatus("Selected " + selectedVeoObjectIdStrings.Count + " VEO object id(s)");
                List<System.Guid> objectPropertyIdList = GetSelectedGuids();
                // Listeners receive the table id, the parsed ids and the visible selected cells.
                foreach (VEOTableListener listener in veoTableListenerList) {
                    listener.GuidSelectionChanged(tableId, objectPropertyIdList, cells);
                }
            }

            if (Globals.ThisAddIn.AutoSelect) {
                RequestSelectObjectsOrTagInViewer();
            }

            // endCol holds the exclusive end row of the target, one past its last row.
            int endCol = Target.Row + Target.Rows.Count;
            lastSelectedCellValue = Target.Value2;
            lastSelectedPropertyIdValueMap.Clear();
            // Record ids are cached only when the target covers the id column; otherwise the map
            // stays empty after the Clear above.
            if (columnIndexUsedForPropertyId < Target.Column || columnIndexUsedForPropertyId > Target.Column + Target.Columns.Count - 1) {
                return;
            }

            for (int i = Target.Row; i < endCol; i++) {
                if (i > numberRows) {
                    break;
                }
                Range cell = worksheet.Cells[i, columnIndexUsedForPropertyId] as Range;
                if (cell.Value2 != null) {
                    // Keyed by sheet row; empty id cells are skipped.
                    this.lastSelectedPropertyIdValueMap[i] = cell.Value2;
                }
            }
        }

        /// <summary>
        /// Placeholder passed where Excel takes an optional argument, as in Cells[missing, col].
        /// </summary>
        private object missing = System.Type.Missing;

        /// <summary>
        /// Turns an edit in the descriptor editor into a new descriptor and project diff. It does
        /// nothing without write permission or while this code is writing cells. A rejected Y/N
        /// value shows a message and returns without a diff, leaving the cell coloured.
        /// </summary>
        public void HandleSheetChange(Range Target) {
            if (!Globals.ThisAddIn.CanUserWriteToProject()) {
                return;
            }

            if (this.settingCellValue || this.currentlyProcessingUpdate) {
                return;
            }

            int headerRow = 1;

            try {
                this.settingCellValue = true;

                int row = Target.Row;
                int col = Target.Column;

                // The cell is logged before the checks below so ClearPendingChange resets it even
                // when the edit is ignored.
                modifiedCells.Add(new KeyValuePair<int, int>(row, col));

                int fieldCount = activeRuid.FieldUiDescriptorCount;

                // Accepted edits are in columns 2–4 of editor rows; column 1 holds the field name
                // and is not editable. The bound row <= fieldCount + 1 keeps the row inside
                // fuidIndexs. Example: ten descriptors allow rows 2–11, and rows with -1 are
                // refused.
                if (row == headerRow || row > fieldCount + headerRow || col == 1 || col > 4 || fuidIndexs[row] < 0) {
                    return;
                }

                Target.Interior.Color = VeoUtil.GetExcelColor(Color.Yellow);

                // The new descriptor is built from activeRuid with only this row's descriptor
                // replaced.
                RecordUIDescriptor.Builder ruidBuilder = activeRuid.ToBuilder();

                // Runs once, for the edited row.
                for (int i = row; i < row + 1; i++) {
                    int fuidIndex = fuidIndexs[i];
                    FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(fuidIndex);
                    FieldUIDescriptor.Builder fuidBuilder = fuid.ToBuilder();

                    Range range = worksheet.Cells[i, 2] as Range;
                    // All three editable cells of the row are reread, not only the changed one; an
                    // empty cell throws here and ends up in the catch below.
                    string displayName = ((object)range.Value2).ToString();
                    fuidBuilder.FieldDisplayName = displayName;

                    range = worksheet.Cells[i, 3] as Range;
                    string hideStr = ((object)range.Value2).ToString();
                    bool hide;
                    if (VeoUtil.YNToBool(hideStr, out hide)) {
                        fuidBuilder.Hide = hide;
                    } else {
                        MessageBox.Show("Input not recognized on row " + row + " column 3: " + hideStr);
                        return;
                    }

                    range = worksheet.Cells[i, 4] as Range;
                    string requiredStr = ((object)range.Value2).ToString();
                    bool required;
                    if (VeoUtil.YNToBool(requiredStr, out required)) {
                        fuidBuilder.Required = required;
                    } else {
                        MessageBox.Show("Input not recognized on row " + row + " column 4: " + requiredStr);
                        return;
                    }

                    ruidBuilder.SetFieldUiDescriptor(fuidIndex, fuidBuilder);
                }

                // activeRuid takes the new descriptor before the diff is sent, so GetColumn and
                // later edits already see it.
                activeRuid = ruidBuilder.Build();

                m6pb_cs.ProjectDiff_RecordTable.Builder veoProjectDiffBuilder = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
                veoProjectDiffBuilder.DiffType =
                        m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_RECORD_UI_DESCRIPTOR;
                veoProjectDiffBuilder.TableId = activeMetadata.Id;
                veoProjectDiffBuilder.TableDefinition = activeMetadata;
                // The diff stores the descriptor under the name "default".
                veoProjectDiffBuilder.SetRuidName("default");
                veoProjectDiffBuilder.SetRuid(activeRuid);

                m6pb_cs.ProjectDiff.Builder diffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
                diffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
                diffBuilder.ProjectDiffRecordTable = veoProjectDiffBuilder.Build();
                diffBuilder.SummaryText = "New RUID added";
                diffBuilder.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.ADD_PROJECT_DIFF;

                // Sent with AddOrReplaceProjectDiff, while the row operations below use
                // AddProjectDiff.
                Globals.ThisAddIn.ProjectDiffManager.AddOrReplaceProjectDiff(diffBuilder.Build());
            } catch (Exception e) {
                MessageBox.Show(e.ToString());
                Globals.ThisAddIn.ReportStatus(e.ToString());
            } finally {
                // Always lowered, including after the early returns above.
                settingCellValue = false;
            }
        }

        /// <summary>
        /// Builds a new record with a fresh instance id from the cells of an inserted row and sends
        /// a CREATE_RECORD diff. A full-width insert just past the last data row (record count + 2,
        /// with the header in row 1) is ignored; any other full-width insert adds an empty record.
        /// </summary>
        private void insertNewRow(Range range) {
            int rowNo = range.Row;
            int colNo = range.Column;
            int colCount = range.Columns.Count;

            RecordMetadata rmdStructure = this.ActiveMetadata;
            m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();
            recordBuilder.TypeId = rmdStructure.Id;

            Record record = Record.FromRecord(recordBuilder.Build());
            record.InstanceId = System.Guid.NewGuid();

            string summaryText = "";
            if (colCount > MAX_COLUMN_COUNT) {
                if (rowNo == this.objectPropertyMap.Count + 2) {
                    return;
                } else {
                    summaryText = "Inserted an empty new row.";
                }
            } else {
                if (activeRuid == null) {
                    activeRuid = rmdStructure.DefaultRuid;
                }

                // Each selected column is parsed through the descriptor mapped to it; a value that
                // cannot be parsed is reported and that field is left unset.
                for (int col = colNo; col < colNo + colCount; col++) {
                    FieldUIDescriptor fuid = GetFUIDFromExcelColNum(activeRuid, col);
                    Field.Builder fieldBuilder;
                    try {
                        fieldBuilder = Record.CreateFieldFromExcelValue(
                            (worksheet.Cells[rowNo, col] as Range).Value2, fuid.Fmd, null);
                        record.SetField(fuid.Fmd, fieldBuilder);
                        // The summary keeps only the last field set.
                        summaryText = "Inserted a new row and set field '" + fuid.FieldDisplayName + "' to '"
                            + fieldBuilder.ValueString + "'.";
                    } catch (System.FormatException e) {
                        Globals.ThisAddIn.ReportStatus("Error parsing text to appropriate data type: " + e.Message);
                    }
                }
            }

            range.Interior.Color = excelColor_EditedCell;


            List<Record> recordList = new List<Record>();
            recordList.Add(record);
            // Writes the record back to its row in the default descriptor's layout and registers
            // it in objectPropertyMap.
            this.addRowsOptimized(recordList, record.GetDefaultRUID(), rowNo);

            m6pb_cs.ProjectDiff_RecordTable.Builder veoProjectDiffBuilder = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            veoProjectDiffBuilder.DiffType =
                    m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.CREATE_RECORD;
            veoProjectDiffBuilder.TableId = activeMetadata.Id;
            veoProjectDiffBuilder.TableDefinition = activeMetadata;
            DateTime now = DateTime.Now;
            // Creation info is set after the sheet write but before serialising, so the diff
            // carries it.
            record.SetCreationInfo(Globals.ThisAddIn.NetworkManager.User.UserName,
                m6pb_cs.Guid.Convert(Globals.ThisAddIn.NetworkManager.User.UserId), now);
            m6pb_cs.Record.Builder recordBuilder2 = m6pb_cs.Record.CreateBuilder();
            record.ToRecord(recordBuilder2);
            veoProjectDiffBuilder.AddRow(recordBuilder2);

            m6pb_cs.ProjectDiff.Builder diffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
            diffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            diffBuilder.ProjectDiffRecordTable = veoProjectDiffBuilder.Build();
            diffBuilder.SummaryText = summaryText;
            diffBuilder.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.ADD_PROJECT_DIFF;

            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());
        }

        /// <summary>
        /// Compares one edited row segment with the stored record and sends an UPDATE_RECORD diff
        /// with the changed fields, returning true when a diff is sent. Edits that touch the id
        /// column, leave it empty or use an unknown id are refused with a message and return false.
        /// </summary>
        private bool updateRecord(Range range, int startCol, int numCols, Range recordIdRange) {
            if (numCols > MAX_COLUMN_COUNT) {
                return false;
            }
            // A multi-cell Value2 comes back as a one-based array, hence arr[1, …] below.
            object[,] arr = (object[,])range.Value2;

            if (recordIdRange.Value2 == null
                    || (columnIndexUsedForPropertyId >= startCol && columnIndexUsedForPropertyId <= (startCol + numCols - 1))) {
                MessageBox.Show("Property ID column is not supposed to be changed by users. Your changes will not be saved.", "Error");
                return false;
            }

            Guid objectPropertyId = new Guid(((object)recordIdRange.Value2).ToString());
            if (!this.objectPropertyMap.ContainsKey(objectPropertyId)) {
                MessageBox.Show("Property ID column is not supposed to be changed by users. Your changes will not be saved.", "Error");
                return false;
            }

            Record objectPropertyCopy = this.objectPropertyMap[objectPropertyId];
            if (activeRuid == null) {
                activeRuid = objectPropertyCopy.GetDefaultRUID();
            }

            int col = recordIdRange.Column;
            FieldUIDescriptor fuid = GetFUIDFromExcelColNum(activeRuid, col);

            // The id column's field becomes the primary key of the column update, so the update is
            // addressed by record id.
            int propertyIdIndex = fuid.Fmd.Index;
            Field.Builder field = objectPropertyCopy.GetField(fuid.Fmd);

            m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
            objectPropertyCopy.ToRecord(builder);
            // The stored record is serialised and fed back through Create before its fields are
            // changed.
            objectPropertyCopy.Create(builder.Build());

            bool isPendingChangeChangedInDataBase = false;
            bool isObjectPropertyChanged = false;
            List<FieldMetadata> updatedFieldMetadataList = new List<FieldMetadata>();

            string summary = "";

            m6pb_cs.Column.Builder columnBuilderFirst = m6pb_cs.Column.CreateBuilder();
            columnBuilderFirst.Index = propertyIdIndex;
            columnBuilderFirst.Field = field.Build();

            m6pb_cs.ColumnUpdate.Builder columnUpdateBuilder = m6pb_cs.ColumnUpdate.CreateBuilder();
            columnUpdateBuilder.AddPrimaryKey(columnBuilderFirst);

            // Columns past the descriptor count are ignored. Example: startCol 3, numCols 10 and 6
            // descriptors check columns 3 to 6.
            int lastCellNumber = Math.Min(startCol + numCols, activeRuid.FieldUiDescriptorCount + 1);
            for (int i = startCol; i < lastCellNumber; i++) {
                FieldUIDescriptor fuidSingle = GetFUIDFromExcelColNum(activeRuid, i);
                if (fuidSingle != null) {
                    FieldMetadata fmd = fuidSingle.Fmd;
                    Field.Builder fieldOld = objectPropertyCopy.GetField(fmd);
                    try {
                        // Parsing receives the old field, and a value that cannot be parsed shows
                        // a message and skips the column.
                        Field.Builder fieldNew = Record.CreateFieldFromExcelValue(arr[1, i - startCol + 1], fmd, fieldOld);
                        // Only fields whose parsed value differs are marked, added to the update
                        // and coloured as edited.
                        if (!Record.FieldValuesEqual(fmd, fieldOld, fieldNew)) {
                            // value changed
                            isObjectPropertyChanged = true;
                            updatedFieldMetadataList.Add(fmd);
                            objectPropertyCopy.SetField(fmd, fieldNew);

                            m6pb_cs.Column.Builder columnBuilder = m6pb_cs.Column.CreateBuilder();
                            columnBuilder.Index = fmd.Index;
                            columnBuilder.Field = fieldNew.Build();
                            columnUpdateBuilder.AddUpdate(columnBuilder);

                            Range rangeCell = worksheet.Cells[range.Row, i] as Range;
                            rangeCell.Interior.Color = excelColor_EditedCell;

                            object oldValueObj = Record.GetFieldValueObject(fieldOld);
                            string oldValue = oldValueObj != null ? oldValueObj.ToString() : "null";
                            object newValueObj = Record.GetFieldValueObject(fieldNew);
                            string newValue = newValueObj != null ? newValueObj.ToString().Trim() : "null";
                            if (oldValue == newValue) {
                                isObjectPropertyChanged = false;
                                continue;
                            }

                            // The cell is rewritten with the parsed value's text when it differs,
                            // and settingCellValue is raised first so the write is not taken as a
                            // new edit.
                            if (newValueObj != null && !newValue.Equals(((object)rangeCell.Value2).ToString())) {
                                settingCellValue = true;
                                rangeCell.Value2 = newValue;
                            }

                            summary += "Updated field '" + fuidSingle.FieldDisplayName + "' from '"
                                + oldValue + "' to '" + newValue + "'.";
                        }
                    } catch (System.FormatException e) {
                        MessageBox.Show("Could not convert text to appropriate data type: " + e.Message, "Error");
                    }
                }
            }

            if (isObjectPropertyChanged) {
                m6pb_cs.ProjectDiff_RecordTable.Builder veoProjectDiffBuilder = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
                veoProjectDiffBuilder.DiffType =
                        m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE_RECORD;
                veoProjectDiffBuilder.TableId = activeMetadata.Id;
                veoProjectDiffBuilder.TableDefinition = activeMetadata;
                veoProjectDiffBuilder.AddColumnUpdate(columnUpdateBuilder);

                m6pb_cs.ProjectDiff.Builder diffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
                diffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
                diffBuilder.ProjectDiffRecordTable = veoProjectDiffBuilder.Build();
                diffBuilder.SummaryText = summary;
                diffBuilder.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.ADD_PROJECT_DIFF;

                Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());

                RecordMetadata metadata = objectPropertyCopy.GetRecordMetadata();
                // Editing a field listed as an auto tag field warns the user when WarnOnAutoTag is
                // on; the update itself still goes through.
                if (metadata.HasRecordTableInfo) {
                    m6pb_cs.RecordTableInfo recordtableMetadata = metadata.RecordTableInfo;
                    foreach (FieldMetadata fieldMetadata in updatedFieldMetadataList) {
                        foreach (int autoTagFieldIndex in recordtableMetadata.AutoTagFieldList) {
                            FieldMetadata fmd = metadata.GetFieldMetadata(autoTagFieldIndex);
                            if (fieldMetadata.Equals(fmd) && Globals.ThisAddIn.WarnOnAutoTag) {
                                MessageBox.Show("You have updated an Auto Tag field. In this pre-release version, we do not automatically update " +
                                    "the corresponding tag used by VEO Viewer." +
                                    "You can turn off this warning by unchecking the \"Warn on Auto Tag\" in the Ribbon.", "Warning");
                            }
                        }
                    }
                }

                if (isPendingChangeChangedInDataBase) {
                    settingCellValue = true;
                    range.Value2 = arr;
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Works out which records were removed by comparing objectPropertyMap with the ids still
        /// in the sheet, then sends one DELETE_RECORD diff after the counts agree and, for large
        /// deletions, the user confirms.
        /// </summary>
        private void handleRowDeletion(Range Target, int headerRow) {
            int numberDeletedRows = 0;
            foreach (Range area in Target.Areas) {
                numberDeletedRows += area.Rows.Count;
            }

            // The used range's one-based array is indexed by sheet row and column here, which
            // matches only when the used range starts at A1.
            object[,] objectArray = (object[,])worksheet.UsedRange.Value2;

            int rowNumLowerBound = headerRow + 1;

            // Clone the map: 
            Dictionary<Guid, Record> trashCans = new Dictionary<Guid, Record>(objectPropertyMap);
            for (int i = rowNumLowerBound; i <= worksheet.UsedRange.Rows.Count; i++) {
                if (objectArray[i, columnIndexUsedForPropertyId] != null) {
                    Guid guid = new System.Guid(objectArray[i, columnIndexUsedForPropertyId].ToString());
                    trashCans.Remove(guid);
                }
            }

            List<Guid> pendingDeleteGuidList = Globals.ThisAddIn.ProjectDiffManager.GetObjectPropertyIdListForPendingDeletes(tableId);
            foreach (Guid id in pendingDeleteGuidList) {
                trashCans.Remove(id);
            }

            // The remaining count must equal the deleted row count. Example: ten records, two rows
            // deleted and eight ids still visible leave two, so the deletion proceeds.
            if (trashCans.Count != numberDeletedRows) {
                // Something wrong:
                MessageBox.Show("WARNING: Inconsistent deletion detected. No deletion is made. Please save any changes and"
                    + " re-sync current table. Please contact Northwind Support for any futher assistance.", "VEO Excel Plugin");

                Globals.ThisAddIn.ReportStatus("WARNING: Unexpected number of rows found: " + trashCans.Count
                    + " vs. " + numberDeletedRows + " rows in selection");
                return;
            }

            bool userAlreadyConfirmedDelete = false;
            DialogResult res;
            // Deleting every record always asks; otherwise more than five deletions ask, and a
            // single Yes covers both.
            if (trashCans.Count == objectPropertyMap.Count) {
                res = MessageBox.Show("WARNING: You are about to delete ALL rows in current table. Are you sure?",
                    "VEO Excel Plugin", MessageBoxButtons.YesNo);
                if (res == DialogResult.No) {
                    return;
                }

                userAlreadyConfirmedDelete = true;
            }

            if (trashCans.Count > 5 && !userAlreadyConfirmedDelete) {
                res = MessageBox.Show("WARNING: You are about to delete " + trashCans.Count
                    + " rows in current table. Are you sure?", "VEO Excel Plugin", MessageBoxButtons.YesNo);
                if (res == DialogResult.No) {
                    return;
                }
            }

            m6pb_cs.ProjectDiff_RecordTable.Builder veoProjectDiffBuilder = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            veoProjectDiffBuilder.DiffType =
                    m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE_RECORD;
            veoProjectDiffBuilder.TableId = activeMetadata.Id;
            veoProjectDiffBuilder.TableDefinition = activeMetadata;
            foreach (Record r in trashCans.Values) {
                // Deleted records leave the map too, so later checks see only rows still on the
                // sheet.
                this.objectPropertyMap.Remove(r.InstanceId);

                m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();
                r.ToRecord(recordBuilder);
                veoProjectDiffBuilder.AddRow(recordBuilder);
            }

            m6pb_cs.ProjectDiff.Builder diffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
            diffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            diffBuilder.ProjectDiffRecordTable = veoProjectDiffBuilder.Build();
            diffBuilder.SummaryText = "Deleted " + trashCans.Count + " rows";
            diffBuilder.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.ADD_PROJECT_DIFF;

            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());
        }


        public void HandleDoubleClick(Range Target, ref bool Cancel) {
        }

        /// <summary>
        /// Sends the selected object ids to the local viewer; with none selected, the selected cell
        /// is turned into a tag selection instead.
        /// </summary>
        public void RequestSelectObjectsOrTagInViewer() {
            List<string> selectedIdList = GetSelectedVeoObjectIdList();
            if (selectedIdList.Count == 0) {
                ExcelViewerHelper.ConvertSelectedCellToTagAndSelectInViewer();
                return;
            }

            Guid clientId = new Guid();
            clientId = Guid.Empty;

            string localPath = Globals.ThisAddIn.GetLocalViewerURL();
            bool autoFrame = Globals.ThisAddIn.AutoFrame;
            ExternalRequestHelperResult outcome = ExternalRequestHelper.RequestSelectVeoIdList(selectedIdList, localPath,
                clientId.ToString(), autoFrame, m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), Guid.Empty);
            // Success shows the viewer's response in the status area and failure shows the error
            // in a message box.
            if (outcome.Success) {
                Globals.ThisAddIn.ReportStatus(outcome.Response);
            } else {
                MessageBox.Show(outcome.ErrorMessage);
            }
        }

        /// <summary>
        /// Returns the first descriptor whose zero-based ColumnIndex matches the one-based column,
        /// or null. Example: column 3 matches ColumnIndex 2.
        /// </summary>
        private FieldUIDescriptor GetFUIDFromExcelColNum(RecordUIDescriptor ruid, int excelColNum) {
            for (int i = 0; i < ruid.FieldUiDescriptorCount; i++) {
                FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                if (fuid.ColumnIndex == excelColNum - 1) {
                    return fuid;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by field index, not by metadata object; returns -1 when there is no active
        /// descriptor or no field matches.
        /// </summary>
        public int GetColumn(FieldMetadata fmd) {
            if (activeRuid != null) {
                for (int i = 0; i < activeRuid.FieldUiDescriptorCount; i++) {
                    FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(i);
                    if (fuid.Fmd.Index == fmd.Index) {
                        return fuid.ColumnIndex + 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Linear scan of the shown records; only ObjectProperty records are compared, and the
        /// first match is returned, or null.
        /// </summary>
        public Record getObjectPropertyWithVeoId(System.Guid veoId) {
            foreach (Record record in objectPropertyMap.Values) {
                if (record is ObjectProperty) {
                    ObjectProperty objectProperty = record as ObjectProperty;
                    if (veoId.Equals(objectProperty.VeoObjectId)) {
                        return objectProperty;
                    }
                }
            }

            return null;
        }

        public Worksheet Worksheet {
            get { return worksheet; }
        }

        public Guid TableId { get { return tableId; } }
        public string TableName { get { return tableName; } }

        private int excelColor_EditedCell;

        /// <summary>
        /// The alpha channel of the colour is ignored.
        /// </summary>
        private int getExcelColor(m6pb_cs.RGBA_uint8 c) {
            int red = c.R;
            int yellowish = c.G;
            int blueish = c.B;
            return VeoUtil.GetExcelColor(red, yellowish, blueish);
        }

        /// <summary>
        /// If this sheet is not shown to user
        /// </summary>
        internal void BringToFront() {
            // Activates this sheet only when another one is active.
            Worksheet currSheet = Globals.ThisAddIn.Application.ActiveSheet as Worksheet;
            if (this.worksheet != currSheet) {
                this.worksheet.Activate();
            }
        }

        /// <summary>
        /// Filled by HandleSheetSelectionChange: the selection's raw value and the record id per
        /// selected row number.
        /// </summary>
        private object lastSelectedCellValue = null;
        private Dictionary<int, object> lastSelectedPropertyIdValueMap = new Dictionary<int, object>();

        /// <summary>
        /// Resets the formatting of every cell logged as edited, empties the log, and makes the
        /// current descriptor the rollback point. settingCellValue is held high meanwhile so
        /// HandleSheetChange ignores change events raised during the reset.
        /// </summary>
        internal void ClearPendingChange() {
            settingCellValue = true;
            foreach (KeyValuePair<int, int> p in modifiedCells) {
                int row = p.Key;
                int col = p.Value;
                Range range = worksheet.Cells[row, col] as Range;
                range.ClearFormats();
            }

            modifiedCells.Clear();

            RollbackRuid = activeRuid;
            settingCellValue = false;
        }

        /// <summary>
        /// Restores the descriptor saved by ClearPendingChange and redraws the editor from it.
        /// </summary>
        internal void Rollback() {
            activeRuid = RollbackRuid;
            UpdateOptimized();
        }
    }
}
