using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Excel = Microsoft.Office.Interop.Excel;

using M6Geometry;
using M6Geometry.ObjectProperties;
using ExcelVEOEngine;

namespace ExcelVEOAddIn {
    /*
     * Manages the processes of importing records.
     */    
    class ImportManager {

        Dictionary<m6pb_cs.RecordMetadata, List<ImportPostProcessor>> postProcessorMap
            = new Dictionary<m6pb_cs.RecordMetadata, List<ImportPostProcessor>>();

        /*
         * Registers the specified post processor to take place
         * during the record import process of a particular record
         * type.
         * 
         * This takes place after the data is converted into record
         * types, but before the records are presented to the UI. 
         * 
         * This means that if a record is removed based on post
         * processing, it will be removed from the GUI.
         * <p>
         * Post-processor actions happen in the order they are registered.
         * 
         * @param rmd      the type of record on which the post
         *                 processor should operate
         * @param pp       the post-processor
         */
        internal void RegisterImportPostProcessor(m6pb_cs.RecordMetadata rmd,
                                                  ImportPostProcessor pp) {
            
            // The list is created on the first registration for each type. Registering the same
            // processor twice makes it run twice.
            if (!postProcessorMap.ContainsKey(rmd)) {
                postProcessorMap[rmd] = new List<ImportPostProcessor>();
            }
            List<ImportPostProcessor> li = postProcessorMap[rmd];
            li.Add(pp);
        }

        /*
         * Runs all the post-processors for the specified type of
         * record.
         */
        internal void ImportIsComplete(m6pb_cs.RecordMetadata rmd, 
                                       List<Record> recordList,
                                       Excel.Worksheet worksheet) {

            // A type with no processors leaves recordList untouched.
            if (!postProcessorMap.ContainsKey(rmd)) {
                return;
            }
            List<ImportPostProcessor> li = postProcessorMap[rmd];

            // Processors run in registration order and share one recordList, so each one sees the
            // changes made by the ones before it.
            foreach (ImportPostProcessor pp in li) {
                pp.ImportIsComplete(rmd, recordList, worksheet);
            }
        }

        //Converts the rows in the worksheet into records, based on the 
        //supplied record metadata. Columns are decoded based on the
        //supplied mapping of column numbers to X-Objects, e.g. "column 3 is 
        //Family of Sensors". The row start is used because most times,
        //there is header information that shouldn't be interpreted as records
        internal List<Record> ConvertWorksheetRowsToRecords(m6pb_cs.RecordMetadata rmd,
                                                  Excel.Worksheet worksheet,
                                                  List<IntPair> columnToFieldMappingList,
                                                  int rowStart) {

            //create empty results list
            List<Record> results = new List<Record>();

            m6pb_cs.RecordUIDescriptor ruid = rmd.DefaultRuid;
            m6pb_cs.Record.Builder b = m6pb_cs.Record.CreateBuilder();
            b.TypeId = rmd.Id;
            // This template holds only the type id. Every row starts from a copy of it.
            m6pb_cs.Record initRecord = b.Build();

            //get worksheet's values in an array
            Excel.Worksheet ws = worksheet;
            // As columnStart below does for columns, rowStart shifts sheet row numbers into block
            // rows: a used range starting at row 3 gives 2.
            int rowStartOffset = 0;
            if(ws.UsedRange.Row > 1) {
                rowStartOffset = ws.UsedRange.Row - 1;
            }
            // When rowStart lies past the used rows, the result is an empty list rather than null.
            if (ws.UsedRange.Rows.Count + rowStartOffset < rowStart) {
                // no records possible, because the rowstart is beyond
                // range of worksheet data.
                return results;
            }
            int columnStart = 0;
            if(ws.UsedRange.Column > 1) {
                columnStart = ws.UsedRange.Column - 1;
            }

            object[,] workSheetBlock = (object[,])ws.UsedRange.Value2;

            // The upper bound is inclusive because Value2 rows are 1-based.
            for (int row = Math.Max(rowStart, rowStartOffset + 1); row <= ws.UsedRange.Rows.Count + rowStartOffset; row++) {

                // build record from int *keys into that worksheet block*.
                //foreach col/field association, convert 
                //the worksheet value to a field, and set it in the record
                Record rec = Record.FromRecord(initRecord);

                foreach (IntPair colField in columnToFieldMappingList) {
                    // This lookup sits outside the try. A mapping index beyond
                    // FieldUiDescriptorList is therefore not turned into a placeholder.
                    m6pb_cs.FieldUIDescriptor fuid =
                             ruid.FieldUiDescriptorList[colField.FieldIndex];
                    try {
                        // Value2 returns a 1-based block that starts at the used range's first
                        // column, so columnStart shifts sheet column numbers into block columns.
                        // For example, if the used range starts at column C, columnStart is 2 and
                        // sheet column 5 reads block column 3. rowStartOffset shifts the row the
                        // same way.
                        object excelVal = workSheetBlock[row - rowStartOffset, colField.ColumnIndex - columnStart];
                        if (excelVal is string) {
                            // Deal with non parsable characters
                            String s = (string)excelVal;
                            // Text containing this dash character is rewritten to use an ASCII
                            // hyphen-minus, so converting a value such as a negative number does
                            // not raise a FormatException.
                            if (s.Contains("‐")) {
                                excelVal = s.Replace("‐", "-");
                            }
                        }
                        //look up the appropriate builder
                        //convert the Excel value to a Field
                        //add the field to the record
                        m6pb_cs.Field.Builder fieldBuilder = Record.CreateFieldFromExcelValue(excelVal,
                            fuid.Fmd, 
                            null, 
                            ruid);
                        rec.SetField(fuid.Fmd, fieldBuilder);

                    } catch (FormatException) {

                        //create a field from a string that is invalid
                        m6pb_cs.Field.Builder fieldBuilder = m6pb_cs.Field.CreateBuilder();
                        // Unparsable cells still get a field, filled with this placeholder, so
                        // each record keeps one field per mapped column.
                        fieldBuilder.SetValueString("????");
                        rec.SetField(fuid.Fmd, fieldBuilder);
                    }
                }

                //add record to the records list
                results.Add(rec);
            }
            return results;
        }
        internal bool CxImportAvailable;
        internal Guid CxImportPublishId = Guid.Empty;
    }
}
