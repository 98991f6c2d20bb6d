/*
 * Builds and fills the Component worksheet of a COBie workbook. The constructor hands the
 * workbook's Component sheet to the base class and then writes the headers, column colours and
 * borders. Each ProcessCobieProperty call writes one property as one row, placing each field in
 * the column whose enum position matches its field name. The currentRow_Component counter is
 * shared across calls, and the Excel application settings are switched off during a write and
 * restored afterwards.
 */
using System;
using M6Geometry.ObjectProperties;
using Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.COBie_Tables
{
    class ComponentTable : COBieTable
    {
        private enum Component_Column
        {
           /// <summary>
           /// Numbering starts at 1 so each value doubles as its column number: Name goes in column
           /// A (1) and AssetIdentifier in column O (15).
           /// </summary>
           Name =1, CreatedBy, CreatedOn, TypeName, Space, Description, ExtSystem, ExtObject, ExtIdentifier, SerialNumber, InstallationDate, WarrantyStartDate, TagNumber, BarCode, AssetIdentifier
        }
        private enum Component_Column_FieldNames
        {
           /// <summary>
           /// Field names map to columns by position, so property_group_name (8) lands under the
           /// ExtObject header and veo_object_id (9) under ExtIdentifier; these names must match
           /// incoming FieldName strings exactly for Enum.Parse to succeed.
           /// </summary>
           property_name=1,
           created_by,
           created_on,
           typeName,
           space,
           description,
           extSystem,
           property_group_name,
           veo_object_id,
           serialNumber,
           installationDate,
           warrantyStartDate,
           tagNumber,
           barCode,
           assetIdentifier

        }
        /// <summary>
        /// Next data row to write; it starts on row 2, just below the header row.
        /// </summary>
        private int currentRow_Component = 2;
        
        
        public ComponentTable(System.Guid tableId, Workbook workbook)
            : base(tableId, "Component", (Worksheet)workbook.Worksheets[COBieTable.Sheets.Component], 9)
            {        
            // Formatting runs at construction, so the headers exist before any row is written.
            setupComponentSheet(); 
        }

        public override void ProcessCobieProperty(ObjectProperty op)
        {
            try
            {
                // don't let event handlers occur for our modifications to the worksheet
                currentlyProcessingUpdate = true;
                // Screen updating and events stay off for the whole row and are restored in
                // finally, even if a field fails to parse.
                Globals.ThisAddIn.Application.ScreenUpdating = false;    
                Globals.ThisAddIn.Application.EnableEvents = false;
                
                
               m6pb_cs.RecordUIDescriptor ruidesc = op.GetDefaultRUID();				
				for (int i = 0; i < ruidesc.FieldUiDescriptorCount; i++) {
					m6pb_cs.FieldUIDescriptor fuidesc = ruidesc.GetFieldUiDescriptor(i);					
						m6pb_cs.FieldMetadata fmd = fuidesc.Fmd;                        
                        m6pb_cs.Field.Builder fb = op.GetField(fmd);
                        // Apart from property_id and category, any field name missing from the
                        // enum makes Enum.Parse throw. In that case the row keeps the cells
                        // written so far, and the row counter is not advanced.
                        if (!fmd.FieldName.Equals("property_id") && !fmd.FieldName.Equals("category"))
                        {
                            Component_Column_FieldNames currentField = (Component_Column_FieldNames)Enum.Parse(typeof(Component_Column_FieldNames), fmd.FieldName);
                            worksheet.Cells[currentRow_Component, currentField].Value2 = Record.GetFieldValueAsExcelObject(fb, fuidesc);
                        }
                }//end-for each field

                
                // The counter advances once per property, after all of its fields are placed.
                currentRow_Component++;//move pen to newline   
            }//end-try
            finally
            {
                // okay, done updating the worksheet manually
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }


        private void setupComponentSheet()
        {
            worksheet.Name = "Component";

            // populate table headers with the name of each enum
            foreach (Component_Column value in Enum.GetValues(typeof(Component_Column)))
            {
                // Row 1 gets each enum member's name as its header text.
                worksheet.Cells[1, value].Value2 = Enum.GetName(typeof(Component_Column), value);
            }
            

            Microsoft.Office.Interop.Excel.Range range;
            // set column colors
            range = worksheet.get_Range("A1", "A1");
            // Colours are applied to whole columns, so data rows inherit the category colour of
            // their header.
            range.EntireColumn.Interior.Color = columnColor_required;
            range = worksheet.get_Range("B1", "B1");
            range.EntireColumn.Interior.Color = columnColor_foreignKey;
            range = worksheet.get_Range("C1", "C1");
            range.EntireColumn.Interior.Color = columnColor_required;
            range = worksheet.get_Range("D1", "E1");
            range.EntireColumn.Interior.Color = columnColor_foreignKey;
            range = worksheet.get_Range("F1", "F1");
            range.EntireColumn.Interior.Color = columnColor_required;
            range = worksheet.get_Range("G1", "I1"); //set columns G,H, and I to that color
            range.EntireColumn.Interior.Color = columnColor_externalReference;
            range = worksheet.get_Range("J1", "O1"); //set columns J-O to that color
            range.EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;


            // draw borders around headings
            range = worksheet.get_Range("A1", "O1");
            // EntireColumn extends the borders down all of columns A–O, not only the header cells.
            range.EntireColumn.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            {// make headers stand out
                range = worksheet.get_Range("A1", "O1");
                styleHeaderRow(range);
            }
        }
    }
}
