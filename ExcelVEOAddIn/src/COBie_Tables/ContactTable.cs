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
	/// Writes contact records onto the Contact sheet, one row per processed property; columns are
	/// fixed by Contact_Column.
	/// </summary>
	internal class ContactTable : COBieTable
	{
		private int currentRow_Contact = 2;

		public ContactTable(Guid tableId, Microsoft.Office.Interop.Excel.Workbook workbook) :
			base(tableId, COBieTable.Sheets.Contact.ToString(),
				  (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[COBieTable.Sheets.Contact],
				 Enum.GetValues(typeof(Contact_Column)).Length)
		{
			setupContactSheet();
		}

		/// <summary>
		/// This method should never be called and will always throw an exception (because Contact does not exist in the Revit data model)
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
				// Events and screen updating are restored in finally, so an exception from a bad
				// field name cannot leave Excel frozen.
				currentlyProcessingUpdate = true;
				ExcelAppObj.ScreenUpdating = false;
				ExcelAppObj.EnableEvents = false;

				RecordUIDescriptor ruidType = op.GetDefaultRUID();

				for (int k = 0; k < ruidType.FieldUiDescriptorCount; k++)
				{
					FieldUIDescriptor fuid = ruidType.GetFieldUiDescriptor(k);
					FieldMetadata fmd = fuid.Fmd;

					//Ignore the property_id because it will usually be a VEOID (too long to be reasonably displayed in Excel)
					if (fmd.FieldName.Equals("property_id") || fmd.FieldName.Equals("description")) continue;

					// An unmatched field name throws here, leaving a partial row; the counter
					// advances only after all fields are written.
					Contact_Column_FieldNames cfn = (Contact_Column_FieldNames)(Enum.Parse(typeof(Contact_Column_FieldNames), fmd.FieldName));

					Field.Builder fb = op.GetField(fmd);

					// The column is the field-name enum's value, so property_name fills Email (1),
					// property_group_name fills ExtObject (8) and veo_object_id fills
					// ExtIdentifier (9).
					worksheet.Cells[currentRow_Contact, (int)cfn].Value2 = ObjectProperty.GetFieldValueAsExcelObject(fb, fuid);
				}

				currentRow_Contact += 1;
			}
			finally
			{
				currentlyProcessingUpdate = false;
				ExcelAppObj.ScreenUpdating = true;
				ExcelAppObj.EnableEvents = true;
			}
		}

		enum Contact_Column
		{
			Email = 1,
			CreatedBy,
			CreatedOn,
			Category,
			Company,
			Phone,
			ExtSystem,
			ExtObject,
			ExtIdentifier,
			Department,
			OrganizationCode,
			GivenName,
			FamilyName,
			Street,
			PostalBox,
			Town,
			StateRegion,
			PostalCode,
			Country
		}

		/// <summary>
		/// Values must line up one-to-one with Contact_Column (1 to 19) or data lands under the
		/// wrong header.
		/// </summary>
		enum Contact_Column_FieldNames
		{
			property_name = 1,
			created_by,
			created_on,
			category,
			company,
			phone,
			extSystem,
			property_group_name,
			veo_object_id,
			department,
			organizationCode,
			givenName,
			familyName,
			street,
			postalBox,
			town,
			stateRegion,
			postalCode,
			country
		}

		private const string T_CONTACT = "Contact";

		/// <summary>
		/// Add labels into the spreadsheet for all columns
		/// </summary>
		private void setupContactSheet()
		{
			Excel.Range range;

			worksheet.Name = T_CONTACT;

			foreach (Contact_Column rc in Enum.GetValues(typeof(Contact_Column)))
			{
				worksheet.Cells[1, (int)rc].Value2 = Enum.GetName(typeof(Contact_Column), rc);
			}

			// Hard-coded letters cover columns A to S, the 19 Contact_Column entries; update them
			// together.
			worksheet.get_Range("A1", "A1").EntireColumn.Interior.Color = columnColor_required;
			worksheet.get_Range("B1", "B1").EntireColumn.Interior.Color = columnColor_foreignKey;
			worksheet.get_Range("C1", "F1").EntireColumn.Interior.Color = columnColor_required;
			worksheet.get_Range("G1", "I1").EntireColumn.Interior.Color = columnColor_externalReference;
			worksheet.get_Range("J1", "S1").EntireColumn.Interior.Color = columnColor_ifSpecifiedAsRequired;

			worksheet.get_Range("A1", "S1").EntireColumn.Borders.LineStyle = (int)XlLineStyle.xlContinuous;

			range = worksheet.get_Range("A1", "S1");
			styleHeaderRow(range);
		}
	}
}
