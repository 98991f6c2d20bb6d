/*
 * Builds a visual report from the active sheet by grouping the ID texts of visible rows under the
 * cell color shown in a chosen color column. Two click handlers store the ID column and the color
 * column from the user's single-column selection in static fields and return that column's header
 * text. The create handler must run after both are set. It reads each visible row, keys ID texts
 * by hex color, skips white cells and empty IDs, and sends the map with a generated report name to
 * ExternalRequestHelper.RequestApplyVisualReport.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office;
using System.Drawing;
using Microsoft.Office.Interop.Excel;

using VeoGeneral;



namespace ExcelVEOAddIn
{
    public class VisualReportHelper
    {
        /// <summary>
        /// These fields are static, so the chosen columns persist across clicks and apply to
        /// whichever sheet is active when the report is created; -1 means unset, or that the last
        /// selection spanned several columns.
        /// </summary>
        private static int colIndex_ID = -1;
        private static int colIndex_Color = -1;

        /// <summary>
        /// Returns the column number of the selection, or -1 after warning the user when the
        /// selection spans more than one column.
        /// </summary>
        private static int getSelectedColumn()
        {
            Range selection = (Range)Globals.ThisAddIn.Application.Selection;
            int columnCount = selection.Columns.Count;
            if (columnCount != 1)
            {
                MessageBox.Show("Please select cell(s) in a single column.");
                return -1;
            }

            return selection.Column;

        }
        
        /// <summary>
        /// The header is the displayed text of row 1 on the active sheet; column numbers below 1,
        /// such as the -1 failure value, give an empty string.
        /// </summary>
        private static string getHeaderText(int column)
        {
            if (column < 1)
            {
                return "";
            }

            Worksheet worksheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            Range cell = worksheet.Cells[1, column] as Range;
            return cell.Text as string;
        }

        /// <summary>
        /// Yields each row of each area lazily, so a filtered range made of several separate blocks
        /// is visited block by block.
        /// </summary>
        private static IEnumerable<Range> getRowsOfAllAreas(Range range)
        {
            foreach (Range area in range.Areas)
            {
                foreach (Range row in area.Rows)
                {
                    yield return row;
                }
            }
        }

        public static string HandleClick_SetReportIdColumn()
        {
            colIndex_ID = getSelectedColumn();
            return getHeaderText(colIndex_ID);
        }

        public static string HandleClick_SetReportColorColumn()
        {
            colIndex_Color = getSelectedColumn();
            return getHeaderText(colIndex_Color);
        }

        public static void HandleClick_CreateVisualReport()
        {
            if (colIndex_ID == -1 || colIndex_Color == -1)
            {
                MessageBox.Show("Please set the ID Tag and Color columns and try again.", "VEO Excel Plugin");
                return;
            }

            try 
            {
                Worksheet activeSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
                Range usedRange = activeSheet.UsedRange;
            
                // Restricting the range to visible cells leaves out rows hidden by a filter or
                // hidden by hand.
                Range foundCells = usedRange.SpecialCells(
                                        XlCellType.xlCellTypeVisible,
                                        System.Reflection.Missing.Value);
                                              

                Dictionary<String, List<string>> colorToIdMap = new Dictionary<String, List<string>>();

                foreach (Range row in getRowsOfAllAreas(foundCells))
                {
                    if (row.Row == 1)
                    {
                        continue; // skip the header row
                    }


                    // Cells are read by sheet row and stored column, so the stored columns are
                    // used for every visible row.
                    Range colorCell = (activeSheet.Cells[row.Row, colIndex_Color]) as Range;
                    Range idCell = (activeSheet.Cells[row.Row, colIndex_ID]) as Range;
                    String idText = idCell.Text as string;

                    if (String.IsNullOrEmpty(idText))
                    {
                        continue;
                    }

                    // DisplayFormat gives the color as shown, including conditional formatting;
                    // Interior.Color comes back as a double holding an OLE color, hence the
                    // double-to-int cast before FromOle.
                    Color color = ColorTranslator.FromOle((int)(double)colorCell.DisplayFormat.Interior.Color);
                    String colorCode = VeoUtil.ToHexColor(color);

                    // Unfilled cells report white, so rows whose color cell shows white are left
                    // out of the report.
                    if ("#FFFFFF".Equals(colorCode))
                    {
                        continue; // no color
                    }

                    if (!colorToIdMap.ContainsKey(colorCode))
                    {
                        colorToIdMap[colorCode] = new List<string>();
                    }

                    List<string> idStringList = colorToIdMap[colorCode];
                    idStringList.Add(idText);
                }

                if (colorToIdMap.Count == 0)
                {
                    MessageBox.Show("No Visual Report information found. Please set the ID Tag and Color range properly and try again.", "VEO Excel Plugin");
                    return;
                }

                DateTime now = DateTime.Now;
                // For example, a sheet named Rooms with the color header Status gives "Rooms
                // Status - " followed by the short date and time.
                string reportName = activeSheet.Name + " " + getHeaderText(colIndex_Color) + " - " + now.ToShortDateString() + " " + now.ToShortTimeString();

                string url = Globals.ThisAddIn.GetLocalViewerURL();
                string idColumnName = getHeaderText(colIndex_ID);

                Guid clientId = Guid.Empty; 
                M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestApplyVisualReport(reportName, idColumnName, colorToIdMap, url, clientId.ToString());

                if (!result.Success)
                {
                    MessageBox.Show(result.ErrorMessage);
                }

            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Excel COM calls fail while Excel is busy, for example when a cell is being
                // edited, so the user is asked to finish editing and retry.
                MessageBox.Show("Visual Report could not be created. If you are editing a cell, please finish editing and try again.", "VEO Excel Plugin");
                return;
            }

        }


    }
}
