/*
 * Fills a COBie "Space" worksheet with one row per space, taking its data from two kinds of input.
 * The constructor writes the header row from the column enum and colors each column band before
 * any data arrives. ProcessRevitParameter keys rows by VEO object id. The first parameter seen for
 * an object claims the next free row and writes its creation and external-reference cells, and
 * later parameters for that object fill in the same row. ProcessCobieProperty writes a whole
 * record into the next free row. Both methods take rows from the same counter.
 */
using Google.ProtocolBuffers;
using log4net;
using Microsoft.Office.Interop.Excel;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using Guid = System.Guid;
using System;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Collections.Generic;

namespace ExcelVEOAddIn.COBie_Tables
{
    class SpaceTable : COBieTable
    {
        /// <summary>
        /// Values start at 1 and are used directly as Excel column indexes, so Name is column A and
        /// NetArea is column M (13). Reordering members moves data and headers together, but it
        /// breaks the color bands set in setupSpaceSheet.
        /// </summary>
        private enum Space_Column
        {
            Name = 1
            , CreatedBy
            , CreatedOn
            , Category
            , FloorName
            , Description
            , ExtSystem
            , ExtObject
            , ExtIdentifier
            , RoomTag
            , UsableHeight
            , GrossArea
            , NetArea
        }

        /// <summary>
        /// Names must match record field names exactly because ProcessCobieProperty resolves them
        /// with Enum.Parse. Each value equals the Space_Column member at the same position, so
        /// property_group_name lands in column 8 (ExtObject) and veo_object_id in column 9
        /// (ExtIdentifier).
        /// </summary>
        private enum Space_Column_FieldNames{
            property_name = 1
            ,created_by
            , created_on
            , category
            , floorName
            , description
            , extSystem
            , property_group_name
            , veo_object_id
            , roomTag
            , usableHeight
            , grossArea
            , netArea
        }

        private enum Space_Column_RevitParameters
        {
            name = 1
            , property_group_name
            , veo_object_id
        }
        
        /// <summary>
        /// Next unused data row, shared by both processing methods; data starts at row 3.
        /// </summary>
        private int currentRow_Space = 3;
        /// <summary>
        /// Remembers the row given to each VEO object, so every later parameter of the same space
        /// writes into that row.
        /// </summary>
        private Dictionary<Guid, int> Space_ObjectId_Row = new Dictionary<Guid, int>();
        public SpaceTable(Guid tableId, Microsoft.Office.Interop.Excel.Workbook workbook)
            : base(tableId, "Space", (Worksheet)workbook.Worksheets[Sheets.Space], 9)
        {
            // Headers and styling are written during construction, so the sheet is laid out before
            // any processing call.
            setupSpaceSheet(workbook);
        }

