namespace ExcelVEOAddIn.COBie_Tables
{
    using System;
    using System.Linq;

    using m6pb_cs;
    using Record = M6Geometry.ObjectProperties.Record;
    using M6Geometry.ObjectProperties;

    using Microsoft.Office.Interop.Excel;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    internal class FacilityTable : COBieTable
    {
        /// <summary>
        /// The 1-based column indexes run from A to V, which gives 22 columns.
        /// </summary>
        private enum Facility_Column
        {
            Name = 1,
            CreatedBy,
            CreatedOn,
            Category,
            ProjectName,
            SiteName,
            LinearUnits,
            AreaUnits,
            VolumeUnits,
            CurrencyUnits,
            AreaMeasurement,
            ExtSystem,
            ExtObject,
            ExtIdentifier,
            ExtSiteObject,
            ExtSiteIdentifier,
            ExtFacilityObject,
            ExtFacilityIdentifier,
            Description,
            ProjectDescription,
            SiteDescription,
            Phase
        }

        /// <summary>
        /// The position of each name must match Facility_Column; property_group_name and
        /// veo_object_id fill the ExtObject and ExtIdentifier columns.
        /// </summary>
        private enum Facilty_Column_FieldNames
        {
            property_name = 1,
            created_by,
            created_on,
            category,
            projectName,
            siteName,
            linearUnits,
            areaUnits,
            volumeUnits,
            currencyUnits,
            areaMeasurement,
            extSystem,
            property_group_name,
            veo_object_id,
            extSiteObject,
            extSiteIdentifier,
            extFacilityObject,
            extFacilityIdentifier,
            description,
            projectDescription,
            siteDescription,
            phase
        }

        /// <summary>
        /// The next row to write; it advances only after every field of a property has been
        /// written.
        /// </summary>
        private int currentRow_Facility = 2;

        public FacilityTable(System.Guid tableId, Workbook workbook)
            : base(tableId, "Facility", (Worksheet)workbook.Worksheets[Sheets.Facility], 14)
        {
            setupFacilitySheet();
        }

        public override void ProcessCobieProperty(ObjectProperty op)
        {

            // disable screen updating while we process the data
            // and also disable events, so the sheet can't affect Revit
            try
            {
                // Event handling is suspended while the cells are written, and the finally block
                // restores it whatever the outcome.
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
                        // An unknown field name makes Enum.Parse throw an ArgumentException.
                        var colID = (Facilty_Column_FieldNames)Enum.Parse(typeof(Facilty_Column_FieldNames), fmd.FieldName);
                        worksheet.Cells[currentRow_Facility, colID].Value2 =
                            Record.GetFieldValueAsExcelObject(fb, fuid);
                    }
                }
                currentRow_Facility++;
            }
            finally // whether the update fails or succeeds, we still need to
            {       // re-enable screen updating and events
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

        private void setupFacilitySheet()
        {
            worksheet.Name = "Facility";

            // Iterate over all Pair type columns and add them to the Excel grid
            foreach (Facility_Column col in Enum.GetValues(typeof(Facility_Column)))
            {
                // The header text comes from the enum member names.
                worksheet.Cells[1, col].Value2 = Enum.GetName(typeof(Facility_Column), col);
            }

            // Creat Excel colors based on the source document
            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            // The columns from C to K (CreatedOn to AreaMeasurement) are coloured as required.
            worksheet.get_Range("C1", "K1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("L1", "R1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("S1", "V1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            // V is column 22, Phase, the last column of Facility_Column.
            worksheet.get_Range("A1", "V1").EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;

            // Create a range and use it to put our autofilters on.
            Range sheetHeaderRange = worksheet.get_Range("A1", "V1");
            styleHeaderRow(sheetHeaderRange);
        }

    }
}
