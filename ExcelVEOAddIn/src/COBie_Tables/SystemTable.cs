/*
 * Builds the System sheet and appends one row for each COBie property it is given. The constructor
 * writes headers named after the System_Column members and colors each column by kind. Each
 * ProcessCobieProperty call writes one property into the current row. It finds each field's column
 * by parsing the field name into System_Column_FieldNames, then casting to System_Column, so the
 * two enums must keep matching numbers. The row counter lives on the instance and only moves
 * forward after a property is fully written.
 */
using System;
using ExcelVEOAddIn;
using M6Geometry.ObjectProperties;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.COBie_Tables
{
    class SystemTable : COBieTable
    {
        /// <summary>
        /// Row 1 holds the headers, so data starts at row 2.
        /// </summary>
        int currentRow_System = 2;

        public SystemTable(Guid tableId, Excel.Workbook workbook)
            : base(tableId, "System", (Excel.Worksheet)workbook.Worksheets[COBieTable.Sheets.System], 8)
        {
            setupSystemSheet();
        }


        public override void ProcessRevitParameter(M6Geometry.ObjectProperties.RevitParameter rp)
        {
            // Any call throws, so Revit parameters are never written to this sheet.
            throw new NotImplementedException();
        }

        public override void ProcessCobieProperty(M6Geometry.ObjectProperties.ObjectProperty op)
        {
            Excel.Range cellRange;
            try
            {
                // The flag, screen updating and events are reset in the finally block even if a
                // field fails to parse; they are set back to false, true and true whatever they
                // were before.
                currentlyProcessingUpdate = true;

                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                m6pb_cs.RecordUIDescriptor recordUIDescriptor = op.GetDefaultRUID();

                for (int i = 0; i < recordUIDescriptor.FieldUiDescriptorCount; i++)
                {
                    m6pb_cs.FieldUIDescriptor fieldUIDescriptor = recordUIDescriptor.GetFieldUiDescriptor(i);
                    m6pb_cs.FieldMetadata fieldMetadata = fieldUIDescriptor.Fmd;
                    m6pb_cs.Field.Builder field = op.GetField(fieldMetadata);

                    // property_id has no member in System_Column_FieldNames, and Enum.Parse would
                    // throw on it, so it is skipped.
                    if (fieldMetadata.FieldName.Equals("property_id"))
                        continue;


                    // The parse is case-sensitive, and any other unknown field name throws
                    // ArgumentException. The row counter is then not advanced, so cells already
                    // written stay and the next property overwrites that row.
                    System_Column_FieldNames cfn = (System_Column_FieldNames)Enum.Parse(typeof(System_Column_FieldNames), fieldMetadata.FieldName);
                    // Relies on equal numeric values: property_group_name is 7, so it lands in
                    // ExtObject, column G.
                    cellRange = worksheet.Cells[currentRow_System, (System_Column)cfn];
                    cellRange.Value2 = ObjectProperty.GetFieldValueAsExcelObject(field, fieldUIDescriptor);
                }

                currentRow_System++;

            }
            finally
            {
                currentlyProcessingUpdate = false;

                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }


        #region addin

        /// <summary>
        /// Numbers are Excel column indexes starting at 1 (A), so Description is column I; the
        /// member names are also the header text.
        /// </summary>
        private enum System_Column
        {
            Name = 1,
            CreatedBy,
            CreatedOn,
            Category,
            ComponentNames,
            ExtSystem,
            ExtObject,
            ExtIdentifier,
            Description
        };
        /// <summary>
        /// Must keep the same values as System_Column, because the column is found by casting
        /// between them.
        /// </summary>
        private enum System_Column_FieldNames
        {
            property_name = 1,
            created_by,
            created_on,
            category,
            componentNames,
            extSystem,
            property_group_name,
            veo_object_id,
            description
        };


        private void setupSystemSheet()
        {
            worksheet.Name = "System";
            // Set the name of the system table

            foreach (System_Column value in Enum.GetValues(typeof(System_Column)))
                worksheet.Cells[1, value].Value2 = Enum.GetName(typeof(System_Column), value);
            // Individually set each of the columns of the system table, chosen by the enum

            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("C1", "D1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("E1", "E1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("F1", "H1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("I1", "I1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            // set the colors of the columns

            worksheet.get_Range("A1", "I1").EntireColumn.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            // set the border

            {
                // Only the header cells A1 to I1 get the shared header styling, applied after the
                // column fills and borders.
                Excel.Range headerRange = worksheet.get_Range("A1", "I1");
                styleHeaderRow(headerRange);
            }
        }
        #endregion addin



    }
}