        private void setupSpaceSheet(Microsoft.Office.Interop.Excel.Workbook cobieWorkbook)
        {
            worksheet.Name = "Space";

            // Each member's name goes into row 1 at the column equal to its value, so the header
            // text follows the enum exactly.
            foreach (Space_Column e in Enum.GetValues(typeof(Space_Column)))
            {
                worksheet.Cells[1, e].Value2 = Enum.GetName(typeof(Space_Column), e);
            }

            worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("C1", "D1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("E1", "E1").EntireColumn.Interior.Color = columnColor_foreignKey;
            worksheet.get_Range("F1", "F1").EntireColumn.Interior.Color = columnColor_required;
            worksheet.get_Range("G1", "I1").EntireColumn.Interior.Color = columnColor_externalReference;
            worksheet.get_Range("J1", "M1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;
            worksheet.get_Range("A1", "M1").EntireColumn.Borders.LineStyle = XlLineStyle.xlContinuous;

            Range sheetRange = worksheet.get_Range("A1", "M1");
            styleHeaderRow(sheetRange);
        }

        public override void ProcessRevitParameter(RevitParameter rp)
        {
            RecordUIDescriptor ruis = rp.GetDefaultRUID();
            FieldUIDescriptor fuid_param = ruis.GetFieldUiDescriptor((int)pv2.RevitParameterSchemaFieldIds.parameter);
            FieldMetadata fmd_param = fuid_param.Fmd;
            Field.Builder param = rp.GetField(fmd_param);
            Guid objectId = rp.VeoObjectId;
            
            int thisRow;
            // Only the first parameter seen for an object claims a row and writes the per-object
            // cells. Later calls for the same object skip this block.
            if (!Space_ObjectId_Row.TryGetValue(objectId, out thisRow))
            {
                thisRow = currentRow_Space;
                currentRow_Space++;
                Space_ObjectId_Row.Add(objectId, thisRow);
                
                FieldUIDescriptor created_by = ruis.GetFieldUiDescriptor((int)pv2.RevitParameterSchemaFieldIds.created_by);
                FieldMetadata created_by_fmd = created_by.Fmd;
                Field.Builder created_by_field = rp.GetField(created_by_fmd);
                worksheet.Cells[thisRow, Space_Column.CreatedBy].Value2 = Record.GetFieldValueAsExcelObject(created_by_field, created_by);

                FieldUIDescriptor created_on = ruis.GetFieldUiDescriptor((int)pv2.RevitParameterSchemaFieldIds.created_on);
                FieldMetadata created_on_fmd = created_on.Fmd;
                Field.Builder created_on_field = rp.GetField(created_on_fmd);
                worksheet.Cells[thisRow, Space_Column.CreatedOn].Value2 = Record.GetFieldValueAsExcelObject(created_on_field, created_on);

                // These three cells are constants plus the object id, so they are identical for
                // every Revit-sourced row apart from the identifier.
                worksheet.Cells[thisRow, Space_Column.ExtSystem].Value2 = "VEO";
                worksheet.Cells[thisRow, Space_Column.ExtObject].Value2 = "lfcSpace";
                worksheet.Cells[thisRow, Space_Column.ExtIdentifier].Value2 = objectId.ToString();

            }

            Space_Column thisColumn;
            // The parameter's name selects the target column. For example, a parameter named
            // "Area" sends its value to column L (GrossArea). Unmapped names return here after the
            // row was already claimed, so an object with only unmapped parameters still gets a row
            // holding just its creation and external-reference cells.
            switch ((String)Record.GetFieldValueAsExcelObject(param, fuid_param))
            {
                case "Name":
                    thisColumn = Space_Column.Name;
                    break;
                case "Level":
                    thisColumn = Space_Column.FloorName;
                    break;
                case "Comments":
                    thisColumn = Space_Column.Description;
                    break;
                case "Number":
                    thisColumn = Space_Column.RoomTag;
                    break;
                case "Unbounded Height":
                    thisColumn = Space_Column.UsableHeight;
                    break;
                case "Area":
                    thisColumn = Space_Column.GrossArea;
                    break;
                default:
                    return;
            }
            FieldUIDescriptor fuid = ruis.GetFieldUiDescriptor((int)pv2.RevitParameterSchemaFieldIds.value);
            FieldMetadata fmd = fuid.Fmd;
            Field.Builder field = rp.GetField(fmd);
            worksheet.Cells[thisRow, thisColumn].Value2 = Record.GetFieldValueAsExcelObject(field, fuid);
        }

        public override void ProcessCobieProperty(global::M6Geometry.ObjectProperties.ObjectProperty op)
        {

            try
            {
                // The flag is set and Excel screen updating and events are turned off while cells
                // are written. The finally block restores them even if Enum.Parse throws on an
                // unknown field name.
                currentlyProcessingUpdate = true;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;
                RecordUIDescriptor ruis = op.GetDefaultRUID();

                for (int i = 0; i < ruis.FieldUiDescriptorCount; i++)
                {
                    FieldUIDescriptor field_uid = ruis.GetFieldUiDescriptor(i);
                    FieldMetadata field_fmd = field_uid.Fmd;
                    Field.Builder field = op.GetField(field_fmd);

                    // property_id is skipped because it has no Space_Column_FieldNames member, and
                    // Enum.Parse would throw for it.
                    if (!field_fmd.FieldName.Equals("property_id"))
                    {
                        Space_Column_FieldNames currentFieldDescriptor = (Space_Column_FieldNames)Enum.Parse(typeof(Space_Column_FieldNames), field_fmd.FieldName);
                        worksheet.Cells[currentRow_Space, currentFieldDescriptor].Value2 = Record.GetFieldValueAsExcelObject(field, field_uid);
                    }

                }
                // The row advances only after all fields are written. If an exception escapes, the
                // partly written row is reused by the next call.
                currentRow_Space++;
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
