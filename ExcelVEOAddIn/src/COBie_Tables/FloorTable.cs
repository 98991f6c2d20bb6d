using Excel = Microsoft.Office.Interop.Excel;
using System;

namespace ExcelVEOAddIn.COBie_Tables
{
    /// <summary>
    /// The Floor sheet. Headers are in row 1, and each ProcessCobieProperty call writes one row,
    /// starting from row 2.
    /// </summary>
    class FloorTable : COBieTable
    {
        /// <summary>
        /// The numeric values are 1-based sheet column indexes. The fixed ranges A1:J1 in
        /// setupFloorSheet assume ten columns in this order.
        /// </summary>
        enum Floor_Column
        {
            /// <summary>
            /// Text(255) A20
            /// </summary>
            Name = 1,
            
            /// <summary>
            /// Text(255) References Contact.[Email]
            /// </summary>
            CreatedBy = 2,

            /// <summary>
            /// Date/Time D(0) YYYY-MM-DD:THH:MM:SS
            /// </summary>
            CreatedOn = 3,

            /// <summary>
            /// Text(255) AAM23
            /// </summary>
            Category = 4,

            /// <summary>
            /// Text(255) Imported from BIM tool brand a contractor. Reference to Document.Name (if any).
            /// </summary>
            ExtSystem = 5,

            /// <summary>
            /// Text(255) Imported from BIM tool name of type of object in BIM tool
			/// </summary>
            ExtObject = 6,

            /// <summary>
            /// Text(255) Imported from BIM tool
            /// </summary>
            ExtIdentifier = 7,

            /// <summary>
            /// Text(255) ETC Excavation, Timber Frame, Introduce decription in comment below table.
			/// </summary>
            Description = 8,

            /// <summary>
            /// Text(255) (User Defined Property in Facility)Absolute height of floor/storey in the units established for the project.
			/// </summary>
            Elevation = 9,

            /// <summary>
            /// Text(255) (User Defined Property in Facility). Height (floor to ceiling) defined as the distance between the elevation of two successive levels.
			/// </summary>
            Height = 10
        }



        // See enum Floor_Column for detail on column names
        enum Floor_Column_FieldNames
        {
            /// <summary>
            /// Member names must match incoming FieldName strings exactly, because Enum.Parse is
            /// case-sensitive here. Values map each field to its column.
            /// </summary>
            property_name = Floor_Column.Name,                      // note special case against IfcBuilding
            created_by = Floor_Column.CreatedBy,                    // note special case against IfcProject
            created_on = Floor_Column.CreatedOn,                    // note special case against IfcProject           
            category = Floor_Column.Category,                       //? DPV_IfcBuildingStorey
            extSystem = Floor_Column.ExtSystem,                     // Properties in excel COBie
            property_group_name = Floor_Column.ExtObject,           // Properties in excel COBie (if HSQL field name needed DPV_IfcBuildingStorey)
            veo_object_id = Floor_Column.ExtIdentifier,             // note special case using the DPV_IfcBuildingStorey Guid
            description = Floor_Column.Description,                 // Properties in excel COBie (if HSQL field name needed DPV_IfcBuildingStorey)
            elevation = Floor_Column.Elevation,                     // Properties in excel COBie (if HSQL field name needed DPV_IfcBuildingStorey)
            height = Floor_Column.Height,                           // Properties in excel COBie (if HSQL field name needed DPV_IfcBuildingStorey)
        }


        /// <summary>
        /// The next row to write. It only ever increases, so rows written earlier are never
        /// overwritten by this instance.
        /// </summary>
        int currentRow_Floor = 2;

        public FloorTable(Guid tableId, Excel.Workbook workbook) :
                base(tableId, "Floor",
                    (Excel.Worksheet)workbook.Worksheets[COBieTable.Sheets.Floor], (int)Floor_Column.ExtIdentifier)
        {
            setupFloorSheet();
        }


        public override void ProcessCobieProperty(M6Geometry.ObjectProperties.ObjectProperty op)
        {
            try
            {
                // The flag is set while cells are written, and the finally block always clears it,
                // along with restoring screen updating and events.
                currentlyProcessingUpdate = true;

                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                m6pb_cs.RecordUIDescriptor recordUiDescriptor = op.GetDefaultRUID();
                for (int i = 0; i < recordUiDescriptor.FieldUiDescriptorCount; i++)
                {
                    m6pb_cs.FieldUIDescriptor fieldUiDescriptor = recordUiDescriptor.GetFieldUiDescriptor(i);
                    m6pb_cs.FieldMetadata field = fieldUiDescriptor.Fmd;
                    m6pb_cs.Field.Builder builder = op.GetField(field);

                    // property_id has no Floor column and is skipped. Any other field name without
                    // an enum member makes Enum.Parse throw. The row counter is then not advanced,
                    // but the flags are still reset.
                    if (field.FieldName.Equals("property_id"))
                    {
                        continue;
                    }

                    Floor_Column_FieldNames cn = (Floor_Column_FieldNames)Enum.Parse(typeof(Floor_Column_FieldNames), field.FieldName);

                   (worksheet.Cells[currentRow_Floor, cn] as Excel.Range).Value2 = M6Geometry.ObjectProperties.Record.GetFieldValueAsExcelObject(builder, fieldUiDescriptor);
                }

                currentRow_Floor++;
            }
            finally
            {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }



        private void setupFloorSheet()
        {
            worksheet.Name = COBieTable.Sheets.Floor.ToString();

            foreach (Floor_Column e in Enum.GetValues(typeof(Floor_Column)))
            {
                (worksheet.Cells[1, (int)e] as Excel.Range).Value2 = Enum.GetName(typeof(Floor_Column), e);
            }

            // Colours are per column: A and C to D required, B foreign key, E to G external
            // reference, H to J required if specified.
            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("C1", "D1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("E1", "G1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("H1", "J1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            worksheet.get_Range("A1", "J1").EntireColumn.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;

            Excel.Range headerRange = worksheet.get_Range("A1", "J1");
            styleHeaderRow(headerRange);
        }
    }
}
