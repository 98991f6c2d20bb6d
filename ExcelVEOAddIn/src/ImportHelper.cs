using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using m6pb_cs;
using M6Geometry.ObjectProperties;
using Google.ProtocolBuffers;
using ExcelVEOEngine;
using Scaffold_CSharp;

using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// Source for help in the Import functions of Excel VEO
    /// </summary>
    class ImportHelper
    {
        /// <summary>
        /// Flag used in the server download handler to see if cx import download is the source.
        /// </summary>
        internal System.Guid CxImportPublishId = System.Guid.Empty;

        /// <summary>
        /// Flag for availability of CxImport
        /// </summary>
        internal bool CxImportAvailable = false;

        #region Import Column Mapping Dialog Helper Functions
        /// <summary>
        /// Converts each non-empty row of an Excel worksheet into a Record.
        /// </summary>
        /// <param name="rmd">Record meta data of the record type to import</param>
        /// <param name="worksheet">Excel worksheet to read from</param>
        /// <param name="columnToFieldMappingList">List of column-to-UI descriptor pairs.</param>
        /// <param name="columnToSpaceMappingList">List of columns holding the location path of each row.</param>
        /// <param name="rowStart">Row to start reading from in the Excel worksheet</param>
        /// <param name="errorMap">Errors encountered converting Excel rows to Records, keyed by row</param>
        /// <returns>List of Records generated from Excel input</returns>
        internal List<Record> ConvertWorksheetRowsToRecords(RecordMetadata rmd, Microsoft.Office.Interop.Excel.Worksheet worksheet,
            List<IntPair> columnToFieldMappingList, List<IntPair> columnToSpaceMappingList, int rowStart, out Dictionary<int, string> errorMap)
        {
            // Each non-empty row at or after rowStart yields one Record, even when errorMap holds
            // errors for that row, so callers must check errorMap as well as the list.
            var recordList = new List<Record>();
            errorMap = new Dictionary<int, string>();

            var ruid = rmd.DefaultRuid;
            System.Guid? lastImportedSpaceNodeId = null;
            // If the record type has no FMD_SPATIAL_NODE_LOCATION field, this stays the default
            // instance. If several fields match, the last one wins.
            var fmdSpatialNodeId = FieldMetadata.DefaultInstance;
            foreach (var fmd in rmd.FieldMetadataList)
            {
                if (fmd.FieldName == "FMD_SPATIAL_NODE_LOCATION")
                    fmdSpatialNodeId = fmd;
            }
            FieldUIDescriptor ui;
            object value;

            var rec = m6pb_cs.Record.CreateBuilder();
            rec.TypeId = rmd.Id;

            // Every row record is copied from this one built stamp, so it starts with only the
            // type id of rmd before the mapped fields are set.
            var recStamp = rec.Build();
            // Turns a worksheet row number into an index into the Value2 array, as
            // firstColBeforeHiddenOnes below does for columns: a used range starting at row 3 gives
            // an offset of 2.
            var firstRowBeforeHiddenOnes = 0;
            if (worksheet.UsedRange.Row > 1)
            {
                firstRowBeforeHiddenOnes = worksheet.UsedRange.Row - 1;
            }

            // If the used range ends before rowStart, the result is an empty list with an empty
            // errorMap.
            if (worksheet.UsedRange.Rows.Count + firstRowBeforeHiddenOnes < rowStart)
            {
                return recordList;
            }

            // Turns a worksheet column number into an index into the Value2 array. For example, a
            // used range starting at column C gives an offset of 2, so worksheet column 5 is read
            // from values[i, 3].
            var firstColBeforeHiddenOnes = 0;
            if (worksheet.UsedRange.Column > 1)
            {
                firstColBeforeHiddenOnes = worksheet.UsedRange.Column - 1;
            }

            // Reads the whole used range in one interop call rather than one call per cell. Value2
            // of a multi-cell range is a 1-based two-dimensional array.
            var values = (object[,])worksheet.UsedRange.Value2;

            for (int i = Math.Max(rowStart, firstRowBeforeHiddenOnes + 1); i <= worksheet.UsedRange.Rows.Count + firstRowBeforeHiddenOnes; i++)
            {
                // A row is skipped only when every used cell is null or has empty text. Skipped
                // rows add nothing to errorMap.
                bool isEmpty = true;
                for (int j2 = 1; j2 <= worksheet.UsedRange.Columns.Count; j2++)
                {
                    var cell = values[i - firstRowBeforeHiddenOnes, j2];
                    if (cell != null && !string.IsNullOrEmpty(cell.ToString()))
                    {
                        isEmpty = false;
                        break;
                    }
                }
                if (!isEmpty)
                {
                    var r = Record.FromRecord(recStamp);
                    foreach (var s in columnToFieldMappingList)
                    {
                        ui = ruid.FieldUiDescriptorList[s.FieldIndex];
                        try
                        {
                            // A FormatException stores "????" in the field and reports status, but
                            // adds nothing to errorMap. Any other exception leaves the field unset
                            // and appends its message to this row's errorMap entry, joined with ";
                            // ".
                            value = values[i - firstRowBeforeHiddenOnes, s.ColumnIndex - firstColBeforeHiddenOnes];
                            if (value is string && ((string)value).Contains('‐'))
                            {
                                // Replace special hyphen with normal hyphen
                                value = ((string)value).Replace('‐', '-');
                            }
                            var fb = Record.CreateFieldFromExcelValue(value, ui.Fmd, null, ruid);
                            r.SetField(ui.Fmd, fb);
                        }
                        catch (System.FormatException fex)
                        {
                            var fb = Field.CreateBuilder();
                            fb.SetValueString("????");
                            r.SetField(ui.Fmd, fb);
                            var err = "ERROR:  Could not convert text to appropriate data type: " + fex.Message;
                            Globals.ThisAddIn.ReportStatus(err);
                        }
                        catch (System.Exception eex)
                        {
                            if (errorMap.ContainsKey(i))
                            {
                                errorMap[i] = errorMap[i] + "; " + eex.Message;
                            }
                            else
                            {
                                errorMap.Add(i, eex.Message);
                            }
                        }
                    }

                    // Spatial Hierarchy support
                    if (columnToSpaceMappingList.Count > 0)
                    {

                        var strList = new List<String>();
                        foreach (var IntPair in columnToSpaceMappingList)
                        {
                            // Cells that do not hold strings, such as numbers or blanks, go into
                            // the path list as null entries.
                            var cell = values[i - firstRowBeforeHiddenOnes, IntPair.ColumnIndex - firstColBeforeHiddenOnes] as String;
                            strList.Add(cell);
                        }

                        var citationMessageList = new List<String>();
                        // The out parameter overwrites lastImportedSpaceNodeId on every row, so it
                        // only holds the current row's lookup result.
                        var foundNodeFlag = Globals.ThisAddIn.SpatialHierarchyManager.TryGetNodeIdForSpaceList(System.Guid.Empty, strList, out lastImportedSpaceNodeId, out citationMessageList);

                        if (!foundNodeFlag)
                        {
                            var err = String.Format("Could not find an exact match for location {0}", String.Join(" / ", strList.ToArray()));

                            if (errorMap.ContainsKey(i))
                            {
                                errorMap[i] = errorMap[i] + "; " + err;
                            }
                            else
                            {
                                errorMap.Add(i, err);
                            }
                        }
                        // The spatial field is set whenever the lookup returned an id, even if no
                        // exact match was reported above.
                        if (lastImportedSpaceNodeId != null)
                        {
                            var fb = Field.CreateBuilder();
                            fb.SetValueGuid(m6pb_cs.Guid.Convert(lastImportedSpaceNodeId.Value));
                            r.SetField(fmdSpatialNodeId, fb);
                        }
                    }

                    recordList.Add(r);

                }
            }
            return recordList;
        } // convert


        #endregion

    }
}
