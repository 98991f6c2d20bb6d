/*
 * Fills the Resource worksheet with one row per property record. The constructor binds the
 * Resource sheet and writes its header row and column colours. Each later ProcessCobieProperty
 * call then writes one record's fields into the current row and moves the row counter down. Field
 * names from the record's metadata are matched to columns through a second enum whose members
 * reuse the column numbers of the first, so the two enums must stay aligned.
 */
using System;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using Guid = System.Guid;
using Microsoft.Office.Interop.Excel;
using M6Geometry.ObjectProperties;

namespace ExcelVEOAddIn.COBie_Tables
{
    class ResourceTable : COBieTable
    {
        /// <summary>
        /// Each value is the 1-based Excel column index of that field, so Name lands in column A
        /// and Description in column H; setupResourceSheet also writes these member names as the
        /// header titles.
        /// </summary>
        private enum Resource_Column
        {
            Name = 1,
            CreatedBy = 2,
            CreatedOn = 3,
            Category = 4,
            ExtSystem = 5,
            ExtObject = 6,
            ExtIdentifier = 7,
            Description = 8
        }

        /// <summary>
        /// This enum is used to convert an EnumName into the name of the excel field.
        /// This is used in place of calling a direct  getName.
        /// </summary>
        private enum Resource_Column_FieldNames
        {
            /// <summary>
            /// Members are named exactly as the metadata field names so that Enum.Parse can find
            /// them; for example "veo_object_id" parses to 7, which is column G, ExtIdentifier.
            /// </summary>
            property_name = Resource_Column.Name,
            created_by = Resource_Column.CreatedBy,
            created_on = Resource_Column.CreatedOn,
            category = Resource_Column.Category,
            extSystem = Resource_Column.ExtSystem,
            property_group_name = Resource_Column.ExtObject,
            veo_object_id = Resource_Column.ExtIdentifier,
            description = Resource_Column.Description
        };

        /// <summary>
        /// Starts at row 2, directly below the header row, and advances by one
        /// per processed property, so each record gets its own row.
        /// </summary>
        int currentRow_Resource = 2;
        #region Constructor
        public ResourceTable(Guid tableId, Workbook workbook)
            : base(tableId, "Resource", (Worksheet)workbook.Worksheets[Sheets.Resource], 7)
        {
            // Header setup runs once here, before any property rows are written below it.
            setupResourceSheet();
        }

        #endregion

        public override void ProcessRevitParameter(RevitParameter rp)
        {
        }
        
        public override void ProcessCobieProperty(ObjectProperty op)
        {
            try
            {
                // Screen updating and events stay off while the cells are written, and the finally
                // block turns them back on even if a field name fails to parse.
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;
                RecordUIDescriptor ruid = op.GetDefaultRUID();
                
                for (int i = 0; i < ruid.FieldUiDescriptorCount; i++)
                {
                    FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                    FieldMetadata fmd = fuid.Fmd;
                    Field.Builder f = op.GetField(fmd);
                    // property_id has no column; any other field name with no matching member
                    // makes Enum.Parse throw, which leaves the row counter unchanged.
                    if(!fmd.FieldName.Equals("property_id"))
                    {
                        //convert the fmd.fieldname to a resource_column_fieldName enum
                        Resource_Column_FieldNames fieldNames =
                            (Resource_Column_FieldNames)Enum.Parse(typeof(Resource_Column_FieldNames), fmd.FieldName);

                        ((Range)worksheet.Cells[currentRow_Resource, fieldNames]).Value2 = 
                            Record.GetFieldValueAsExcelObject(f, fuid);
                    }
                }
                // The counter advances even when the record has no fields, which leaves that row
                // empty.
                currentRow_Resource++;
            }
            finally
            {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

        /// <summary>
        /// - Formats column colors/borders etc.
        /// - Set the name and the top row titles to describe each column.
        /// </summary>
        private void setupResourceSheet()
        {
            // Renames the sheet to the name of the Sheets.Resource enum member.
            worksheet.Name = COBieTable.Sheets.Resource.ToString();
            foreach (Resource_Column rc in Enum.GetValues(typeof(Resource_Column)))
            {
                ((Range)worksheet.Cells[1, rc]).Value2 = System.Enum.GetName(typeof(Resource_Column), rc);
            }

            // Colours mark each column's role: A, C and D required, B foreign key, E to G external
            // reference, and H required if specified.
            worksheet.get_Range("A1", "A1")
                .EntireColumn.Interior.Color = columnColor_required;

            worksheet.get_Range("B1", "B1")
                .EntireColumn.Interior.Color = columnColor_foreignKey;

            worksheet.get_Range("C1", "D1")
                .EntireColumn.Interior.Color = columnColor_required;

            worksheet.get_Range("E1", "G1")
                .EntireColumn.Interior.Color = columnColor_externalReference;

            worksheet.get_Range("H1", "H1")
                .EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;

            worksheet.get_Range("A1", "H1")
                .EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;
            

            Range cobieColumnHeaders = worksheet.get_Range("A1", "H1");
            styleHeaderRow(cobieColumnHeaders);
            
        }
    }
}
