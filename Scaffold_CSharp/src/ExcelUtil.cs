using log4net;
using M6Geometry.ObjectProperties;
using Microsoft.Office.Interop.Excel;
using m6pb_cs;
using DateTime = System.DateTime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Scaffold_CSharp
{
    public class ExcelUtil
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static string ApplyNameToWorksheet(string nameRequested, Worksheet worksheet)
        {
            // Slash and colon are not allowed in worksheet names, so they are swapped for similar
            // characters.
            string worksheetName = nameRequested.Replace('/', '-');
            worksheetName = worksheetName.Replace(':', '.');
            // Cut to 29 characters, leaving some room for the "-N" suffix under Excel's
            // 31-character limit. Suffixes 1 to 9 add two characters, so "-9" still fits.
            if (worksheetName.Length > 29)
            {
                worksheetName = worksheetName.Substring(0, 29);
            }

            //Excel doesn't allow you to name something that has already been used, so we rename it to what we want and if that fails then we keep adding a "-1", "-2", "-3", etc and eventually resulting
            //in a valid and unique name that can be used until we are able to rename it
            bool fnNamed = false;
            int version = 0;
            // Tries the plain name and then suffixes "-1" to "-9". If all ten fail the sheet keeps
            // its old name, and that name is returned.
            while (!fnNamed && version < 10)
            {
                try
                {
                    string name = worksheetName;
                    if (version > 0)
                    {
                        name = string.Format("{0}-{1}", worksheetName, Convert.ToString(version));
                    }

                    worksheet.Name = name;

                    fnNamed = true;
                }
                catch
                {
                    //Ignore the error

                    //The while condition should take care of us executing this indefinitely
                }

                version++;
            }

            return worksheet.Name;
        }

        /// <summary>
        /// Gets the used range, from A1 to the last cell with content
        /// </summary>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        public static Range GetActualUsedRange(Worksheet worksheet)
        {
            // Searching backwards by rows from the start finds the last non-empty row. Find
            // returns null on an empty sheet, in which case A1 alone is returned.
            Range lastRowCell = worksheet.Cells.Find("*", System.Reflection.Missing.Value, XlFindLookIn.xlValues, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            if (lastRowCell == null)
            {
                return worksheet.Cells[1, 1] as Range;
            }
            int lastUsedRow = lastRowCell.Row;
            // A second search by columns is needed because the last row's last cell is not always
            // in the furthest column.
            int lastUsedColumn = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value).Column;

            Range lastCell = worksheet.Cells[lastUsedRow, lastUsedColumn] as Range;
            Range actualUsedRange = worksheet.get_Range("A1", lastCell);

            return actualUsedRange;
        }

        /// <summary>
        /// Writes bold headers at headerRow, sets column formats, then writes all records in a
        /// single block from startRow in column A. Returns the written range.
        /// </summary>
        public static Range populateWorksheet(Worksheet worksheet, RecordMetadata rmd, List<M6Geometry.ObjectProperties.Record> recordList, int headerRow, int startRow, string dateFormatForDateCells)
        {
            RecordUIDescriptor ruid = rmd.DefaultRuid;
            for (int i = 0; i < ruid.FieldUiDescriptorCount; i++)
            {
                FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                FieldMetadata fmd = fuid.Fmd;

                Range fieldNameRange = (Range)worksheet.Cells[headerRow, fuid.ColumnIndex + 1];
                fieldNameRange.Value2 = fuid.FieldDisplayName;
                fieldNameRange.Font.Bold = true;

                // A missing row index selects the whole column, so the format covers both header
                // and data rows.
                Range columnRange = (Range)worksheet.Cells[System.Type.Missing, fuid.ColumnIndex + 1];
                if (fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_UTCTIMESTAMP))
                {
                    // UTC timestamps use the caller's date format. Columns of the listed types
                    // keep Excel's default, and all others become text ("@") so values are not
                    // reinterpreted.
                    columnRange.EntireColumn.NumberFormat = dateFormatForDateCells;
                }
                else if (!fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_BOOL)
                      && !fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_LOCAL_TIMESTAMP)
                      && !fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_STRING)
                      && !fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_INT32)
                      && !fmd.ValueStorageType.Equals(FieldMetadata.Types.FieldValueStorageType.FVST_INT64)
                      )
                {
                    columnRange.EntireColumn.NumberFormat = "@";
                }
            }

            // Data placement uses list order (y), while headers use each descriptor's ColumnIndex.
            // These only line up when ColumnIndex equals the list position.
            int rows = recordList.Count;
            int columns = ruid.FieldUiDescriptorCount;
            object[,] objectArray = new object[rows, columns];
            for (int x = 0; x < rows; x++)
            {
                for (int y = 0; y < columns; y++)
                {
                    FieldMetadata fmd = ruid.FieldUiDescriptorList[y].Fmd;
                    m6pb_cs.Field.Builder fb = recordList[x].GetField(fmd);

                    FieldUIDescriptor fuid = ruid.FieldUiDescriptorList[y];
                    object content = M6Geometry.ObjectProperties.Record.GetFieldValueAsExcelObject(fb, fuid);
                    objectArray[x, y] = content;
                }
            }

            Range returnRange = null;
            // One bulk Value2 write is much cheaper than a COM call per cell. It is retried
            // because Excel can be busy.
            // An empty recordList writes nothing and returns null.
            if (rows > 0)
            {
            ExcelTryCatchRepeat(() =>
            {
                returnRange = worksheet.get_Range(worksheet.Cells[startRow, 1], worksheet.Cells[(startRow + rows - 1), columns]);
                returnRange.Value2 = objectArray;
            });
            }

            return returnRange;
        }

        /// <summary>
        /// Returns the default date format used by Excel
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultShortDateFormatString()
        {
            DateTimeFormatInfo dateTimeFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;

            // The time pattern is converted but not returned; only the date format is used.
            string shortDateString = convertFormatStringDate(dateTimeFormatInfo.ShortDatePattern);
            string shortTimeString = convertFormatStringTime(dateTimeFormatInfo.ShortTimePattern);

            return shortDateString;
        }

        /// <summary>
        /// Returns a date's ToShortDateString or an empty string if that date has not been initialized
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetDateString(DateTime date)
        {
            return GetDateString(date, "");
        }

        /// <summary>
        /// Returns a date's ToShortDateString or the specified string if that date has not been initialized
        /// </summary>
        /// <param name="date"></param>
        /// <param name="valueWhenMissing"></param>
        /// <returns></returns>
        public static string GetDateString(DateTime date, string valueWhenMissing)
        {
            // A default DateTime (DateTime.MinValue) is treated as unset.
            DateTime comparer = new DateTime();
            if (comparer.Equals(date))
            {
                return valueWhenMissing;
            }
            else
            {
                return date.ToShortDateString();
            }
        }

        private static string convertFormatStringTime(string p)
        {
            // Excel writes the .NET "tt" designator as "AM/PM".
            string output = p.Replace("tt", "AM/PM");
            return output;
        }

        private static string convertFormatStringDate(string p)
        {
            // Quotes around literal text in .NET patterns are removed for Excel; for example "d
            // 'de' MMMM" becomes "d de MMMM".
            string output = p.Replace("'", "");
            return output;
        }

        /// <summary>
        /// Pads short rows with null up to the longest row. For example, rows of 2 and 3 items give
        /// a 2x3 array with [0,2] null.
        /// </summary>
        public static object[,] To2dArray(List<List<object>> list)
        {
            int columns = 0;
            foreach (List<object> rowList in list)
            {
                if (rowList.Count > columns)
                {
                    columns = rowList.Count;
                }
            }

            object[,] returnArray = new object[list.Count, columns];

            for (int row = 0; row < list.Count; row++)
            {
                for (int column = 0; column < list[row].Count; column++)
                {
                    returnArray[row, column] = list[row][column];
                }
            }

            return returnArray;
        }

        /// <summary>
        /// TryCatch that repeats a number of times sleeping in between to allow for excel lock releases
        /// Excel uses OLE to do COM call bundling, methods will have issues if the call to excel-land isn't complete before the  method returns in .NET-land
        /// If Excel is waiting on the user or modal dialog then the thread that .NET is on will be blocked negating any potential for a timeout
        /// monitor excel.exe with `Process Explorer` to watch the "Handles" column and see the file locks as you move between linked ws cells, linked table, and timer
        /// </summary>
        /// <param name="action"></param>
        /// <param name="tries"></param>
        /// <param name="waitMillis"></param>
        public static void ExcelTryCatchRepeat(Action action, int tries = 20, int waitMillis = 50)
        {
            // Every failed attempt is logged. After the last one the final exception is rethrown.
            // With tries of 0 or less this throws a null reference.
            Exception lastException = null;
            for (int i = 0; i < tries; i++)
            {
                try
                {
                    action.Invoke();
                    return;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    lastException = e;
                    Thread.Sleep(waitMillis);
                    continue;
                }
            }

            throw lastException;
        }
    }
}
