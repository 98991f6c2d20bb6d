/*
 * Base class for a worksheet that mirrors a set of object properties. It tracks which VEO object
 * ids the user selects, sends them to a local viewer, and writes cell edits back into the matching
 * property fields. HandleSheetSelectionChange runs first: it collects the selected VEO ids and
 * snapshots the property-id cells by row. HandleSheetChange then uses that snapshot to undo edits
 * to the property-id column; for other columns it finds the property by the row's id and the field
 * by the column. The settingCellValue and currentlyProcessingUpdate flags are shared with
 * subclasses, so writes made by the code itself do not re-enter the change handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using M6Geometry.ObjectProperties;

namespace ExcelVEOAddIn.COBie_Tables {
    /// <summary>
    /// Subclasses such as ZoneTable choose their worksheet and VEO id column in the constructor and
    /// fill rows through ProcessCobieProperty.
    /// </summary>
    public abstract class COBieTable {
        #region private variables
        private Guid tableId;
        private string tableName;
        /// <summary>
        /// Maps the property id read from a row's property-id cell to the property that
        /// HandleSheetChange edits. A row whose id is not a key here makes the lookup throw, which
        /// the handler catches and reports.
        /// </summary>
        private Dictionary<Guid, ObjectProperty> objectPropertyMap = new Dictionary<Guid, ObjectProperty>();
        /// <summary>
        /// Both column indexes start at -1. A VEO id column of -1 turns off id collection in
        /// HandleSheetSelectionChange.
        /// </summary>
        private int columnIndexUsedForPropertyId = -1;
        private int columnIndexUsedForVeoObjectId = -1;
        /// <summary>
        /// Cleared and refilled on every selection change.
        /// </summary>
        private List<string> selectedVeoObjectIdStrings = new List<string>();
        protected Microsoft.Office.Interop.Excel.Worksheet worksheet;
        protected Microsoft.Office.Interop.Excel.Application ExcelAppObj { get { return worksheet.Application; } }
        #endregion

        public COBieTable(Guid tableId, string tableName, Microsoft.Office.Interop.Excel.Worksheet worksheet, int columnIndexUsedForVeoObjectId) {
            this.tableId = tableId;
            this.tableName = tableName;
            this.worksheet = worksheet;
            this.columnIndexUsedForVeoObjectId = columnIndexUsedForVeoObjectId;
        }

        public virtual void ProcessRevitParameter(RevitParameter rp) { }
        public abstract void ProcessCobieProperty(ObjectProperty op);
        /// <summary>
        /// Returns a new list, so a later selection, which clears the field, does not change what
        /// the caller holds.
        /// </summary>
        public List<string> GetSelectedVeoObjectIdList() { return new List<string>(selectedVeoObjectIdStrings); }

        #region responding to excel events
        /// <summary>
        /// Set while the code writes a cell itself, so HandleSheetChange ignores the Change event
        /// that this write raises.
        /// </summary>
        protected bool settingCellValue = false;
        /// <summary>
        /// Set by subclasses while they fill rows; HandleSheetChange ignores every change during
        /// that time.
        /// </summary>
        protected bool currentlyProcessingUpdate = false;

        public void HandleSheetSelectionChange(Microsoft.Office.Interop.Excel.Range Target) {
            int rowCount = Target.Rows.Count;
            // The used range's row count is the last row worth reading, so selecting whole columns
            // does not walk the entire sheet.
            int bottomRowIndex = ((Microsoft.Office.Interop.Excel._Worksheet)worksheet).UsedRange.Rows.Count;

            // Exclusive end: a selection starting at row 4 with 3 rows gives 7, so rows 4, 5 and 6
            // are read.
            int lastRowInSelection = Target.Row + Target.Rows.Count;

            // build the list of selected VEO object ids
            selectedVeoObjectIdStrings.Clear();
            // A value of -1 means this table has no VEO id column, which skips id collection, the
            // status message and the viewer request.
            if (columnIndexUsedForVeoObjectId > -1) {
                for (int r = Target.Row; r < lastRowInSelection; r++) {
                    if (r > bottomRowIndex) {
                        break;
                    }
                    if (r > 1) { // do not add the column header
                        Microsoft.Office.Interop.Excel.Range cell = ((Microsoft.Office.Interop.Excel._Worksheet)worksheet).Cells[r, columnIndexUsedForVeoObjectId] as Microsoft.Office.Interop.Excel.Range;
                        if (cell.Value2 != null) {
                            try {
                                // Parsing only checks that the text is a GUID; the original string
                                // is what gets stored. A bad value is reported and skipped without
                                // ending the loop.
                                Guid g = new Guid(cell.Value2.ToString());
                                selectedVeoObjectIdStrings.Add(cell.Value2.ToString());
                            } catch (Exception ex) {
                                Globals.ThisAddIn.ReportStatus(ex.Message);
                            }
                        }
                    }
                }
                Globals.ThisAddIn.ReportStatus("Selected " + selectedVeoObjectIdStrings.Count + " VEO object id(s)");

                // When auto-select is on, every selection change immediately forwards the
                // collected ids to the viewer.
                if (Globals.ThisAddIn.AutoSelect) {
                    RequestSelectObjectsInViewer();
                }
            }

            // Cleared on every selection, so HandleSheetChange only restores values captured from
            // the current selection.
            lastSelectedPropertyIdValueMap.Clear();
            // Continues only if the property-id column is at least the first selected column and
            // at most that column plus the column count.
            if (columnIndexUsedForPropertyId < Target.Column || columnIndexUsedForPropertyId > Target.Column + Target.Columns.Count) {
                return; // selection does not include property column
            }
            // save the property okay cell values for the selected rows
            for (int r = Target.Row; r < lastRowInSelection; r++) {
                if (r > bottomRowIndex) {
                    return;
                }
                Microsoft.Office.Interop.Excel.Range cell = ((Microsoft.Office.Interop.Excel._Worksheet)worksheet).Cells[r, columnIndexUsedForPropertyId] as Microsoft.Office.Interop.Excel.Range;
                if (cell.Value2 != null) {
                    // Keyed by Excel row number. Empty cells are not stored, so a later edit to
                    // that row's property-id cell is left as typed.
                    lastSelectedPropertyIdValueMap[r] = cell.Value2;
                }
            }
        }
        /// <summary>
        /// Maps each row number to the property-id cell value seen at the last selection;
        /// HandleSheetChange writes it back when that column is edited.
        /// </summary>
        protected Dictionary<int, object> lastSelectedPropertyIdValueMap = new Dictionary<int, object>();

        /// <summary>
        /// Handle the WorkbookSheet.Change event for this table.
        /// </summary>
        /// <param name="Target">Range object representing the cell(s) that were changed</param>
        public void HandleSheetChange(Microsoft.Office.Interop.Excel.Range Target) {
            // Re-entrancy guard: the writes below set settingCellValue, and Excel raises Change
            // again for each of them.
            if (settingCellValue || currentlyProcessingUpdate) {
                return;
            }
            settingCellValue = false;
            try {
                // Only the top-left cell's row and column are used to find the property and field.
                // A multi-cell edit then fails in getFieldFromExcelValue, which accepts one cell,
                // and the catch reports it.
                int row = Target.Row;
                int col = Target.Column;
                int numRows = Target.Rows.Count;
                int numCols = Target.Columns.Count;

                if (col == columnIndexUsedForPropertyId) { // property has been selected; show the name
                    // The property-id column cannot be edited: the value snapshotted at selection
                    // time is written back, with the flag set so this write does not re-enter.
                    settingCellValue = true;
                    if (lastSelectedPropertyIdValueMap.ContainsKey(row)) {
                        Target.Value2 = lastSelectedPropertyIdValueMap[row];
                    }
                    return;
                } else {
                    // get property id from the first column (that has the property selector)
                    Microsoft.Office.Interop.Excel.Range cellWithPropertyId = ((Microsoft.Office.Interop.Excel._Worksheet)worksheet).Cells[row, columnIndexUsedForPropertyId] as Microsoft.Office.Interop.Excel.Range;
                    if (cellWithPropertyId.Value2 == null) {
                        return;
                    }

                    // The row's property-id cell must hold GUID text. A bad value, or an id
                    // missing from objectPropertyMap, throws into the catch below and leaves the
                    // edit in the cell.
                    Guid key = new Guid(cellWithPropertyId.Value2.ToString());
                    ObjectProperty objectPropertyToBeEdited = objectPropertyMap[key];

                    // find the index of the edited field
                    m6pb_cs.RecordUIDescriptor ruid = objectPropertyToBeEdited.GetDefaultRUID();
                    // Excel column numbers are 1-based, while descriptor column indexes are
                    // 0-based; the helper handles the offset.
                    m6pb_cs.FieldUIDescriptor fuid = GetFUIDFromExcelColNum(ruid, col);
                    if (fuid == null) {
                        Globals.ThisAddIn.ReportStatus("fuid == null");
                        return;
                    }
                    m6pb_cs.Field.Builder oldField;
                    // Read-only fields are restored from the property's current value instead of
                    // being saved.
                    if (fuid.ReadOnly) {
                        settingCellValue = true;
                        oldField = objectPropertyToBeEdited.GetField(fuid.Fmd);
                        // read only, revert to the old value
                        Target.Value2 = Record.GetFieldValueAsExcelObject(oldField, fuid);
                        return;
                    }
                    m6pb_cs.Field.Builder oldFieldItem = objectPropertyToBeEdited.GetField(fuid.Fmd);
                    // The typed value is converted by the field's storage type and stored into the
                    // property; the cell keeps what the user typed.
                    objectPropertyToBeEdited.SetField(fuid.Fmd, getFieldFromExcelValue(Target, fuid.Fmd, oldFieldItem));

                    // For numeric fields, an emptied cell converts to 0 and is stored. The GetType
                    // call here then throws on the null value, and the catch reports it.
                    Globals.ThisAddIn.ReportStatus("row: " + row + "   col: " + col + "\r\n" +
                        "val: " + Target.Value2 + "\r\n" +
                        "type: " + Target.Value2.GetType().ToString() + "\r\n" +
                        "property id:\r\n" + key + "\r\n" +
                        "table id:\r\n" + tableId);
                }
            } catch (Exception e) {
                Globals.ThisAddIn.ReportStatus(e.ToString());
            } finally {
                // The flag only has to cover the cell writes made during this call; clearing it
                // here lets the next user edit through.
                settingCellValue = false;
            }
        }

        /// <summary>
        /// Handle the double-click event on the table.
        /// </summary>
        /// <param name="Target">Range object representing the cell that was double clicked</param>
        /// <param name="Cancel">True if this event should be cancelled, false otherwise</param>
        public void HandleDoubleClick(Microsoft.Office.Interop.Excel.Range Target, ref bool Cancel) {
        }
        #endregion

        #region constants
        /// <summary>
        /// Values run from 0 to 6 in declaration order.
        /// </summary>
        protected enum RevitParameter_FUID_Index {
            property_id,
            veo_object_id,
            property_group_name,
            property_name,
            property_value,
            created_by,
            created_on,
        };
        /// <summary>
        /// Worksheet positions starting at 1; ZoneTable passes Sheets.Zone to Worksheets.get_Item
        /// to pick its sheet.
        /// </summary>
        protected enum Sheets {
            Information = 1,
            Contact = 2,
            Facility = 3,
            Floor = 4,
            Space = 5,
            Zone = 6,
            Type = 7,
            Component = 8,
            System = 9,
            Spare = 10,
            Resource = 11,
            Job = 12,
            Document = 13,
        };

        #region cell colors
        /// <summary>
        /// OLE color values that subclasses assign to Interior.Color of whole columns.
        /// </summary>
        protected int columnColor_required = 0xCCFFFF;
        protected int columnColor_foreignKey = 0x99CCFF;
        protected int columnColor_externalReference = 0xFF99CC;
        protected int columnColor_ifSpecifiedAsRequired = 0xCCFFCC;
        #endregion
        #endregion

        #region helper methods
        private m6pb_cs.Field.Builder getFieldFromExcelValue(Microsoft.Office.Interop.Excel.Range range, m6pb_cs.FieldMetadata fmd, m6pb_cs.Field.Builder fieldBeforeEdit) {
            #region error checking
            // Only a single cell can be converted. Larger ranges throw, and HandleSheetChange
            // catches the exception.
            if (range.Rows.Count != 1 || range.Columns.Count != 1) {
                throw new ArgumentOutOfRangeException();
            }
            #endregion
            // Starts from a builder seeded with the pre-edit field, so values not set below carry
            // over.
            m6pb_cs.Field.Builder newField = m6pb_cs.Field.CreateBuilder(fieldBeforeEdit.Build());

            m6pb_cs.FieldMetadata.Types.FieldValueStorageType storageType = fmd.ValueStorageType;
            // A storage type set on the field itself overrides the one in the metadata.
            if (newField.HasValueStorageType) {
                storageType = newField.ValueStorageType;
            }
            switch (storageType) {
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.STRING:
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.TEXT:
                    // An emptied cell gives a null Value2, so ToString throws here.
                    newField.ValueString = range.Value2.ToString();
                    break;
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.INT:
                    // Excel reports numbers as double, so Convert rounds half to even: 2.5 becomes
                    // 2 and 3.5 becomes 4. A null from an emptied cell becomes 0.
                    newField.ValueInt = Convert.ToInt32(range.Value2);
                    break;
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.LONG:
                    newField.ValueLong = Convert.ToInt64(range.Value2);
                    break;
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.FLOAT:
                    newField.ValueFloat = Convert.ToSingle(range.Value2);
                    break;
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.DOUBLE:
                    newField.ValueDouble = Convert.ToDouble(range.Value2);
                    break;
                case m6pb_cs.FieldMetadata.Types.FieldValueStorageType.GUID:
                    // The cell must hold GUID text; anything else throws FormatException.
                    newField.ValueGuid = m6pb_cs.Guid.Convert(new Guid(range.Value2.ToString()));
                    break;
                default:
                    // Any other storage type aborts the edit, and the caller's catch reports the
                    // message.
                    throw new NotImplementedException("Unknown storage type: " + storageType);
            }
            return newField;
        }

        /// <summary>
        /// Linear search of the record's descriptors. Returns the first one whose 0-based index
        /// equals the 1-based Excel column minus one (column 3 matches ColumnIndex 2), or null when
        /// none does.
        /// </summary>
        private m6pb_cs.FieldUIDescriptor GetFUIDFromExcelColNum(m6pb_cs.RecordUIDescriptor ruid, int excelColNum) {
            for (int i = 0; i < ruid.FieldUiDescriptorCount; i++) {
                m6pb_cs.FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                if (fuid.ColumnIndex == excelColNum - 1) {
                    return fuid;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear scan that returns the first property whose VEO object id equals veoId, or null
        /// when none does.
        /// </summary>
        private ObjectProperty getObjectPropertyWithVeoId(Guid veoId) {
            foreach (ObjectProperty op in objectPropertyMap.Values) {
                if (veoId.Equals(op.VeoObjectId)) {
                    return op;
                }
            }
            return null;
        }
        #endregion

        #region request selection in Viewer methods

        /// <summary>
        /// Sends the current selection to the local viewer; does nothing when no ids were
        /// collected.
        /// </summary>
        public void RequestSelectObjectsInViewer() {
            List<string> ids = GetSelectedVeoObjectIdList();
            if (ids.Count == 0) {
                return; // nothing to do
            }
            bool autoframe = Globals.ThisAddIn.AutoFrame;
            String viewerUrl = Globals.ThisAddIn.GetLocalViewerURL();
            // Sends a copy of the selected ids, the add-in's auto-frame setting and the active
            // project's id.
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestSelectVeoIdList(ids, viewerUrl, Guid.Empty.ToString(), autoframe, m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), Guid.Empty);
            // Success is shown as a status message; failure interrupts the user with a message
            // box.
            if (result.Success) {
                Globals.ThisAddIn.ReportStatus(result.Response);
            } else {
                System.Windows.Forms.MessageBox.Show(result.ErrorMessage);
            }
        }
        #endregion

        #region public properties
        public Guid TableId {
            get { return tableId; }
        }
        public String TableName {
            get { return tableName; }
        }
        public Microsoft.Office.Interop.Excel.Worksheet Worksheet {
            get { return worksheet; }
        }
        #endregion
        #region private helpers
        /// <summary>
        /// Drops alpha and converts RGB to an OLE color, which puts red in the low byte and blue
        /// above green: R=255, G=0, B=0 gives 255.
        /// </summary>
        int getExcelColor(m6pb_cs.RGBA_uint8 c) {
            int r = c.R;
            int g = c.G;
            int b = c.B;
            return System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(r, g, b));
        }
        /// <summary>
        /// Produces a gray, bold, bordered, centered header with text rotated 90 degrees; the
        /// 100-point row height gives the vertical labels room.
        /// </summary>
        protected void styleHeaderRow(Microsoft.Office.Interop.Excel.Range headerRow) {
            headerRow.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightGray);
            headerRow.Font.Bold = true;
            headerRow.Orientation = 90;
            headerRow.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            headerRow.RowHeight = 100;
            headerRow.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
        }

        /// <summary>
        /// Holds Type.Missing for leaving optional COM parameters unset.
        /// </summary>
        protected object missing = Type.Missing;
        #endregion
    }
}
