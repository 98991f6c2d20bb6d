/*
 * Builds the Zone worksheet of the COBie set. The constructor takes the workbook's Zone sheet and
 * writes and colors nine column headers. ProcessCobieProperty then appends one row per property,
 * starting below the header. Each field goes into the column numbered by its field name in
 * Zone_Column_FieldNames. The VEO object id column is column 8 (ExtIdentifier), which is also
 * where the veo_object_id field is written.
 */
using System;
using M6Geometry.ObjectProperties;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.COBie_Tables {
    class ZoneTable : COBieTable {
        /// <summary>
        /// Next row to fill. Row 1 holds the headers, and each processed property advances this by
        /// one.
        /// </summary>
        private int currentRow_Zone = 2;

        #region constructor
        /// <summary>
        /// The base constructor runs first, so worksheet is set before setupZoneSheet uses it.
        /// </summary>
        public ZoneTable(Guid tableId, Excel.Workbook workbook)
            : base(tableId, "Zone", (Excel.Worksheet)workbook.Worksheets.get_Item(Sheets.Zone), (int)Zone_Column.ExtIdentifier) {
            setupZoneSheet();
        }
        #endregion
        #region overridden
        public override void ProcessRevitParameter(RevitParameter rp) {
            throw new NotImplementedException();
        }
        public override void ProcessCobieProperty(ObjectProperty op) {
            try {
                // Events and screen updates are off while cells are filled, and the flag also
                // stops HandleSheetChange from treating these writes as user edits. The finally
                // block restores all three, even if a field name fails to parse.
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                m6pb_cs.RecordUIDescriptor ruid = op.GetDefaultRUID();
                for (int i = 0; i < ruid.FieldUiDescriptorCount; i++) {
                    m6pb_cs.FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                    m6pb_cs.FieldMetadata fmd = fuid.Fmd;
                    m6pb_cs.Field.Builder f = op.GetField(fmd);

                    // property_id has no member in Zone_Column_FieldNames, so it is skipped here
                    // rather than letting Enum.Parse throw.
                    if (fmd.FieldName.Equals("property_id")) {
                        continue;
                    }

                    // The field name must match a member exactly; for example, property_group_name
                    // maps to 7, the ExtObject column. An unknown name throws ArgumentException,
                    // which leaves the row partly filled and currentRow_Zone unchanged.
                    Zone_Column_FieldNames val = (Zone_Column_FieldNames)Enum.Parse(typeof(Zone_Column_FieldNames), fmd.FieldName);
                    ((Excel.Range)((Excel.Worksheet)worksheet).Cells[currentRow_Zone, val]).Value2 = Record.GetFieldValueAsExcelObject(f, fuid);
                }
                currentRow_Zone++;
            } finally {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }
        private void setupZoneSheet() {
            worksheet.Name = "Zone";
            // Each column's header is its Zone_Column name; for example, column 1 gets Name and
            // column 8 gets ExtIdentifier.
            foreach (Zone_Column c in Enum.GetValues(typeof(Zone_Column))) {
                ((Excel.Range)((Excel.Worksheet)worksheet).Cells[1, c]).Value2 = Enum.GetName(typeof(Zone_Column), c);
            }
            ((Excel.Range)worksheet.get_Range("A1", "A1").EntireColumn).Interior.Color = columnColor_required;
            ((Excel.Range)worksheet.get_Range("B1", "B1").EntireColumn).Interior.Color = columnColor_foreignKey;
            ((Excel.Range)worksheet.get_Range("C1", "D1").EntireColumn).Interior.Color = columnColor_required;
            ((Excel.Range)worksheet.get_Range("E1", "E1").EntireColumn).Interior.Color = columnColor_foreignKey;
            ((Excel.Range)worksheet.get_Range("F1", "H1").EntireColumn).Interior.Color = columnColor_externalReference;
            ((Excel.Range)worksheet.get_Range("I1", "I1").EntireColumn).Interior.Color = columnColor_ifSpecifiedAsRequired;
            ((Excel.Range)worksheet.get_Range("A1", "I1").EntireColumn).Borders.get_Item(Excel.XlBordersIndex.xlEdgeBottom).LineStyle = Excel.XlLineStyle.xlContinuous;
            {
                Excel.Range headerRow = (Excel.Range)worksheet.get_Range("A1", "I1");
                styleHeaderRow(headerRow);
            }
        }
        #endregion
        /// <summary>
        /// Column numbers from 1 to 9 (A to I). ExtIdentifier (8) is the VEO id column passed to
        /// the base class.
        /// </summary>
        private enum Zone_Column {
            Name = 1,
            CreatedBy,
            CreatedOn,
            Category,
            SpaceNames,
            ExtSystem,
            ExtObject,
            ExtIdentifier,
            Description,
        };
        /// <summary>
        /// Maps field names to the same column numbers as Zone_Column.
        /// </summary>
        private enum Zone_Column_FieldNames {
            property_name = 1,
            created_by,
            created_on,
            category,
            spaceNames,
            extSystem,
            property_group_name,
            veo_object_id,
            description,
        };
    }
}
