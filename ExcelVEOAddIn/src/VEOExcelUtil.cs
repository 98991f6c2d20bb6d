/*
 * Reads text from the active worksheet into string arrays indexed by sheet column or row number,
 * and resizes that sheet's columns and rows. Each call uses whatever sheet is active at the time.
 * Both column readers share one routine that leaves hidden rows and rows above a starting row
 * null.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using System.Reflection;

namespace ExcelVEOAddIn
{
    class VEOExcelUtil
    {
        /// <summary>
        /// Returns row 1 text by column number. Index 0 stays null and empty cells become "".
        /// </summary>
        public static string[] GetHeaderNames()
        {
            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet;
            Excel.Range rng = sheet.get_Range("A1", System.Reflection.Missing.Value).EntireRow;
            object[,] values = (object[,])rng.Value2;
            // This is the used range's last column. For example, a used range covering B to D
            // gives 2 + 3 - 1 = 4, so the array has 5 slots.
            int cols = sheet.UsedRange.Column + sheet.UsedRange.Columns.Count - 1;
            String[] regs = new String[cols + 1];

            for (int j = 1; j <= cols; j++)
            {
                string v = "";
                if (values[1, j] != null) v = values[1, j].ToString();

                regs[j] = v;
            }
            return regs;
        }


        //Return values in excel cells 
        public static string[] getColumnStrings(int colNumber, int startingRow)
        {
            // Columns are 1-based, so 0 returns null rather than an array.
            if (colNumber == 0) return null;

            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet;
            Excel.Range rng = (sheet.Cells[1,colNumber] as Excel.Range).EntireColumn.SpecialCells(Excel.XlCellType.xlCellTypeVisible);
            // Hidden rows split the visible cells into several areas; each index is the sheet row number.
            int cols = 0;
            // The array is sized from the lowest last row across all areas.
            foreach (Excel.Range area in rng.Areas) cols = Math.Max(cols, area.Row + area.Rows.Count - 1);
            String[] regs = new String[cols + 1];
            foreach (Excel.Range area in rng.Areas)
            {
                object raw = area.Value2;
                object[,] values = raw as object[,];
                int first = area.Row;
                int count = area.Rows.Count;
                for (int i = 1; i <= count; i++)
                {
                    int j = first + i - 1;
                    if (j < startingRow) continue;
                    string v = "";
                    // A single-cell area returns a scalar Value2 instead of an array, so the raw
                    // value is used as the cell.
                    object cell = values != null ? values[i, 1] : raw;
                    if (cell != null) v = cell.ToString();

                    regs[j] = v;
                }
            }
            return regs;

        }

        public static string[] GetColumnStrings(int colNumber){
            return getColumnStrings(colNumber,1);
        }
        public static string[] GetColumnStringsExcludingHeader(int colNumber)
        {
            // Starting at row 2 leaves the header slot null.
            return getColumnStrings(colNumber, 2);
        }



        //Automatically resizes columns and rows to fit data in range as much as possible
        public static void AutoFit()
        {
            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet;

            Excel.Range rng = sheet.UsedRange;
            int cols = rng.Columns.Count;
            for (int c = 1; c <= cols; c++)
            {
                // Columns are counted from column 1, with as many columns as the used range has.
                Excel.Range col = (sheet.Cells[1, c] as Excel.Range).EntireColumn;
                col.AutoFit();
            }
            int rows = rng.Rows.Count;
            for (int r = 1; r <= rows; r++)
            {
                Excel.Range row = (sheet.Cells[r, 1] as Excel.Range).EntireRow;
                double val = 0;
                string rh = row.RowHeight.ToString();
                // Only rows taller than 50 points are refitted. A height that does not parse as a
                // number is skipped.
                if (double.TryParse(rh, out val) && val > 50.0)
                {
                    row.AutoFit();
                }
            }
        }
    }
}
