using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using m6pb_cs;
using Scaffold_CSharp;
using VeoGeneral;
using Excel = Microsoft.Office.Interop.Excel;
using Guid = System.Guid;
using DateTime = System.DateTime;
using Record = M6Geometry.ObjectProperties.Record;
using Util = m6pb_cs.Guid;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// Maps the records of one record kind to worksheet rows and back. The columns are the kind's
    /// default UI descriptors in column order; the instance id has a column of its own, added at the
    /// end when the descriptors do not show it. Column numbers are 1-based.
    /// </summary>
    class RecordToRowAdapter
    {
        private RecordMetadata recordMetadata;
        private RecordUIDescriptor ruid;
        private List<FieldUIDescriptor> columns = new List<FieldUIDescriptor>();
        private Dictionary<int, Func<FieldMetadata, Field.Builder, Record, bool>> validators = new Dictionary<int, Func<FieldMetadata, Field.Builder, Record, bool>>();
        private FieldMetadata fieldModifiedBy;
        private FieldMetadata fieldModifiedDate;
        private int columnIndexUsedForPropertyId;

        public RecordToRowAdapter(RecordMetadata recordMetadata)
        {
            this.recordMetadata = recordMetadata;
            ruid = recordMetadata.DefaultRuid;
            if (ruid.FieldUiDescriptorCount == 0)
            {
                RecordUIDescriptor.Builder builder = RecordUIDescriptor.CreateBuilder();
                foreach (FieldMetadata fmd in recordMetadata.FieldMetadataList)
                {
                    builder.AddFieldUiDescriptor(new FieldUIDescriptor.Builder { Fmd = fmd, ColumnIndex = builder.FieldUiDescriptorCount }.Build());
                }
                ruid = builder.Build();
            }
            columns = ruid.FieldUiDescriptorList.OrderBy(fuid => fuid.ColumnIndex).ToList();

            int instanceIdField = recordMetadata.HasFieldIndexInstanceId ? recordMetadata.FieldIndexInstanceId : -1;
            columnIndexUsedForPropertyId = columns.FindIndex(fuid => fuid.Fmd.Index == instanceIdField) + 1;
            if (columnIndexUsedForPropertyId == 0)
            {
                columns.Add(null);
                columnIndexUsedForPropertyId = columns.Count;
            }
        }

        public int ColumnCount { get { return columns.Count; } }

        public int ColumnIndexUsedForPropertyId { get { return columnIndexUsedForPropertyId; } }

        /// <summary>
        /// The validator is asked before a changed value of the field is taken; returning false
        /// rejects the value. A later call for the same field replaces the validator.
        /// </summary>
        public void SetValidatorForField(FieldMetadata fmd, Func<FieldMetadata, Field.Builder, Record, bool> validator)
        {
            validators[fmd.Index] = validator;
        }

        /// <summary>The field stamped with the editing user when a row changes; null for none.</summary>
        public void SetFieldModifiedBy(FieldMetadata fmd)
        {
            fieldModifiedBy = fmd;
        }

        /// <summary>The field stamped with the time when a row changes.</summary>
        public void SetFieldModifiedDate(FieldMetadata fmd)
        {
            fieldModifiedDate = fmd;
        }

        private bool isReadOnly(int column)
        {
            FieldUIDescriptor fuid = columns[column - 1];
            return fuid == null || column == columnIndexUsedForPropertyId
                || (fuid.ReadOnly && !Globals.ThisAddIn.AdminCanModifyReadOnly)
                || (fieldModifiedBy != null && fuid.Fmd.Index == fieldModifiedBy.Index)
                || (fieldModifiedDate != null && fuid.Fmd.Index == fieldModifiedDate.Index);
        }

        /// <summary>Editable column headers are shown white, read-only ones grey.</summary>
        public void MarkEditableFields(Excel.Worksheet worksheet, int headerRow)
        {
            for (int column = 1; column <= ColumnCount; column++)
            {
                Excel.Range header = (Excel.Range)worksheet.Cells[headerRow, column];
                Color color = isReadOnly(column) ? Color.LightGray : Color.White;
                header.Interior.Color = VeoUtil.GetExcelColor(color);
            }
        }

        /// <summary>
        /// Writes the header row (display names in bold), gives date columns the short date format
        /// and text columns the text format, applies the descriptors' widths, colours and hidden
        /// flags, and marks the editable columns.
        /// </summary>
        public void PrepareWorksheet(Excel.Worksheet worksheet, int headerRow)
        {
            for (int column = 1; column <= ColumnCount; column++)
            {
                FieldUIDescriptor fuid = columns[column - 1];
                Excel.Range header = (Excel.Range)worksheet.Cells[headerRow, column];
                Excel.Range entireColumn = header.EntireColumn;
                header.Font.Bold = true;
                if (fuid == null)
                {
                    header.Value2 = "Instance Id";
                    continue;
                }
                header.Value2 = fuid.FieldDisplayName.Length > 0 ? fuid.FieldDisplayName : Record.GetDefaultFieldDisplayName(Util.Convert(recordMetadata.Id), fuid.Fmd);
                FieldMetadata.Types.FieldValueStorageType type = fuid.Fmd.ValueStorageType;
                if (type == FieldMetadata.Types.FieldValueStorageType.TIMESTAMP)
                {
                    entireColumn.NumberFormat = ExcelUtil.GetDefaultShortDateFormatString();
                }
                else if (type == FieldMetadata.Types.FieldValueStorageType.STRING || type == FieldMetadata.Types.FieldValueStorageType.TEXT)
                {
                    entireColumn.NumberFormat = "@";
                }
                if (fuid.HasColumnWidth)
                {
                    entireColumn.ColumnWidth = fuid.ColumnWidth;
                }
                if (fuid.HasColorFg)
                {
                    entireColumn.Font.Color = VeoUtil.GetExcelColor(fuid.ColorFg.R, fuid.ColorFg.G, fuid.ColorFg.B);
                }
                if (fuid.HasColorBg)
                {
                    entireColumn.Interior.Color = VeoUtil.GetExcelColor(fuid.ColorBg.R, fuid.ColorBg.G, fuid.ColorBg.B);
                }
                if (fuid.Hide)
                {
                    entireColumn.ColumnWidth = 0;
                }
            }
            MarkEditableFields(worksheet, headerRow);
        }

        /// <summary>Fills row (0-based) of the block with the record's values, one per column.</summary>
        public void LoadRecordIntoRow(ref object[,] objectArray, int row, Record record)
        {
            for (int column = 1; column <= ColumnCount; column++)
            {
                FieldUIDescriptor fuid = columns[column - 1];
                objectArray[row, column - 1] = (column == columnIndexUsedForPropertyId)
                    ? record.InstanceId.ToString()
                    : Record.GetFieldValueAsExcelObject(record.GetField(fuid.Fmd), fuid);
            }
        }

        /// <summary>Shows the selected record in the status bar.</summary>
        public void SelectionChanged(Excel.Range target, Record record)
        {
            Globals.ThisAddIn.ReportStatus(String.Format("{0} record {1}", recordMetadata.RecordTypeName, record.InstanceId));
        }

        /// <summary>
        /// A copy of the record with the values of the changed cells. A value is refused, and its
        /// cell set back, when its column is read-only, it cannot be read as the field's type, or
        /// the field's validator rejects it.
        /// </summary>
        public Record GetUpdatedRecord(Excel.Range range, Record record)
        {
            Record updatedRecord = Record.FromRecord(record.ToRecord(m6pb_cs.Record.CreateBuilder()).Build());
            bool changed = false;
            foreach (Excel.Range cell in range.Cells)
            {
                int column = cell.Column;
                if (column > ColumnCount)
                {
                    continue;
                }
                FieldUIDescriptor fuid = columns[column - 1];
                Field.Builder oldField = fuid == null ? null : record.GetField(fuid.Fmd);
                Field.Builder field = readCell(cell, column, oldField, updatedRecord);
                if (field == null)
                {
                    if (fuid != null)
                    {
                        cell.Value2 = Record.GetFieldValueAsExcelObject(oldField, fuid);
                    }
                    continue;
                }
                if (!Record.FieldValuesEqual(fuid.Fmd, field, oldField))
                {
                    updatedRecord.SetField(fuid.Fmd, field);
                    changed = true;
                }
            }
            if (changed)
            {
                stampModified(updatedRecord);
            }
            return updatedRecord;
        }

        /// <summary>
        /// A new record of this kind with a new instance id, filled from the cells of the row.
        /// Refused values are left empty.
        /// </summary>
        public Record CreateNewRecord(Excel.Range range)
        {
            m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
            builder.TypeId = recordMetadata.Id;
            Record newRecord = Record.FromRecord(builder.Build());
            newRecord.InstanceId = Guid.NewGuid();
            foreach (Excel.Range cell in range.Cells)
            {
                int column = cell.Column;
                if (column > ColumnCount || cell.Value2 == null)
                {
                    continue;
                }
                Field.Builder field = readCell(cell, column, null, newRecord);
                if (field != null)
                {
                    newRecord.SetField(columns[column - 1].Fmd, field);
                }
            }
            stampModified(newRecord);
            return newRecord;
        }

        /// <summary>The cell's value as a field of its column, or null when it is refused.</summary>
        private Field.Builder readCell(Excel.Range cell, int column, Field.Builder oldField, Record record)
        {
            FieldUIDescriptor fuid = columns[column - 1];
            if (column == columnIndexUsedForPropertyId)
            {
                return null;
            }
            Field.Builder field;
            try
            {
                field = Record.CreateFieldFromExcelValue(cell.Value2, fuid.Fmd, oldField, ruid);
            }
            catch (FormatException)
            {
                MessageBox.Show(String.Format("\"{0}\" is not a valid value for {1}.", cell.Value2, fuid.Fmd.FieldName), "VEO Excel Plugin");
                return null;
            }
            if (oldField != null && Record.FieldValuesEqual(fuid.Fmd, field, oldField))
            {
                return field;
            }
            if (isReadOnly(column))
            {
                MessageBox.Show(String.Format("{0} is read-only. Your change will not be saved.", fuid.Fmd.FieldName), "VEO Excel Plugin");
                return null;
            }
            Func<FieldMetadata, Field.Builder, Record, bool> validator;
            if (validators.TryGetValue(fuid.Fmd.Index, out validator) && !validator(fuid.Fmd, field, record))
            {
                return null;
            }
            return field;
        }

        private void stampModified(Record record)
        {
            m6pb_cs.User user = Globals.ThisAddIn.NetworkManager.User;
            if (fieldModifiedBy != null)
            {
                object by = (fieldModifiedBy.ValueStorageType == FieldMetadata.Types.FieldValueStorageType.GUID) ? Util.Convert(user.UserId).ToString() : user.UserName;
                record.SetField(fieldModifiedBy, Record.CreateFieldFromExcelValue(by, fieldModifiedBy, null));
            }
            if (fieldModifiedDate != null)
            {
                record.SetField(fieldModifiedDate, Record.CreateFieldFromExcelValue(DateTime.UtcNow, fieldModifiedDate, null));
            }
        }
    }
}
