namespace ExcelVEOAddIn.COBie_Tables
{
    using System;
    using System.Linq;

    using m6pb_cs;
    using Record = M6Geometry.ObjectProperties.Record;
    using M6Geometry.ObjectProperties;

    using Microsoft.Office.Interop.Excel;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    internal class JobTable : COBieTable
    {
        /// <summary>
        /// Each value is a 1-based Excel column index, so Name is column A and ResourceNames is
        /// column S.
        /// </summary>
        private enum Job_Column
        {
            Name = 1,
            CreatedBy,
            CreatedOn,
            Category,
            Status,
            TypeName,
            Description,
            Duration,
            DurationUnit,
            Start,
            TaskStartUnit,
            Frequency,
            FrequencyUnit,
            ExtSystem,
            ExtObject,
            ExtIdentifier,
            TaskNumber,
            Priors,
            ResourceNames
        }

        /// <summary>
        /// The names must match the server field names exactly, and each must sit in the same
        /// position as its Job_Column header; property_group_name and veo_object_id fill the
        /// ExtObject and ExtIdentifier columns.
        /// </summary>
        private enum Job_Column_FieldNames
        {
            property_name = 1,
            created_by,
            created_on,
            category,
            status,
            typeName,
            description,
            duration,
            durationUnit,
            start,
            taskStartUnit,
            frequency,
            frequencyUnit,
            extSystem,
            property_group_name,
            veo_object_id,
            taskNumber,
            priors,
            resourceNames
        }

        /// <summary>
        /// The next data row to write; it starts at row 2, under the header row,
        /// and it goes up by one for each property processed.
        /// </summary>
        private int currentRow_Job = 2;

        public JobTable(System.Guid tableId, Workbook workbook)
            : base(tableId, "Job", (Worksheet)workbook.Worksheets[Sheets.Job], 16)
        {
            setupJobSheet();
        }

        public override void ProcessCobieProperty(ObjectProperty op)
        {

            // disable screen updating while we process the data
            // and also disable events, so the sheet can't affect Revit
            try
            {
                // The flag and the disabled events stop the sheet's own change handlers from
                // reacting to these writes.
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
                        // Enum.Parse throws when a field name has no column in the enum, and the
                        // finally block still restores Excel state.
                        var colID = (Job_Column_FieldNames)Enum.Parse(typeof(Job_Column_FieldNames), fmd.FieldName);
                        worksheet.Cells[currentRow_Job, colID].Value2 =
                            Record.GetFieldValueAsExcelObject(fb, fuid);
                    }
                }
                // The row advances only when every field has been written without an exception.
                currentRow_Job++;
            }
            finally // whether the update fails or succeeds, we still need to
            {       // re-enable screen updating and events
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

        private void setupJobSheet()
        {
            worksheet.Name = "Job";

            // Iterate over all Pair type columns and add them to the Excel grid
            foreach (Job_Column col in Enum.GetValues(typeof(Job_Column)))
            {
                // The header text is the enum member name, so renaming a member renames the
                // column.
                worksheet.Cells[1, col].Value2 = Enum.GetName(typeof(Job_Column), col);
            }

            // Creat Excel colors based on the source document
            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            // These letter ranges follow the Job_Column order and must be kept in step if columns
            // are added or moved.
            worksheet.get_Range("C1", "E1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("F1", "F1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("G1", "M1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("N1", "P1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("Q1", "S1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            // S is the last column, index 19, which is ResourceNames.
            worksheet.get_Range("A1", "S1").EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;

            // Create a range and use it to put our autofilters on.
            Range sheetHeaderRange = worksheet.get_Range("A1", "S1");
            styleHeaderRow(sheetHeaderRange);
        }

    }
}
