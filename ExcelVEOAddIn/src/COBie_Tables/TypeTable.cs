namespace ExcelVEOAddIn.COBie_Tables
{
    using System;
    using System.Linq;

    using m6pb_cs;
    using Record = M6Geometry.ObjectProperties.Record;
    using M6Geometry.ObjectProperties;

    using Microsoft.Office.Interop.Excel;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    internal class TypeTable : COBieTable
    {
        /// <summary>
        /// Each value is a 1-based Excel column index running from A to T.
        /// </summary>
        private enum Type_Column
        {
            Name = 1,
            CreatedBy,
            CreatedOn,
            Category,
            Description,
            AssetType,
            Manufacturer,
            ModelNumber,
            WarrantyGuarantorParts,
            WarrantyDurationParts,
            WarrantyGuarantorLabor,
            WarrantyDurationLabor,
            WarrantyDurationUnit,
            ExtSystem,
            ExtObject,
            ExtIdentifier,
            ReplacementCost,
            ExpectedLife,
            DurationUnit,
            WarrantyDescription
        }

        /// <summary>
        /// This order must mirror Type_Column, because a field's position decides which column it
        /// is written to; property_group_name and veo_object_id fill the ExtObject and
        /// ExtIdentifier columns.
        /// </summary>
        private enum Type_Column_FieldNames
        {
            property_name = 1,
            created_by,
            created_on,
            category,
            description,
            assetType,
            manufacturer,
            modelNumber,
            warrantyGuarantorParts,
            warrantyDurationParts,
            warrantyGuarantorLabor,
            warrantyDurationLabor,
            warrantyDurationUnit,
            extSystem,
            property_group_name,
            veo_object_id,
            replacementCost,
            expectedLife,
            durationUnit,
            warrantyDescription
        }

        /// <summary>
        /// The next row to write; it advances once for each property that is processed.
        /// </summary>
        private int currentRow_Type = 2;

        public TypeTable(System.Guid tableId, Workbook workbook)
            : base(tableId, "Type", (Worksheet)workbook.Worksheets[Sheets.Type], 16)
        {
            setupTypeSheet();
        }

        public override void ProcessCobieProperty(ObjectProperty op)
        {

            // disable screen updating while we process the data
            // and also disable events, so the sheet can't affect Revit
            try
            {
                // Events are turned off so that writing to the cells does not set off workbook
                // event handlers.
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                m6pb_cs.RecordUIDescriptor ruid_def = op.GetDefaultRUID();
                // iterate through all the fields in this property
                for (int i = 0; i < ruid_def.FieldUiDescriptorCount; i++)
                {
                    FieldUIDescriptor fuid = ruid_def.GetFieldUiDescriptor(i);
                    FieldMetadata fmd = fuid.Fmd;
                    m6pb_cs.Field.Builder fb = op.GetField(fmd);

                    // We don't ever want to put the property_id from the server database
                    // on a COBie sheet.
                    if (!fmd.FieldName.Equals("property_id"))
                    {
                        // A field name that is not in Type_Column_FieldNames makes Enum.Parse
                        // throw, which stops the row part way through.
                        var colID = (Type_Column_FieldNames)Enum.Parse(typeof(Type_Column_FieldNames), fmd.FieldName);
                        worksheet.Cells[currentRow_Type, colID].Value2 =
                            Record.GetFieldValueAsExcelObject(fb, fuid);
                    }
                }
                // If an exception stops the row, this line is skipped and the next property
                // overwrites the same row.
                currentRow_Type++;
            }
            finally // whether the update fails or succeeds, we still need to
            {       // re-enable screen updating and events
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }


        

        private void setupTypeSheet()
        {
            worksheet.Name = "Type";

            // Iterate over all Pair type columns and add them to the Excel grid
            foreach (Type_Column col in Enum.GetValues(typeof(Type_Column)))
            {
                // The header text is the enum member name as written.
                worksheet.Cells[1, col].Value2 = Enum.GetName(typeof(Type_Column), col);
            }

            // Creat Excel colors based on the source document
            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("C1", "F1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("G1", "G1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("H1", "H1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("I1", "I1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("J1", "J1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("K1", "K1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("L1", "M1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("N1", "P1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("Q1", "T1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            // T is column 20, WarrantyDescription, the last column of Type_Column.
            worksheet.get_Range("A1", "T1").EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;

            // Create a range and use it to put our autofilters on.
            Range sheetHeaderRange = worksheet.get_Range("A1", "T1");
            styleHeaderRow(sheetHeaderRange);
        }

    }
}
