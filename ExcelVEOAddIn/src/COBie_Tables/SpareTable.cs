using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using log4net;
using ExcelVEOEngine;
using System.Runtime.InteropServices;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Guid = System.Guid;

using M6Geometry;

namespace ExcelVEOAddIn.COBie_Tables
{
	/// <summary>
	/// Writes spare-part records onto the Spare sheet, one row per processed property; columns are
	/// fixed by Spare_Column.
	/// </summary>
	internal class SpareTable : COBieTable
	{
		/// <summary>
		/// Next row to write. It starts at row 2, below the header row.
		/// </summary>
		private int currentRow_Spare = 2;

		public SpareTable(Guid tableId, Microsoft.Office.Interop.Excel.Workbook workbook) :
			base(tableId, COBieTable.Sheets.Spare.ToString(),
				  (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[COBieTable.Sheets.Spare],
				 Enum.GetValues(typeof(Spare_Column)).Length)
		{
			setupSpareSheet();
		}

		/// <summary>
		/// This method should never be called and will always throw an exception (because Spare does not exist in the Revit data model)
		/// </summary>
		/// <param name="rp"></param>
		public override void ProcessRevitParameter(RevitParameter rp)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// This method should be called with a cobie properties that are defined in cobie_properties.xml and has been configured with a ruid
		/// </summary>
		/// <param name="op"></param>
		public override void ProcessCobieProperty(ObjectProperty op)
		{

			try
			{
				// Flags, screen updating and events are switched off for the write and always
				// restored in the finally block, even if Enum.Parse throws on an unknown field
				// name.
				currentlyProcessingUpdate = true;
				ExcelAppObj.ScreenUpdating = false;
				ExcelAppObj.EnableEvents = false;

				RecordUIDescriptor ruidSpare = op.GetDefaultRUID();

				for (int k = 0; k < ruidSpare.FieldUiDescriptorCount; k++)
				{
					FieldUIDescriptor fuid = ruidSpare.GetFieldUiDescriptor(k);
					FieldMetadata fmd = fuid.Fmd;

					//Ignore the property_id because it will usually be a VEOID (too long to be reasonably displayed in Excel)
					if (fmd.FieldName.Equals("property_id")) continue;

					// The field name must match a Spare_Column_FieldNames member exactly
					// (case-sensitive), or Enum.Parse throws and the row counter is not advanced.
					Spare_Column_FieldNames cfn = (Spare_Column_FieldNames)(Enum.Parse(typeof(Spare_Column_FieldNames), fmd.FieldName));

					Field.Builder fb = op.GetField(fmd);

					// The column comes from the field-name enum's value, so its order must match
					// Spare_Column: property_group_name lands in ExtObject (8) and veo_object_id
					// in ExtIdentifier (9).
					worksheet.Cells[currentRow_Spare, (int)cfn].Value2 = ObjectProperty.GetFieldValueAsExcelObject(fb, fuid);
				}

				// Advances only after every field is written, so a failed record leaves a partial
				// row that the next call overwrites.
				currentRow_Spare += 1;
			}
			finally
			{
				currentlyProcessingUpdate = false;
				ExcelAppObj.ScreenUpdating = true;
				ExcelAppObj.EnableEvents = true;
			}
		}

		/// <summary>
		/// Header labels are the member names; the values 1 to 12 are Excel column numbers A to L.
		/// </summary>
		enum Spare_Column
		{
			Name = 1,
			CreatedBy,
			CreatedOn,
			Category,
			TypeName,
			Suppliers,
			ExtSystem,
			ExtObject,
			ExtIdentifier,
			Description,
			SetNumber,
			PartNumber,
		}

		/// <summary>
		/// Each member must have the same value as its Spare_Column partner; adding or reordering
		/// one without the other shifts data into the wrong column.
		/// </summary>
		enum Spare_Column_FieldNames
		{
			property_name = 1,
			created_by,
			created_on,
			category,
			typeName,
			suppliers,
			extSystem,
			property_group_name,
			veo_object_id,
			description,
			setNumber,
			partNumber,
		}

		private const string T_SPARE = "Spare";

		/// <summary>
		/// Add labels into the spreadsheet for all columns
		/// </summary>
		private void setupSpareSheet()
		{
			Excel.Range range;

			worksheet.Name = T_SPARE;

			foreach (Spare_Column rc in Enum.GetValues(typeof(Spare_Column)))
			{
				worksheet.Cells[1, (int)rc].Value2 = Enum.GetName(typeof(Spare_Column), rc);
			}

			// Colour ranges are hard-coded letters for columns A to L; keep them in step with
			// Spare_Column if columns change.
			worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
			worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
			worksheet.get_Range("C1", "D1").EntireColumn.Interior.Color = columnColor_required;
			worksheet.get_Range("E1", "E1").EntireColumn.Interior.Color = columnColor_foreignKey;
			worksheet.get_Range("F1", "F1").EntireColumn.Interior.Color = columnColor_required;
			worksheet.get_Range("G1", "I1").EntireColumn.Interior.Color = columnColor_externalReference;
			worksheet.get_Range("J1", "L1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;

			worksheet.get_Range("A1", "L1").EntireColumn.Borders.LineStyle = (int)XlLineStyle.xlContinuous;

			range = worksheet.get_Range("A1", "L1");
			styleHeaderRow(range);
		}
	}
}
