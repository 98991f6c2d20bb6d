/*
 * Builds the Information sheet of a COBie workbook from a project. It writes the project's name,
 * creator, creation date, id and version, then a color legend for the column kinds used on the
 * other sheets. The constructor fills the sheet before setting the window caption. Revit
 * parameters and COBie properties are not handled here, and both calls throw.
 */
using System;
using System.Text;
using ExcelVEOAddIn;
using M6Geometry.ObjectProperties;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.COBie_Tables
{
    class InformationTable : COBieTable
    {
        public InformationTable(Guid tableId, Excel.Workbook workbook, m6pb_cs.Project project)
            : base(tableId, "Information", (Excel.Worksheet)workbook.Worksheets[COBieTable.Sheets.Information], -1)
        {
            // Fills the sheet first, then titles the first workbook window; for a project named
            // Tower the caption becomes "COBie Deliverable - Tower".
            setupInformationSheet(project);

            workbook.Windows[1].Caption = "COBie Deliverable - " + project.Name;
        }

        public override void ProcessRevitParameter(M6Geometry.ObjectProperties.RevitParameter rp)
        {
            // Any call throws, so no Revit parameter is ever written to this sheet.
            throw new NotImplementedException();
        }

        public override void ProcessCobieProperty(M6Geometry.ObjectProperties.ObjectProperty op)
        {
            throw new NotImplementedException();
        }

        #region addin
        private void setupInformationSheet(m6pb_cs.Project project)
        {
            worksheet.Name = "Information";

            worksheet.Cells[1, 1].Value2 = "Project Name";
            worksheet.Cells[1, 2].Value2 = project.Name;

            worksheet.Cells[2, 1].Value2 = "Created By";
            // Created By and Date Created are optional; when the project lacks them, only the
            // label is written and the value cell stays empty.
            if (project.HasCreatedBy)
                worksheet.Cells[2, 2].Value2 = project.CreatedBy;

            worksheet.Cells[3, 1].Value2 = "Date Created";
            if (project.HasDateCreated)
                worksheet.Cells[3, 2].Value2 = m6pb_cs.DateTime.Convert(project.DateCreated).ToString();

            worksheet.Cells[4, 1].Value2 = "Id";
            worksheet.Cells[4, 2].Value2 = m6pb_cs.Guid.Convert(project.Id).ToString();

            worksheet.Cells[5, 1].Value2 = "Version";
            // Version goes through the same Guid conversion as Id, so it appears as a GUID string.
            worksheet.Cells[5, 2].Value2 = m6pb_cs.Guid.Convert(project.Version).ToString();

            // Row 6 is left blank to separate the project details from the four-row color legend
            // in rows 7 to 10.
            worksheet.Cells[7, 1].Value2 = "Required";
            worksheet.Cells[7, 2].Interior.Color = columnColor_required;

            worksheet.Cells[8, 1].Value2 = "Foreign Key";
            worksheet.Cells[8, 2].Interior.Color = columnColor_foreignKey;

            worksheet.Cells[9, 1].Value2 = "External Reference";
            worksheet.Cells[9, 2].Interior.Color = columnColor_externalReference;

            worksheet.Cells[10, 1].Value2 = "If Specified As Required";
            worksheet.Cells[10, 2].Interior.Color = columnColor_ifSpecifiedAsRequired;

            // Writes the word text into all four legend swatches B7 to B10, whose fill colors were
            // set just above.
            worksheet.get_Range("B7", "B10").Value2 = "text";

            // Widens columns A and B to 50 through EntireColumn.
            worksheet.Cells[missing, 1].EntireColumn.ColumnWidth = 50;
            worksheet.Cells[missing, 2].EntireColumn.ColumnWidth = 50;

            Excel.Range headerRange = worksheet.get_Range("A1", "B10");
            headerRange.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            headerRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

            Excel.Range firstColumnRange = worksheet.get_Range("A1", "A10");
            firstColumnRange.Font.Bold = true;
            firstColumnRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightGray);
        }

        #endregion addin
    }
}
