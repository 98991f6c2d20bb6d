/*
 * Fills the COBie "Document" worksheet of a workbook, one row per document. The constructor writes
 * a coloured, bordered header row, and data starts on row 2. Object properties and file-info lists
 * are both appended at a shared row counter, so rows from the two sources interleave in call
 * order. Each append turns off screen updating and events while it writes and turns them back on
 * in a finally block, even if a write throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ExcelVEOAddIn;
using Microsoft.Office.Interop.Excel;
using M6Geometry.ObjectProperties;
using M6Geometry.Abstract;
using m6pb_cs;
using ExcelVEOEngine;
using System.Windows.Forms;

namespace ExcelVEOAddIn.COBie_Tables
{
    /// <summary>
    /// Revit parameters are rejected; rows come only from ProcessCobieProperty and
    /// ProcessFileInfoList.
    /// </summary>
    class DocumentTable : COBieTable
    {
        /// <summary>
        /// Next empty data row, shared by both append methods; row 1 holds the headers.
        /// </summary>
        private int currentRow_Document = 2;

        /// <summary>
        /// Values 1 to 15 are the Excel column numbers A to O, and the member names become the
        /// header text.
        /// </summary>
        enum Document_Column
        {
            Name = 1, CreatedBy, CreatedOn, Category, ApprovalBy, Stage, SheetName, RowName, Directory, File, ExtSystem, ExtObject, ExtIdentifier, Description, Reference
        }
        /// <summary>
        /// Matched by position to Document_Column, so a property field lands in the column with the
        /// same number, e.g. veo_object_id = 13 writes to ExtIdentifier (column M).
        /// </summary>
        enum Document_Column_FieldNames
        {
            property_name = 1, created_by, created_on, category, approvalBy, stage, sheetName, rowName, directory, file, extSystem, property_group_name, veo_object_id, description, reference
        }

        public DocumentTable(System.Guid tableId, Workbook workbook)
            : base(tableId, "Document", (Worksheet)workbook.Worksheets.get_Item(COBieTable.Sheets.Document), 13)
        {
            setupDocumentSheet();
        }

        /// <summary>
        /// Always throws, so callers must not send Revit parameters to this table.
        /// </summary>
        public override void ProcessRevitParameter(RevitParameter rp)
        {
            throw new NotSupportedException();
        }

        public override void ProcessCobieProperty(ObjectProperty op)
        {
            try
            {
                // Raised while writing and cleared in the finally block, so cell writes made here
                // can be told apart from user edits.
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                RecordUIDescriptor ruid = op.GetDefaultRUID();
                for (int i = 0; i < ruid.FieldUiDescriptorCount; i++)
                {
                    FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                    FieldMetadata fmd = fuid.Fmd;
                    Field.Builder field = op.GetField(fmd);

                    // property_id has no member in Document_Column_FieldNames, so Enum.Parse would
                    // throw for it.
                    if (fmd.FieldName.Equals("property_id"))
                        continue;

                    // Any other field name that is not an exact member name makes Enum.Parse throw
                    // ArgumentException, which leaves the rest of the row unwritten.
                    Document_Column_FieldNames veo_field_name = (Document_Column_FieldNames)Enum.Parse(typeof(Document_Column_FieldNames), fmd.FieldName);
                    (worksheet.Cells[currentRow_Document, veo_field_name] as Range).Value2 = M6Geometry.ObjectProperties.Record.GetFieldValueAsExcelObject(field, fuid);
                }

                // Advanced only after every field is written, so one property fills exactly one
                // row.
                currentRow_Document++;
            }
            finally
            {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

        /**
         * Writes the headers (first row) to this COBie table.
         */
    private void setupDocumentSheet()
        {
            worksheet.Name = "Document";

            // Header text is the enum member name, written to row 1 at the member's column number.
            foreach (Document_Column col in Enum.GetValues(typeof(Document_Column)))
                (worksheet.Cells[1, col] as Range).Value2 = Enum.GetName(typeof(Document_Column), col);

            //set colors of header cells corresponding to MOU requirements         
            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required; //Name
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey; //CreatedBy
            // Column colours follow the same A to O order as Document_Column, e.g. C to F cover
            // CreatedOn, Category, ApprovalBy and Stage.
            worksheet.get_Range("C1", "F1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("G1", "H1").EntireColumn.Interior.Color = columnColor_foreignKey; 
            worksheet.get_Range("I1", "J1").EntireColumn.Interior.Color = columnColor_required;            //file location col
            worksheet.get_Range("K1", "M1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("N1", "O1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;          //Description and Reference cols
            
            //add borders
            worksheet.get_Range("A1", "O1").EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;

            //style the header row
            Range headerRow = worksheet.get_Range("A1", "O1"); //only style the headers (and don't style empty cells to the right of the headers).
            styleHeaderRow(headerRow);
        }

        /// <summary>
        /// Appends one row per file, filling only Name, Directory, File, ExtSystem, ExtObject and
        /// ExtIdentifier; the other columns stay empty. An empty list writes nothing.
        /// </summary>
        public void ProcessFileInfoList(List<FileInfo> fileInfoList)
        {
            try
            {
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    FileInfo fileInfo = fileInfoList[i];
                    Document_Column column = Document_Column.Name;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = fileInfo.Name;
                    column = Document_Column.Directory;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = fileInfo.LogicalPath;
                    // The file name goes into both the Name and File columns.
                    column = Document_Column.File;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = fileInfo.Name;
                    column = Document_Column.ExtSystem;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = "VEO";
                    // ExtObject holds the file's Id and ExtIdentifier holds its Version, each
                    // converted to a System.Guid and written as its string form.
                    column = Document_Column.ExtObject;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = m6pb_cs.Guid.Convert(fileInfo.Id).ToString();
                    column = Document_Column.ExtIdentifier;
                    (worksheet.Cells[currentRow_Document, column] as Range).Value2 = m6pb_cs.Guid.Convert(fileInfo.Version).ToString();

                    // Moves the shared counter on, so a later ProcessCobieProperty call writes
                    // below these rows.
                    currentRow_Document++;
                }
            }
            finally
            {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }
    }

}
